/*
 * Handles mic-link on and off messages and answer-machine start and stop messages by queuing each
 * one on the window's dispatcher at ApplicationIdle priority. The mic-link path shares three
 * fields with a delayed close: needCloseMicLink, isClosingMicLink and lastClosedMicLinkUserCode.
 * An off message for the current speaker does not close at once. DoCloseMicLinkAsync sets
 * needCloseMicLink and waits 500 ms on a worker thread, and an on message for the same user in
 * that window clears the flag and cancels the close. Answer-machine start opens the student answer
 * window unless the gid marks the message as this client's own, and stop asks an open answer
 * window to finish.
 */
using jaltatro;
using jaltatro.Entity.Room;
using jaltatro.Common;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Interop;
using LorvoTix.Help;
using LorvoTix.Service;
using jaltatro.CommonWindow.Question;
using HyPenAssis;
using System.Windows.Forms;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using LorvoTix.Common;
using log4net;

namespace LorvoTix
{
    /// <summary>  
    /// HomePageWindow.xaml 的交互逻辑  
    /// </summary>  
    public partial class HomePageWindow : Window
    {
        #region 连麦信令处理
        /// <summary>
        /// 处理连麦上下麦消息
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4MicLine(Object msgBody)
        {
            // The action is async so MicConnect can be awaited. Because it runs on the UI thread,
            // the Thread.Sleep calls inside it block the UI for their duration.
            this.Dispatcher.BeginInvokeLogged(new Action(async () => {
                logger.Info($"处理{App.AppParams.StudentName}上下麦消息");
                dynamic body = msgBody;
                // A flagOn of 1 means going on mic, and any other value takes the off-mic branch.
                // A body without flagOn or user.userCode throws a RuntimeBinderException inside
                // the queued action.
                int flag = (int)body.flagOn;
                string msgCode = (string)body.user.userCode;

                if (flag == 1)//上麦
                {
                    // Clearing the last closed code marks the start of a new on-mic cycle. That
                    // code is otherwise only read by the failure log below.
                    lastClosedMicLinkUserCode = null;
                    OnlineUserEntity currSpeackingUser = chatArea.SpeakingControl.CurrentSpeakingUser;
                    if (currSpeackingUser != null && currSpeackingUser.userCode == msgCode) {
                        // An on message for the current speaker during the 500 ms close delay
                        // cancels the pending close. The stream is then kept and re-pulled further
                        // down instead of being torn down.
                        if (needCloseMicLink) {
                            logger.Info("收到上麦消息：正在准备关闭连麦，取消关闭");
                            needCloseMicLink = false;
                        }
                    }
                    else {//如果上麦消息和当前连麦人员不一致
                          //关闭当前连麦
                        string currSpeackingUserCode = (currSpeackingUser == null) ? "" : currSpeackingUser.userCode;
                        logger.Info("收到上麦消息：当前连麦人员与上麦消息内人员不一致：currCode=" + currSpeackingUserCode);
                        chatArea.SpeakingControl.RemoveIsStreamBreak();
                        chatArea.OnSpeakingEnd();
                        if (relayLinkMicHelper != null) {
                            relayLinkMicHelper.StopRelay();
                            relayLinkMicHelper = null;
                            // The pause gives the relay stop time to settle before a new stream is
                            // started.
                            Thread.Sleep(500);//等一下避免ClosePlugin与PlayAction混在了一起没法关闭流
                        }
                    }

                    // If a close is flagged as in progress, another 500 ms passes before looking
                    // up and connecting the new user.
                    if (isClosingMicLink) {
                        logger.Info("收到上麦消息：正在关闭连麦...");
                        Thread.Sleep(500);//多等一会儿，等关闭连麦的PlayAction执行成功
                    }

                    OnlineUserEntity user01 = chatArea.FindOnlineUserByCode(msgCode);
                    //如果人员不在列表里，临时插入一下
                    if (user01 == null) {
                        logger.Info("上麦消息人员不在用户列表里:" + msgCode);
                        // A user missing from the online list is built from the message body so
                        // the connect step still has a code, name, role, device type and avatar.
                        // This temporary entity is not added to the list.
                        OnlineUserEntity _user = new OnlineUserEntity();
                        _user.userCode = msgCode;
                        _user.userName = (string)body.user.userName;
                        _user.userRole = Convert.ToInt32((body.user.userRole));
                        _user.deviceType = Convert.ToInt32(body.user.deviceType);
                        string avatarJson = (string)body.user.avatar;
                        string avatar = CommonHelper.GetAvatar(avatarJson, _user.userCode);
                        _user.avatar = avatar;
                        user01 = _user;
                    }

                    this.ShowToast($"收到{App.AppParams.StudentName}上麦", "information");

                    // The speaker is read again because the branch above may have ended the
                    // previous speaker.
                    currSpeackingUser = chatArea.SpeakingControl.CurrentSpeakingUser;
                    // For the same speaker only the existing stream is pulled again, with no new
                    // connect.
                    if (currSpeackingUser != null && user01.userCode == currSpeackingUser.userCode) {
                        logger.Info("收到当前连麦人员上麦消息：尝试重新拉流");
                        chatArea.SpeakingControl.RePullMicLinkStream();
                    }
                    else {
                        bool OK = await MicConnect(user01);
                        // A false result gets the same teardown as ending a link: the stream-break
                        // marker is removed, speaking ends and the relay helper is stopped.
                        if (!OK) {//没能上麦则直接下麦
                            logger.Info("上麦失败，进行下麦，获取拉流地址失败");
                            chatArea.SpeakingControl.RemoveIsStreamBreak();
                            chatArea.OnSpeakingEnd();
                            if (relayLinkMicHelper != null) {
                                relayLinkMicHelper.StopRelay();
                                relayLinkMicHelper = null;
                            }
                            logger.Info("上麦消息：未查询到连麦拉流地址，lastClosedMicLinkUserCode=" + lastClosedMicLinkUserCode + ", 上麦人userCode=" + user01.userCode);
                        }
                    }
                }
                else
                {
                    // Off messages for anyone other than the current speaker change nothing and
                    // are only logged.
                    OnlineUserEntity currSpeackingUser = chatArea.SpeakingControl.CurrentSpeakingUser;
                    if (currSpeackingUser != null && currSpeackingUser.userCode == msgCode) {
                        DoCloseMicLinkAsync(msgCode);
                    }
                    else {
                        string currSpeackingUserCode = (currSpeackingUser == null) ? "" : currSpeackingUser.userCode;
                        logger.Info($"收到下麦消息与当前上麦人员不符：msgCode={msgCode}, currCode={currSpeackingUserCode}");
                    }
                }
            }), DispatcherPriority.ApplicationIdle); 
        }

