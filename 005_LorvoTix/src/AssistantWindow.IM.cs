/*
 * Handles IM messages and dialog results for the assistant window during a live class.
 * Answer-machine responses are checked against the current question set and submitted on the UI
 * thread. Mic and camera invite dialogs are settled in their Closing handlers and reported back
 * through messageApiHelper. Class-fuse, room-switch and kick messages close the window or move it
 * to another room. The file also stops and starts pull streams. The handlers share
 * currQuestionSetCode, submitCount, toUserCode, the invite dialog fields and the
 * CommonInfo.InteractiveInfo flags.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using jaltatro;
using jaltatro.Common;
using jaltatro.CommonWindow;
using LorvoTix.CommonInfo;
using LorvoTix.Help.MessageApi;
using log4net;
using Newtonsoft.Json;

namespace LorvoTix
{
    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow
    {
        #region 处理答题器的作答结果回复 HandleMessage4AnswerMachineResponse(object msgBody)
        /// <summary>
        /// 处理答题器的作答结果回复
        /// </summary>
        /// <param name="msgBody">消息体</param>
        private void HandleMessage4AnswerMachineResponse(dynamic msgBody)
        {
            try
            {
                dynamic data = msgBody; //为兼容有的人答题器的作答回复没有answerVo节点，就采用全局的msgBody
                if (msgBody.answerVo != null) //优先采用answerVo节点下的作答数据
                    data = msgBody.answerVo;

                // Only the first answerList entry is used. An empty or missing list makes the
                // indexing fail and lands in the catch, which logs the error and shows a toast.
                string answer = data.answerList[0].answer; //取answerList中第一条的answer
                int flagRight = (int)data.answerList[0].flagRight; //作答是否正确
                string questionCode = (string)data.answerList[0].questionCode;
                string questionsetCode = (string)data.questionsetCode;
                // A response without questionsetCode is credited to the current set. Otherwise it
                // counts only when it matches currQuestionSetCode; for example, "Q1" against a
                // current "Q2" is only logged. submitCount rises at once on this thread, while
                // StudentSubMit runs later on the UI thread.
                if (String.IsNullOrEmpty(questionsetCode))
                {
                    questionsetCode = currQuestionSetCode;
                    this.Dispatcher.BeginInvoke(() =>
            {
                StudentSubMit(answer, flagRight, questionCode, questionsetCode);
            });
                    submitCount++;
                }
                else
                {
                    if (currQuestionSetCode == questionsetCode)
                    {
                        this.Dispatcher.BeginInvoke(() =>
                {
                    StudentSubMit(answer, flagRight, questionCode, questionsetCode);
                });
                        submitCount++;
                    }
                    else
                    {
                        logger.Info("收到答题器答案：收到回答的questionsetCode与当前questionSetCode不同：msg_Code=" + questionsetCode + ", curr_Code=" + currQuestionSetCode);
                    }

                }
            }
            catch (Exception ex)
            {
                logger.Error("HandleMessage4AnswerMachineResponse Error:" + ex.Message, ex);
                ShowToast("解析答题器答案时发生错误", "information");
            }
        }
        #endregion

        #region 处理老师连麦邀请按钮的事件 Result_Closing(object sender, CancelEventArgs e)
        /// <summary>
        /// 处理老师连麦邀请按钮的事件
        /// </summary>
        private async void Result_Closing(object sender, CancelEventArgs e)
        {
            // OK accepts the mic invite, which connects only while class is in progress and the
            // assistant is not already mic-linked. Any other result reports a refusal with
            // toUserCode.
            if (resultInvite.Result == MessageBoxResult.OK)
            {
                if (CommonInfo.InteractiveInfo.IsStartClass) //正在上课
                {
                    if (!CommonInfo.InteractiveInfo.IsMicLinking)
                    {
                        ConnectMicTrue();
                    }
                    else
                    {
                        logger.Info("已经上麦");
                    }
                }
                else
                {
                    ShowToast("老师已下课", "information");
                }
            }
            else
            { //拒绝
                if (!await messageApiHelper.MicInviteCall(false, toUserCode, null))
                {
                    logger.Info("拒绝连麦调用消息接口失败");
                }

                logger.Info("助教拒绝上麦");
            }

            //销毁消息框
            resultInvite.Closing -= new CancelEventHandler(Result_Closing);
            resultInvite = null;
        }
        #endregion

        #region 处理老师打开摄像头按钮的事件 ResultInviteCam_Closing(object sender, CancelEventArgs e)
        /// <summary>
        /// 处理老师打开摄像头按钮的事件
        /// </summary>
        private async void ResultInviteCam_Closing(object sender, CancelEventArgs e)
        {
            // Accepting opens the camera only while mic-linked. If ShowMicLinkCamera succeeds, the
            // current speaker is marked camera-open and device info (1, 1) is sent. If it fails,
            // nothing is changed or sent.
            if (resultInviteCam.Result == MessageBoxResult.OK)
            {
                if (CommonInfo.InteractiveInfo.IsMicLinking)
                {
                    //打开摄像头
                    IntPtr ip = defbitmap.GetHbitmap();
                    if (camera.ShowMicLinkCamera(currMicConnectPath, CommonInfo.InteractiveInfo.CurrentCamera, ip, false))
                    {
                        chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = true;
                        //发送摄像头硬件信息
                        if (!await messageApiHelper.DeviceInfo(1, 1))
                        {
                            logger.Info("同意打开摄像头：硬件信息调用消息接口失败");
                        }
                    }
                }
            }
            else
            { //拒绝
                // Refusing clears IsMicCamLinking, calls ShowMicLinkCamera with true as its last
                // argument, then reports the refusal.
                CommonInfo.InteractiveInfo.IsMicCamLinking = false;
                IntPtr ip = defbitmap.GetHbitmap();
                camera.ShowMicLinkCamera(currMicConnectPath, CommonInfo.InteractiveInfo.CurrentCamera, ip, true);
                if (!await messageApiHelper.InviteOpenCameraResponse(false, toUserCode))
                {
                    logger.Info("拒绝打开摄像头调用消息接口失败");
                }
            }
            //销毁消息框
            resultInviteCam.Closing -= new CancelEventHandler(ResultInviteCam_Closing);
            resultInviteCam = null;
        }
        #endregion

        #region 处理熔断消息 HandleMessage4ClassFuse()
        /// <summary>
        /// 处理熔断消息！
        /// </summary>
        private void HandleMessage4ClassFuse()
        {
            // The modal notice blocks until it is dismissed, so the window closes only after the
            // user acknowledges the interruption.
            this.Dispatcher.BeginInvoke(() =>
            {
                logger.Info("处理熔断消息...");
                DoCloseAssistantWindow();
                EvnevexMessageBox.ShowDialog("本次课程因故被迫中断，即将退出直播间！", "提示", MessageBoxButton.OK, this);
                this.isDirectClose = true; //设置为绕过询问，直接关闭类
                this.Close();
                return;
            }, imMessageDispatcherPriority);
        }
        #endregion

        #region 处理切换直播间的消息 HandleMessage4RoomSwitch(dynamic msgBody)
        /// <summary>
        /// 处理切换直播间的消息
        /// </summary>
        /// <param name="msgBody">消息体</param>
        private void HandleMessage4RoomSwitch(dynamic msgBody)
        {
            string newServerUrl = msgBody.clusterHost;
            string newRoomId = msgBody.roomId;
            logger.Info("房间切换消息：clusterHost=" + newServerUrl + ", roomId=" + newRoomId);
            // Both clusterHost and roomId must be non-empty, or the message is only logged.
            if (!String.IsNullOrEmpty(newServerUrl) && !String.IsNullOrEmpty(newRoomId))
            {
                //执行直播间切换动作（放到新线程里去执行，否则老师端的房间切换时，倒计时器会停止）
                Task.Run(() =>
                {
                    LiveRoomSwitch(newServerUrl, newRoomId);
                });
            }
            else
            {
                logger.Info("直播间切换：参数错误，newServerUrl=" + newServerUrl + ", newRoomId=" + newRoomId);
            }
        }
        #endregion

        #region 处理被迫下线或被踢的消息 HandleKickMessage(string statusCode)
        /// <summary>
        /// 处理被迫下线或被踢的消息
        /// </summary>
        /// <param name="statusCode">状态码</param>
        private void HandleKickMessage(string statusCode)
        {
            // "401" means the account logged in elsewhere and "402" means kicked; other codes do
            // nothing. On 401 the window shows the offline overlay and asks the user. OK sets
            // isReload and closes; cancel notifies BusinessCallbacks, closes and exits the
            // process.
            if (statusCode == "401")
            { //Const.MSG_USER_ALREADY_LOGIN
                logger.Info("Const.MSG_USER_ALREADY_LOGIN被挤出");
                this.Dispatcher.BeginInvoke(() =>
                {
                    DoCloseAssistantWindow();

                    // The IM logout is switched off for this close path.
                    needLogoutIm = false;
                    lblOffline.Content = "你的账号刚刚在其他地方登录 ，你已被迫下线";
                    gdOffline.Visibility = System.Windows.Visibility.Visible;
                    MessageBoxResult mres = EvnevexMessageBox.ShowDialog("你的账号已在其他地方登录，是否强制登录", "提示", "强制登录", "取消", MessageBoxButton.OKCancel, this);
                    if (mres == MessageBoxResult.OK)
                    {
                        logger.Info("被挤：强制登录");
                        isDirectClose = true;
                        isReload = true;
                        this.Close();
                    }
                    else
                    {
                        isDirectClose = true;
                        thisApp?.BusinessCallbacks.AssistantWindowClosed(false);
                        this.Close();
                        Environment.Exit(0);
                    }

                }, null);
            }
            else if (statusCode == "402")
            {   //被踢 Const.MSG_KICKED_OFF
                logger.Info("踢人402");
                this.Dispatcher.BeginInvoke(() =>
                {
                    // A failure in DoCloseAssistantWindow is caught, so the notice, the callback
                    // and Environment.Exit still run.
                    try
                    {
                        DoCloseAssistantWindow();
                    }
                    catch (Exception e)
                    {
                        logger.Error("被踢Error:" + e.Message, e);
                    }

                    EvnevexMessageBox.ShowDialog("已被踢出", this);
                    thisApp?.BusinessCallbacks.AssistantWindowClosed(false);
                    Environment.Exit(0);

                }, null);
            }
        }

        /// <summary>
        /// A kicked-out event from the IM client takes the same path as a "401" message.
        /// </summary>
        private void ImClient_OnKickedOut()
        {
            HandleKickMessage("401");
        }
        #endregion

        #region 并行同时关闭所有的拉流（屏幕流、摄像头流、混流）CloseAllPullStreamAsync()
        /// <summary>
        /// 并行同时关闭所有的拉流（屏幕流、摄像头流、混流）
        /// </summary>
        private void CloseAllPullStreamAsync()
        {
            // The screen and camera stops run on pool tasks while StopCheckPullNetStatus runs on
            // the calling thread. The method blocks until both tasks finish, then logs the elapsed
            // milliseconds.
            DateTime dt = DateTime.Now;
            logger.Info("CloseAllPullStreamAsync Start");
            //同时关闭屏幕共享
            Task t1 = Task.Run(() =>
            {
                StopScreenLiveVideo();
            });

            //同时关闭摄像头视频
            Task t2 = Task.Run(() =>
            {
                StopCamFile();
            });

            //关闭混流视频
            StopCheckPullNetStatus();

            t1.Wait();
            t2.Wait();
            logger.Info($"CloseAllPullStreamAsync End: {(DateTime.Now - dt).TotalMilliseconds}ms");
        }
        #endregion

        /// <summary>
        /// 上课时拉流
        /// </summary>
        private async void SatrtClassPull()
        {
            // GetPullS is awaited first. Only a true result with a non-null currScreenPath queues
            // the UI to hide info, open the screen video and start checking the network status of
            // that path. Either failure logs an error and shows an error toast.
            bool res = await GetPullS();
            if (res) //拉取上课的流
            {
                if (currScreenPath != null)
                {
                    try
                    {
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            info.Visibility = Visibility.Collapsed;
                            OpenScreenLiveVideo();
                            StartCheckPullNetStatus(currScreenPath);
                        });
                    }
                    catch (Exception e)
                    {
                        logger.Error($"屏幕播放失败");
                    }
                }
                else
                {
                    logger.Error($"SatrtClassPull获取拉流地址失败, currScreenPath is null");

                    ShowToast("获取上课拉流地址失败", "error");
                }
            }
            else
            {
                logger.Error("SatrtClassPull()获取拉流地址失败");
                ShowToast("获取上课拉流地址失败", "error");
            }
        }

    }
}
