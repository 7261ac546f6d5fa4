/*
 * Handles server push messages for the home page window: clicker answers, being kicked out by a
 * second login, a forced stop of the class and a room switch. It also connects a viewer by mic and
 * plays their stream. Most handlers queue their work onto the window's Dispatcher at
 * ApplicationIdle priority, so the UI changes run on the UI thread once it is idle. Kick-out and
 * class-stop notices both close the window the same way: they pass DoCloseHomePageWindow a
 * callback that sets isDirectClose and then calls Close. In a delayed-live room the mic stream is
 * relayed through RelayLinkMicHelper to a local RTMP URL, which the speaking control then plays;
 * in other rooms the pulled stream is played directly.
 */
using jaltatro;
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Entity.Room;
using jaltatro.Help;
using LorvoTix.CommonInfo;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorvoTix
{
    public partial class HomePageWindow : Window
    {
        /// <summary>
        /// TCP服务的答题器答案推送 处理方法
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4AnswerMachineResponse(object msgBody)
        {
            Dispatcher.BeginInvokeLogged(new Action(() => {
                try
                {
                    dynamic dynObj = msgBody;
                    // The payload may wrap the answer in an answerVo object. When it is present,
                    // the rest of the parsing reads from it; otherwise it reads from msgBody
                    // itself.
                    if (dynObj.answerVo != null)
                    {
                        dynObj = dynObj.answerVo;
                    }

                    // Only the first entry of answerList is read. An empty list or a missing
                    // member throws, and the catch logs the error and shows a toast.
                    string answer = dynObj.answerList[0].answer;// 答题器答题
                    int flagRight = (int)dynObj.answerList[0].flagRight;
                    string questionCode = (string)dynObj.answerList[0].questionCode;
                    string questionsetCode = dynObj.questionsetCode;
                    // An answer with no question-set code is counted against the current set. For
                    // example, an answer arriving with a null questionsetCode is submitted with
                    // currQuestionSetCode.
                    if (string.IsNullOrEmpty(questionsetCode))//兼容没有题集的回答
                    {
                        questionsetCode = this.currQuestionSetCode;
                        Dispatcher.BeginInvokeLogged(new Action(() => {
                            this.StudentSubMit(answer, flagRight, questionCode, questionsetCode);
                        }));
                        // submitCount goes up as soon as the submit is queued, before
                        // StudentSubMit runs, because the submit is posted as a further dispatcher
                        // operation.
                        submitCount++;
                    }
                    else
                    {
                        if (this.currQuestionSetCode == questionsetCode)//确定消息对应的题集
                        {
                            Dispatcher.BeginInvokeLogged(new Action(() => {
                                this.StudentSubMit(answer, flagRight, questionCode, questionsetCode);
                            }));
                            submitCount++;
                        }
                        else
                        {
                            // An answer for another set is dropped after both codes are logged.
                            // For example, set A arriving while set B is current is not submitted
                            // and not counted.
                            this.logger.Info($"收到答题器答案：收到回答的questionsetCode与当前questionSetCode不同：msg_Code={questionsetCode}, curr_Code={this.currQuestionSetCode}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error($"HandleMessage4AnswerMachineResponse Error:{ex.Message}", ex);
                    this.ShowToast($"解析答题器答案时发生错误", "information");
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// IM的被挤通知 处理方法 
        /// </summary>
        ///<remarks>{"msgBody":null,"msgCount":0,"msgDomain":"Main","msgCode":"BEPENG_USER_ALREADYLOGIN"}</remarks>
        private void HandleMessage4UserAlreadyLogin()
        {
            logger.Info("被挤人");
            // Uses the same kicked-out flow as the IM client's kicked-out event.
            OnKickedOut();
        }

        /// <summary>
        /// 处理课程熔断通知
        /// </summary>
        private void HandleMessage4ClassFuse()
        {
            Dispatcher.BeginInvokeLogged(new Action(() => {
                this.logger.Info($"处理熔断消息...");
                // The dialog and the close are deferred into a callback that DoCloseHomePageWindow
                // receives. isDirectClose is set before Close is called.
                Action action = () => 
                {
                    EvnevexMessageBox.ShowDialog("本次课程因故被迫中断，即将退出直播间！", "提示", MessageBoxButton.OK, this);
                    this.isDirectClose = true;
                    this.Close();
                };
                DoCloseHomePageWindow(action);
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// 课程切换通知
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4RoomSwitch(dynamic msgBody)
        {
            // msgBody is dynamic, so clusterHost and roomId are resolved at runtime.
            string newServerUrl = msgBody.clusterHost;
            string newRoomId = msgBody.roomId;
            this.logger.Info($"房间切换消息：clusterHost={newServerUrl}, roomId={newRoomId}");
            // Both the cluster host and the room id are required. If either is missing, only a log
            // entry is written and no switch is attempted.
            if (!string.IsNullOrEmpty(newServerUrl) && !string.IsNullOrEmpty(newRoomId)) 
            {
                // The switch runs as a thread-pool task, so this handler returns without waiting
                // for it.
                Task.Run(() => 
                { 
                    LiveRoomSwitch(newServerUrl, newRoomId);
                });
            }
            else 
            {
                this.logger.Info($"直播间切换：参数错误，newServerUrl={newServerUrl}, newRoomId={newRoomId}");
            }
        }
        #region 其他
        /// <summary>
        /// 被挤下线
        /// </summary>
        private void ImClient_OnKickedOut()
        {
            OnKickedOut();
        }

        /// <summary>
        /// 被挤下线
        /// </summary>
        private void OnKickedOut()
        {
            Dispatcher.BeginInvokeLogged(new Action(() => {
                try
                {
                    // needLogoutIm is cleared before the offline overlay is shown with its
                    // message.
                    needLogoutIm = false;
                    lblOffline.Content = "你的账号已在另一地点登录 ，已被迫下线";
                    gdOffline.Visibility = Visibility.Visible;
                    // Choosing OK sets isReload as well as isDirectClose before closing. Cancel
                    // sets only isDirectClose and then closes.
                    Action callback = () => {
                        MessageBoxResult result = EvnevexMessageBox.ShowDialog("你的账号已在另一地点登录，已被迫下线，是否重新登录？", "提示", "重新登录", "取消", MessageBoxButton.OKCancel, this);
                        if (result == MessageBoxResult.OK)
                        {//强制登录
                            logger.Info("被挤：强制登录");
                            this.isDirectClose = true;
                            this.isReload = true;
                            Close();
                        }
                        else
                        {
                            logger.Info("被挤：取消，关闭");
                            this.isDirectClose = true;                           
                            Close();
                        }
                    };
                    DoCloseHomePageWindow(callback);
                }
                catch (Exception ex)
                {
                    // A failure here is only logged; unlike the answer handler, no toast is shown.
                    logger.Error($"OnKickedOut:{ex.Message}", ex);
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle); 
        }

        /// <summary>
        /// 连麦
        /// </summary>
        /// <param name="cuon">连麦的观看者</param>
        /// <returns></returns>
        private async Task<bool> MicConnect(OnlineUserEntity cuon) 
        {
            // The pull path is stored in the currMicCamPath field before it is checked. An empty
            // result, for example when the viewer is not pushing yet, makes the method return
            // false without touching the user or the chat area.
            currMicCamPath = await GetMicPullS(cuon.userCode); //可能连麦了还没有推流
            if (!string.IsNullOrEmpty(currMicCamPath))
            {
                logger.Info("MicConnect this.currMicCamPath:" + currMicCamPath);
                // A delayed-live room relays the mic stream to a retweet URL on local port 51234.
                // If no retweet URL comes back, nothing is played, yet the method still marks the
                // user as speaking and returns true.
                if (App.isDelayLivingRoom)//延迟直播
                {
                    logger.Info("延迟直播间：进行连麦转推");
                    var retweetMicUrl = await GetMicRetweetUrl(cuon.userCode);
                    if (!string.IsNullOrEmpty(retweetMicUrl))
                    {
                        this.StartRelayMicLink(currMicCamPath, retweetMicUrl, 51234);
                    }
                }
                else
                {
                    logger.Info("普通直播间：直接拉流");
                    // Playback is placed between RemoveIsStreamBreak and AddIsStreamBreak, the
                    // same order used by both relay paths below.
                    chatArea.SpeakingControl.RemoveIsStreamBreak();
                    chatArea.SpeakingControl.BztVideo.OpenRtmpFile(currMicCamPath, InteractiveInfo.EvnevexCatureApi.EvnevexGetPushMusic());
                    chatArea.SpeakingControl.AddIsStreamBreak();
                }

                // Marks the user as speaking with audio only: mic on, camera off, volume control
                // shown and the mic operate control hidden.
                cuon.isSpeaking = true;
                cuon.isCameraOpen = false;
                cuon.isMicOpen = true;
                cuon.isOnlySound = true;
                cuon.isShowOperateMic = false;
                cuon.isShowOperateVolume = true;

                chatArea.CanOperateDevice = true;
                chatArea.CanOperatePlayer = true;

                chatArea.OnSpeakingConnected(cuon);

                // Once the user is connected, their raised hand is removed from the chat area.
                chatArea.RemoveHandUpUser(cuon.userCode);

                return true;
            }
            else
            {
                logger.Error("MicConnect： 获得连麦拉流地址为空！");
                return false;
            }
        }

        #endregion


        #region 连麦转推

        /// <summary>
        /// Each call creates a new helper in the relayLinkMicHelper field and subscribes to its
        /// error event before the relay starts.
        /// </summary>
        private void StartRelayMicLink(string currMicCamPath, string retweetMicUrl, int port)
        {
            relayLinkMicHelper = new Help.RelayLinkMicHelper(currMicCamPath, retweetMicUrl, port);
            relayLinkMicHelper.OnRelayRtmpError += RelayLinkMicHelper_OnRelayRtmpError;
            relayLinkMicHelper.StartRelayRtmpFile();
            Task.Run(() =>
            {
                try
                {
                    // The task waits 2 seconds after the relay starts, then asks the helper for
                    // its local RTMP URL and opens it in the speaking control.
                    Thread.Sleep(2000);
                    var localRtmpUrl = relayLinkMicHelper.GetLocalRtmpUrl();
                    chatArea.SpeakingControl.RemoveIsStreamBreak();
                    chatArea.SpeakingControl.BztVideo.OpenRtmpFile(localRtmpUrl, InteractiveInfo.EvnevexCatureApi.EvnevexGetPushMusic());
                    chatArea.SpeakingControl.AddIsStreamBreak();
                }
                catch (Exception ex)
                {
                    logger.Error("连麦转推：播放本地转推异常，" + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// On a relay error, the existing helper's relay is restarted. After 2 seconds, the current
        /// playback is stopped with StopEx and the local URL is opened again.
        /// </summary>
        private void RelayLinkMicHelper_OnRelayRtmpError(int result)
        {
            logger.Info("连麦转推异常结束：" + result);
            relayLinkMicHelper.StartRelayRtmpFile();
            Task.Run(() =>
            {
                try
                {
                    Thread.Sleep(2000);
                    this.chatArea.SpeakingControl.BztVideo.StopEx();
                    var localRtmpUrl = relayLinkMicHelper.GetLocalRtmpUrl();
                    chatArea.SpeakingControl.RemoveIsStreamBreak();
                    chatArea.SpeakingControl.BztVideo.OpenRtmpFile(localRtmpUrl, InteractiveInfo.EvnevexCatureApi.EvnevexGetPushMusic());
                    chatArea.SpeakingControl.AddIsStreamBreak();
                }
                catch (Exception ex)
                {
                    logger.Error("连麦转推异常结束：重新播放本地转推异常，" + ex.Message, ex);
                }
            });
        }
        #endregion
    }
}
