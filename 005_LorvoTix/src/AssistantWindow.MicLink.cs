#define LOG
using LorvoTix.CommonInfo;
using jaltatro.Common;
using jaltatro.Entity.Room;
using log4net;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorvoTix
{
    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow : Window
    {
        /// <summary>
        /// 处理课堂连麦的IM消息
        /// </summary>
        /// <param name="msgBody">消息体</param>
        private void HandleMessage4ClassMicLine(dynamic msgBody)
        {
            //上下麦消息改到从调度线程处理
            Dispatcher.BeginInvokeLogged(new Action(() => {
                try {
                    //openCloseFlag开关标志 1开 2关
                    int openCloseFlag = msgBody.flagOn;
                    string userCode = msgBody.userCode;
                    dynamic user = msgBody.user;//可能没有
                    if (openCloseFlag == 1)
                    {
#if LOG
                        logger.Info("开始处理上麦消息, userCode=" + userCode + ", App.userCode=" + App.userCode);
#endif
                        if (!App.userCode.Equals(userCode))
                        {
                            OnlineUserEntity curr = chatArea.SpeakingControl.CurrentSpeakingUser;
                            if (curr != null && curr.userCode == userCode)
                            {
                                if (needCloseMicLink)
                                {
                                    logger.Info("收到上麦消息：正在准备关闭连麦，取消关闭");
                                    needCloseMicLink = false;
                                }
                            }
                            else
                            {
                                string currCode = curr == null ? "" : curr.userCode;
                                logger.Info("收到上麦消息：当前连麦人员与上麦消息内人员不一致：currCode=" + currCode);
                                //关闭当前正在上麦的视频
                                chatArea.SpeakingControl.RemoveIsStreamBreak();
                                chatArea.OnSpeakingEnd();
                            }

                            if (isClosingMicLink)
                            {
                                logger.Info("收到上麦消息：正在关闭连麦...");
                                //这里等500毫秒，避免正在等待关闭中
                                System.Threading.Thread.Sleep(500);
                            }

                            OnlineUserEntity userInfo = chatArea.FindOnlineUserByCode(userCode);
                            if (userInfo == null)
                            {
                                //这种情况一般不会出现，新增上麦人员，但是为空？
                                logger.Info("上麦消息人员不在用户列表里:" + userCode);
                                userInfo = new OnlineUserEntity();
                                userInfo.userCode = userCode;
                                string avatar = null;
                                if (user != null)
                                {
                                    userInfo.userName = user.userName;
                                    userInfo.userRole = Convert.ToInt32(user.userRole);
                                    userInfo.deviceType = Convert.ToInt32(user.deviceType);
                                    avatar = user.avatar;
                                }
                                userInfo.avatar = LorvoTix.Help.CommonHelper.GetAvatar(avatar, userInfo.userCode, null, null);
                            }
                            chatArea.SpeakingControl.gdCamera.Visibility = Visibility.Collapsed;
                            PlayOtherUserMicLink(userInfo, null);
                        }
                        else
                        {
                            logger.Info("收到上麦消息：userCode是自己," + userCode);
                        }
                    }
                    else
                    {
                        logger.Info("开始处理下麦消息, userCode=" + userCode);
                        //关闭
                        OnlineUserEntity userInfo = chatArea.SpeakingControl.CurrentSpeakingUser;
                        if (userInfo != null && userInfo.userCode == userCode)
                        {
                            DoCloseMicLinkAsync();
                        }
                        else
                        {
                            string currCode = userInfo == null ? "" : userInfo.userCode;
                            logger.Info("收到下麦消息与当前上麦人员不符：msgCode=" + userCode + ", currCode=" + currCode);
                        }

                    }

                } catch (Exception ex)
                {
                    logger.Error("上下麦消息 Error：" + ex.Message, ex);
                }

            }), imMessageDispatcherPriority, null);
        }

        /// <summary>
        /// 异步关闭连麦界面
        /// </summary>
        private void DoCloseMicLinkAsync()
        {
            needCloseMicLink = true;
            isClosingMicLink = false;
            System.Threading.Tasks.Task.Run(() =>
            {
                logger.Info("准备异步关闭连麦");
                //延迟0.5秒关闭，免得关闭太快，造成麦上视频框闪屏
                System.Threading.Thread.Sleep(500);

                if (needCloseMicLink)
                {
                    //在主线程中关闭连麦
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        if (!needCloseMicLink)
                        {
                            logger.Info("取消异步关闭连麦");
                            return;
                        }
                        isClosingMicLink = true;
                        logger.Info("开始异步关闭连麦");

                        chatArea.SpeakingControl.RemoveIsStreamBreak();
                        chatArea.OnSpeakingEnd();

                        InteractiveInfo.IsMicLinking = false;
                        InteractiveInfo.IsMicCamLinking = false;
                        InteractiveInfo.IsHandUping = false;
                        chatArea.SpeakingControl.gdCamera.Visibility = Visibility.Collapsed;
                        btnHandUp.Visibility = Visibility.Visible;
                        btnEndHandUp.Visibility = Visibility.Collapsed;
                        isClosingMicLink = false;
                    }), null);
                }
                else
                {
                    logger.Info("取消异步关闭连麦");
                }
            });
        }

        /// <summary>
        /// 处理公告IM消息
        /// </summary>
        /// <param name="msgBody">公告消息体</param>
        private void HandleMessage4Notice(dynamic msgBody)
        {
            Dispatcher.BeginInvokeLogged(new Action(() => {
                //公告内容不为空就显示公告
                if (msgBody != null)
                {
                    string content = msgBody.content;
                    logger.Info("收到公告");
                    chatArea.NoticeText = content;
                }
                else
                {
                    logger.Info("收到公告");
                    chatArea.NoticeText = "";
                }
            }), imMessageDispatcherPriority, null);
        }

    }

}