        /// <summary>
        /// 关闭当前连麦
        /// </summary>
        /// <param name="userCode"></param>
        private void DoCloseMicLinkAsync(string userCode)
        {
            //直接关闭连麦播放器可能会有问题，等一下看看是否有新消息，如果没看到则关闭
            needCloseMicLink = true;
            // Starting a fresh close clears any stale in-progress flag before the delay begins.
            isClosingMicLink = false;

            // The delay runs on a thread-pool thread so the UI thread stays free to process an
            // on-mic message, which can cancel the close by clearing needCloseMicLink.
            Task.Run(() => {
                logger.Info("准备异步关闭连麦");
                Thread.Sleep(500);//等一下看看是否有新消息，如果没看到则关闭
                if (needCloseMicLink) {
                    this.Dispatcher.BeginInvokeLogged(new Action(() => {
                        // The flag is checked again on the UI thread because an on-mic message may
                        // clear it between the worker's check and this action running.
                        if (!needCloseMicLink) {
                            logger.Info("取消异步关闭连麦");
                            return;
                        }
                        // isClosingMicLink is true only for the span of this teardown and is reset
                        // right after.
                        this.isClosingMicLink = true;
                        logger.Info("开始异步关闭连麦");
                        chatArea.SpeakingControl.RemoveIsStreamBreak();
                        chatArea.OnSpeakingEnd();
                        if (relayLinkMicHelper != null) {
                            relayLinkMicHelper.StopRelay();
                            relayLinkMicHelper = null;
                        }
                        this.isClosingMicLink = false;
                        // The closed user's code is kept until the next on-mic message resets it
                        // to null.
                        this.lastClosedMicLinkUserCode = userCode;
                    }), null);
                }
                else {
                    // The close was cancelled during the delay, so no user is recorded as closed.
                    lastClosedMicLinkUserCode = null;
                    logger.Info("取消异步关闭连麦");
                }
            });            
        }
        #endregion

        #region 答题信令处理
        /// <summary>
        /// 处理开始答题消息
        /// </summary>
        private void HandleMessage4AnswerMachineStart(Object msgBody, string gid)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() => {
                // A null gid, or one equal to pushgid, counts as this client's own push and
                // returns before any window changes.
                try {
                    //过滤本客户端发出的消息
                    if (gid == null || gid == pushgid) {
                        return;
                    }

                    // A minimized main window is restored and activated before the answer window
                    // opens.
                    if (this.WindowState == WindowState.Minimized) {
                        this.WindowState = WindowState.Normal;
                        this.Activate();
                    }

                    dynamic body = msgBody;
                    // The question set code and push count are kept in fields, and the code is
                    // also passed straight to the answer window.
                    currQuestionSetCode = (string)body.questionsetCode;
                    pushCount = (int)body.pushCount;

                    ShowStudentAnswerWindow(currQuestionSetCode);
                } catch (Exception ex) {
                    logger.Error("答题器开始答题消息" + ex.Message, ex);
                }
            }), DispatcherPriority.ApplicationIdle);
        }
        
        /// <summary>
        /// 处理结束答题消息
        /// </summary>
        private void HandleMessage4AnswerMachineStop()
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() => {
                try {
                    // When isOwnerFinish is set, the stop message is not forwarded. When ansWin is
                    // null, the null-conditional call does nothing.
                    if (!isOwnerFinish) {
                        ansWin?.GetFinishQuestion();
                    }
                } catch (Exception ex) {
                    logger.Error("答题器结束答题消息" + ex.Message, ex);
                }
            }), DispatcherPriority.ApplicationIdle);
        }
        #endregion
    }
}
