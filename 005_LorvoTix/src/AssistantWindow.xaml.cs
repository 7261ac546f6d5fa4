/*
 * Handles the classroom window's reactions to video player status changes, its periodic background
 * timers and its chat-area actions. The screen and camera player callbacks run on the dispatcher.
 * They set or clear break flags and queue a limited number of automatic re-pulls while a class is
 * running. The network timer counts consecutive failed checks and uses the same break flags to
 * re-pull broken streams or restore link-mic audio when the connection returns. Other timers
 * refresh the online and blacklisted user lists and compare the server session id with the stored
 * one, and StopAllTimer and StartAllTimer4RestartClass stop all of these and restart some.
 * Chat-area events wired in LoadChatArea go to handlers that update the chat UI and call
 * messageApiHelper for notices, bans, kicks and mic control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media.Imaging;
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using jaltatro.CommonControl;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CourseSub;
using jaltatro.Entity.Room;
using jaltatro.Help;
using jaltatro.CommonWindow;
using System.Net.NetworkInformation;
using jaltatro.Entity;
using LorvoTix.CommonInfo;
using jaltatro.ThemeDictionary;
using jaltatro.Common;
using jaltatro.Entity.ImMessage;
using LorvoTix.Help;

using log4net;
using SelveVia.BWebSocket;
using System.Windows.Threading;

namespace LorvoTix
{
	/// <summary>
	/// AssistantWindow.xaml 的交互逻辑
	/// </summary>
	public partial class AssistantWindow : Window
    {
        #region 视频流播放状态

        /// <summary>
        /// Reacts to status strings from the teacher screen player. The whole body is queued on the
        /// dispatcher, so it can touch window state and UI-bound properties from whatever thread
        /// raised the event. Strings other than "open", "play" and "end" fall through every branch
        /// and do nothing.
        /// </summary>
        private void EvnevexVideoTeacherScreen_playStatus(string playStatus)
        {
            Action _action = delegate ()
            {
               
                // A successful open clears the reload button, both flags and the retry counter, so
                // the next break starts with a fresh automatic retry budget.
                if (playStatus == "open")
                {
                    try
                    {
                        IsShowBtnPull = false;
                        this.isScreenPullBreak = false;
                        this.isScreenPulling = false;
                        this.repullScreenAutoCount = 0;
                        logger.Info("BztprintfMessage id=30  IsShowBtnPull = false;");
                    }
                    catch (Exception ex)
                    {
                        logger.Error("BztprintfMessage" + ex.Message, ex);

                    }
                }
                else if (playStatus == "play")
                {
                    try
                    {
                        // State is reset here only while the reload button is still showing, which
                        // means a stream that broke has started playing again without a new
                        // "open".
                        if (IsShowBtnPull == true)
                        {
                            IsShowBtnPull = false;
                            this.isScreenPullBreak = false;
                            this.isScreenPulling = false;
                            this.repullScreenAutoCount = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("id == 31:" + ex.Message, ex);
                    }
                }
                else if (playStatus == "end")
                {
                     //播放流中断
                     try
                    {
                        // The break flag is set even when no class is running.
                        // ConnectIpTimerInvoker reads this flag together with isScreenPulling to
                        // decide whether to re-pull after the network comes back.
                        this.isScreenPullBreak = true;
                        this.isScreenPulling = false;


                        if (InteractiveInfo.IsStartClass)
                        {

                            logger.Info("BztprintfMessage IsStartClass id=35 显示重新加载IsShowBtnPull=true");
                            IsShowBtnPull = true;

                            // Automatic retries are only attempted while CheckNet reports a
                            // connection. Otherwise recovery is left to ConnectIpTimerInvoker once
                            // connectivity returns.
                            bool net = this.CheckNet();
                            if (net)
                            {
                                // The counter only grows inside the queued action, so values 0
                                // through 3 pass this test and up to four automatic re-pulls are
                                // made. For example, after four failed re-pulls the counter is 4,
                                // and the next "end" shows the toast instead of retrying. The
                                // counter goes back to zero on "open", or on "play" while the
                                // reload button shows.
                                if (this.repullScreenAutoCount <= 3)
                                {
                                    // This is already running on the dispatcher, so the re-pull is
                                    // queued behind pending work. The break flag is checked again
                                    // because an "open" or "play" handled in between clears it,
                                    // which cancels this retry.
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        try
                                        {
                                            // If the break flag was cleared before this runs, the
                                            // counter is left unchanged and no re-pull happens.
                                            if (this.isScreenPullBreak)
                                            {
                                                logger.Info("显示重新加载： 自动重新加载主屏幕拉流");
                                                this.repullScreenAutoCount++;
                                                this.RePullScreenStream();
                                            }
                                            
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.Error("显示重新加载： 自动重新加载主屏幕拉流 失败：" + ex.Message, ex);
                                        }

                                    }));
                                }
                                else
                                {
                                    logger.Info("多次自动拉流主屏幕失败");
                                    ShowToast("多次自动拉流主屏幕失败", "information");
                                }
                            }
                            else
                            {
                                logger.Info("主屏幕播放器断流：网路不同");
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("id==35 显示重新加载 错误" + ex.Message, ex);
                    }
                }
            };
            // BeginInvoke returns at once; playStatus is captured by the closure, so later status
            // events queue their own actions in order behind this one.
            this.Dispatcher.BeginInvoke(_action);
        }




        /// <summary>
        /// Follows the same status handling as the screen player, applied to the camera stream with
        /// its own flags and counter. On "open" and on every "play" it also hides the camera
        /// placeholder grid gdCameraImg.
        /// </summary>
        private void EvnevexVideoTeacherCam_playStatus(string playStatus)
        {
            Action _action = delegate ()
            {
                
                if (playStatus == "open")
                {
                    try
                    {
                        IsCamShowBtnPull = false;
                        this.isCameraPullBreak = false;
                        this.isCameraPulling = false;
                        this.repullCameraAutoCount = 0;

                        this.gdCameraImg.Visibility = Visibility.Collapsed;

                        logger.Info("BztprintfMessage id=30  IsShowBtnPull = false;");
                    }
                    catch (Exception ex)
                    {
                        logger.Error("BztprintfMessage" + ex.Message, ex);

                    }
                }
                else if (playStatus == "play")
                {
                    try
                    {
                        if (IsCamShowBtnPull == true)
                        {
                            IsCamShowBtnPull = false;
                            this.isCameraPullBreak = false;
                            this.isCameraPulling = false;
                            this.repullCameraAutoCount = 0;
                        }
                        // The placeholder is hidden on every "play", not only when recovering from
                        // a break.
                        this.gdCameraImg.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        logger.Error("id == 31:" + ex.Message, ex);
                    }
                }
                else if (playStatus == "end")
                {
                    //播放流中断

                    try
                    {
                        // Unlike the screen handler, the break flag is set only inside this
                        // condition. A camera that ends while the class is off, the camera is not
                        // started, or the camera was closed by hand is never marked broken, so
                        // ConnectIpTimerInvoker will not try to re-pull it either.
                        if (  InteractiveInfo.IsStartClass && InteractiveInfo.IsStartCam && !this.isCameraCloseManual)
                        {

                            logger.Info("BztprintfMessage IsStartClass id=35 显示重新加载IsShowBtnPull=true");
                            IsCamShowBtnPull = true;
                            this.isCameraPullBreak = true;
                            this.isCameraPulling = false;
                            bool net = this.CheckNet();
                            if (net)
                            {
                                //自动显式重新拉流： 断流3次显示重新加载 
                                if (this.repullCameraAutoCount <= 3)
                                {
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        try
                                        {
                                            // The check is repeated inside the queued action, so
                                            // an "open" or "play" that arrives first clears the
                                            // flag and the re-pull is skipped.
                                            if (this.isCameraPullBreak)
                                            {
                                                logger.Info("EvnevexVideoTeacherCam BztprintfMessage id=35 显示重新加载： 自动重新加载摄像头拉流");
                                                this.repullCameraAutoCount++;
                                                this.RePullCameraStream();
                                            }
                                            
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.Error("EvnevexVideoTeacherCam BztprintfMessage id=35 显示重新加载： 自动重新加载摄像头拉流 失败：" + ex.Message, ex);
                                        }

                                    }));
                                }
                                else
                                {
                                    logger.Info("多次自动拉流摄像头失败");
                                    ShowToast("多次自动拉流摄像头失败", "information");
                                }
                            }
                            else
                            {
                                logger.Info("摄像头拉流断流：网路终端");
                            }
                            
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("id==35 显示重新加载 错误" + ex.Message, ex);
                    }


                    
                }

            };
            this.Dispatcher.BeginInvoke(_action);
        }




        #endregion

        #region 全局未处理异常捕获
        /// <summary>
        /// Logs any exception that reaches the dispatcher unhandled. Setting Handled to true tells
        /// WPF the exception was dealt with, so the application keeps running instead of shutting
        /// down.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Error("未处理异常:" + e.Exception.Message, e.Exception);

            e.Handled = true;
        }
        #endregion

        #region 防止睡眠操作
        /// <summary>
        /// Asks SystemSleep to keep the system and the screen awake. Any exception is logged and
        /// swallowed, so a failure here does not stop the window from starting.
        /// </summary>
        private void PreventForCurrentThread()
        {

            try
            {
                logger.Info("阻止系统睡眠，阻止屏幕关闭");
                SystemSleep.PreventForCurrentThread(true);
            }
            catch (Exception ex)
            {
                logger.Error("阻止系统睡眠，阻止屏幕关闭" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Undoes PreventForCurrentThread through SystemSleep; failures are only logged.
        /// </summary>
        private void RestoreForCurrentThread()
        {
            try
            {
                SystemSleep.RestoreForCurrentThread();

            }
            catch (Exception ex)
            {
                logger.Error("恢复此线程曾经阻止的系统休眠和屏幕关闭" + ex.Message, ex);
            }
        }
        #endregion

        #region 再次点名

        /// <summary>
        /// Starts another roll call through the message API. A negative returned id is treated as
        /// failure and only logged, while any id of zero or more is stored in App.checkInId for
        /// later use.
        /// </summary>
        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {

            int CheckInId = await this.messageApiHelper.RollCall(true, App.userCode);

            bool isSuccess = CheckInId >= 0;
            if (!isSuccess)
            {
                logger.Info("再次点名调用消息接口失败");
            }
            else
            {
                App.checkInId = CheckInId;
            }

        }

        #endregion

        #region 检测网络
        /// <summary>
        /// Creates the user-list timer only if none exists, so repeated calls do not stack timers.
        /// The first tick comes after 100 ms and later ticks every 60 seconds, on a thread-pool
        /// thread.
        /// </summary>
        public void StartCheckUserListTimer()
        {
            if (CheckUserTimer == null)
            {
                CheckUserTimer = new Timer(this.CheckUserListTimerInvoker, null, 100, 60000);
            }

        }

        #endregion

        /// <summary>
        /// Fetches the online user list and the blacklist off the UI thread, then applies both
        /// lists in one dispatcher call. The null check lets a tick that was already queued exit
        /// once DisCheckUserTimer has cleared the field.
        /// </summary>
        public async void CheckUserListTimerInvoker(object obj)
        {
            try
            {
                if (CheckUserTimer == null)
                {
                    return;
                }

                OnlineUserDataV2 userData4 = await GetOnlineUserListV2();

                var lstBlackUser = await GetBlackUserList();

                // Awaiting the dispatcher operation keeps this tick running until both lists have
                // been applied to the chat area.
                await this.Dispatcher.BeginInvoke(new System.Action(delegate ()
                {
                    CheckGetOnlineUser(userData4.OnlineUserList, userData4.UserCount);
                    CheckGetBlakUserList(lstBlackUser);
                }));
            }
            catch (Exception ex)
            {
                logger.Error("CheckUserListTimerInvoker Error:" + ex.Message, ex);
            }
        }


        /// <summary>
        /// Disposing stops future ticks. Clearing the field lets StartCheckUserListTimer create a
        /// new timer later, and makes a callback still in flight return early.
        /// </summary>
        public void DisCheckUserTimer()
        {
            CheckUserTimer?.Dispose();
            CheckUserTimer = null;

        }

        /// <summary>
        /// Shows the notice on the dispatcher and closes this window when the dialog call returns.
        /// </summary>
        public void OnLiveTypeChanged()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                EvnevexMessageBox.ShowDialog("直播课已切换，请重新进入", Window.GetWindow(this));
                this.Close();
            }));
        }


        /// <summary>
        /// Creates the network-check timer once: the first check comes after 100 ms and later
        /// checks every 5 seconds.
        /// </summary>
        public void StartIpTimer()
        {
            if (CheckIpTimer == null)
            {
                CheckIpTimer = new Timer(this.ConnectIpTimerInvoker, null, 100, 5000);
            }
        }


        /// <summary>
        /// The lock keeps overlapping timer callbacks apart. A System.Threading.Timer can start a
        /// new callback while the previous one is still running, and without the lock two ticks
        /// could change countIp and start recovery at the same time. countIp holds the number of
        /// consecutive failed checks.
        /// </summary>
        public void ConnectIpTimerInvoker(object obj)
        {

            lock (this.ipTimerLocker)
            {
                try
                {
                    bool isNetAvailable = this.CheckNet();
                    if (!isNetAvailable)
                    {
                        this.countIp++;
                        // With a 5 second period, the third consecutive failure comes about 10
                        // seconds after the first and shows the toast. Every failed check after
                        // that shows it again until the network returns.
                        if (this.countIp >= 3)
                        {
                            ShowToast("网络中断,请检查网络", "information");

                            logger.Info("网络中断 上课状态：" + InteractiveInfo.IsStartClass.ToString());
                        }
                    }
                    else
                    {
                        // Reconnecting the message socket and the recovery toasts happen only
                        // after an outage of at least three failed checks. A shorter blip is not
                        // treated as a disconnect.
                        if (this.countIp >= 3)
                        {
                            ShowToast("网络恢复", "information");

                            logger.Info("重新连接ws消息");
                            this.ReConnectWs();

                            if (InteractiveInfo.IsMicLinking) {
                                ShowToast("网络恢复，重新推流", "information");

                                logger.Info("网络恢复 连麦状态：" + InteractiveInfo.IsMicLinking.ToString());
                            }
                        }

                        // Stream checks run after any failed check (countIp above zero), even a
                        // single one, but only while a class is running.
                        if (this.countIp > 0 && InteractiveInfo.IsStartClass)
                        {
                            //睡眠恢复后，检测pull状态点，如果拉流中断，自动拉流
                            if (this.isScreenPullBreak && !this.isScreenPulling)
                            {
                                // The flags are checked again on the dispatcher because a player
                                // "open" or "play" may have cleared the break first. The pulling
                                // flag keeps a second re-pull from starting while one is marked as
                                // in progress.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (this.isScreenPullBreak && !this.isScreenPulling)
                                        {
                                            logger.Info("断网后恢复： 重新加载主屏幕拉流");
                                            this.RePullScreenStream();
                                        }
                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Error("网络恢复后重新拉流失败：" + ex.Message, ex);
                                    }

                                }));

                            }

                            // The camera stream gets the same recheck-and-re-pull treatment as the
                            // screen stream.
                            if (this.isCameraPullBreak && !this.isCameraPulling)
                            {
                               
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (this.isCameraPullBreak && !this.isCameraPulling)
                                        {
                                            logger.Info("断网后恢复： 重新加载摄像头拉流");
                                            this.RePullCameraStream();
                                        }
                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Error("网络恢复后重新拉流失败：" + ex.Message, ex);
                                    }

                                }));
                                
                            }




                            //断网时其他用户连麦，恢复时重新拉流
                            var currMicLinkUser = this.chatArea.SpeakingControl.CurrentSpeakingUser;
                            // If someone is speaking, the action depends on who it is. Another
                            // speaker's stream is pulled again. For the local user, a re-push
                            // happens only when needReconnectMic is set and no mic connection is
                            // already in progress.
                            if (currMicLinkUser != null)
                            {

                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (currMicLinkUser.userCode != App.userCode)
                                    {

                                        logger.Info("网络恢复:其他人连麦，重新拉流");
                                        this.RePullLinkMic(currMicLinkUser, true);
                                    }
                                    else
                                    {
                                        if (needReconnectMic && !isMicConnecting)
                                        {
                                            logger.Info("网络恢复:本人连麦，重新推流");
                                            this.RePushMicStream();
                                        }
                                        else
                                        {
                                            logger.Info(string.Format("网络恢复:无需重新推流：needReconnectMic={0}, isMicConnecting={1}", needReconnectMic, isMicConnecting));
                                        }
                                    }

                                }));
                            }

                        }

                        // Reset after every successful check, so the next outage counts failures
                        // from zero and recovery runs only once per outage.
                        this.countIp = 0;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("ConnectIpTimerInvoker" + ex.Message, ex);
                }
            }
        }


        /// <summary>
        /// Stops the network-check timer and clears the field so StartIpTimer can create a new one.
        /// </summary>
        private void DisIpTimer()
        {
            CheckIpTimer?.Dispose();
            CheckIpTimer = null;

        }

        /// <summary>
        /// Delegates the message socket reconnect to ClassroomWindowHelper and passes this window's
        /// logger.
        /// </summary>
        public void ReConnectWs()
        {
            ClassroomWindowHelper.ReConnectWs(logger);
        }

        #region 权限监控

        /// <summary>
        /// Creates the session-check timer once: the first check comes after 1 second and later
        /// checks every 30 seconds.
        /// </summary>
        private void StartAuthSessionCheckTimer()
        {
            if (authSessionCheckTimer == null)
            {
                authSessionCheckTimer = new Timer(this.AuthSessionCheckTimerInvoker, null, 1000, 30 * 1000);
            }
        }

        /// <summary>
        /// Compares the session id returned by the room service with App.authSessionId. A
        /// different, non-empty id is handled as a kick with code "401", and the timer is then
        /// stopped so the kick is not handled again. An empty session id, or a failed or
        /// unsuccessful request, leaves the timer running for the next check.
        /// </summary>
        private async void AuthSessionCheckTimerInvoker(object obj)
        {
            try
            {
                jaltatro.Entity.Room.UserSessionEntity session = await roomService.GetUserSession(App.partnerId, App.roomId, App.userCode, App.userRole);

                if (session != null && session.success)
                {
                    var strSession = session.data.session;

                    if (!string.IsNullOrEmpty(strSession) && App.authSessionId != strSession)
                    {
                        logger.Info("检查AuthSessionId：与当前session不同");

                        //被踢出
                        this.HandleKickMessage("401");

                        this.DisAuthSessionCheckTimer();
                    }

                }
                else
                {
                    logger.Error("检查AuthSessionId失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error("AuthSessionCheckTimerInvoker Error:" + ex.Message, ex);
            }
        }

        private void DisAuthSessionCheckTimer()
        {
            authSessionCheckTimer?.Dispose();
            authSessionCheckTimer = null;
        }
        #endregion

        #region 暂停重开课堂操作
        /// <summary>
        /// Stops the user-list, network and session timers and the pull-status check, in that
        /// order. They share one try block, so an exception from one step skips the steps after it
        /// and is only logged.
        /// </summary>
        private void StopAllTimer()
        {
            try
            {
                //去除用户列表定时
                this.DisCheckUserTimer();

                //取消检测定时操作
                this.DisIpTimer();

                this.DisAuthSessionCheckTimer();

                this.StopCheckPullNetStatus();
            }
            catch (Exception ex)
            {
                logger.Error("StopAllTimer Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Restarts only the network and session timers. The user-list timer and the pull-status
        /// check are not started here.
        /// </summary>
        private void StartAllTimer4RestartClass()
        {
            try
            {
                //添加检测断网功能
                this.StartIpTimer();

                //启动检测权限定时
                this.StartAuthSessionCheckTimer();
            }
            catch (Exception ex)
            {
                logger.Error("StartAllTimer4RestartClass Error:" + ex.Message, ex);
            }
        }
        #endregion

        #region 公告
        /// <summary>
        /// Clears the stored notice window reference once that window has closed.
        /// </summary>
        private void NoticeRead_Closed(object sender, EventArgs e)
        {
            noticeRead = null;
        }

        /// <summary>
        /// Opens the notice editor as a modal dialog. The Save handler sends the edit only when it
        /// is non-empty and changed, shows a message in the other cases, and closes the editor
        /// every time.
        /// </summary>
        private void ChatArea_OnNoticeTextEditClick(string noticeText)
        {
            NoticeEditWindow noticeEdit = new NoticeEditWindow() { NoticeText = noticeText };
            noticeEdit.btnSave.Click += (sender, e) =>
            {
                string text = noticeEdit.tbMessage.Text.Trim();
                // The emptiness test uses trimmed text, but the comparison and the saved value use
                // the raw text. For example, "abc " against an original "abc" counts as a change
                // and is sent with its trailing space.
                if (!string.IsNullOrEmpty(text))
                {
                    if (noticeEdit.tbMessage.Text != noticeEdit.NoticeText)
                    {
                        this.chatArea.NoticeText = noticeEdit.tbMessage.Text;
                        this.UpdateNotice(this.chatArea.NoticeText);
                    }
                    else
                    {
                        EvnevexMessageBox.ShowDialog("未修改公告", this);
                    }
                }
                else
                {
                    EvnevexMessageBox.ShowDialog("请输入不为空的公告！", this);
                }
                noticeEdit.Close();
            };
            noticeEdit.ShowDialog();
        }

        /// <summary>
        /// Removing the notice sends an empty string. UpdateNotice then shows no success toast, but
        /// it still reports a failed send.
        /// </summary>
        private void ChatArea_OnNoticeTextRemoveClick()
        {
            this.UpdateNotice("");
        }

        /// <summary>
        /// Sends the notice through the message API and reports the result with toasts on the
        /// dispatcher. On success a toast appears only for a non-empty notice.
        /// </summary>
        private async void UpdateNotice(string noticeTxt)
        {
            logger.Info("公告编辑成功:" + noticeTxt);

            bool isSuccess = await this.messageApiHelper.UpdateClassNotice4Msg(noticeTxt);
            if (isSuccess)
            {
                if (!string.IsNullOrEmpty(noticeTxt))
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        toast.ShowToast("success", "已修改公告：" + noticeTxt);
                    }));
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    toast.ShowToast("error", "公告发送失败");
                }));
            }
        }

        #endregion

        #region 聊天交互区操作

        /// <summary>
        /// 初始化聊天交互区
        /// </summary>
        private void LoadChatArea()
        {
            // Builds the user list before setting the role, the local user code and the event
            // handlers. Handlers are added with +=, so calling this method twice would subscribe
            // each one twice and run every handler twice per event.
            InitUserList();

            this.chatArea.UserRole = App.UserRoleEnum;
            this.chatArea.MeUserCode = App.userCode;

            this.chatArea.KickUserMenuClick += new KickUserMenuActionHandler(ChatArea_KickUserMenuClick);
            this.chatArea.OnlineUserControl.OnRemoveBlackUserClick += OnlineUserControl_OnRemoveBlackUserClick;

            this.chatArea.BanndUserChatMenuClick += new BanndUserChatMenuActionHandler(ChatArea_BanndUserChatMenuClick);
            this.chatArea.InviteUserMenuClick += new InviteUserMenuActionHandler(ChatArea_InviteUserMenuClick);
            this.chatArea.OperateCameraMenuClick += new OperateCameraMenuActionHandler(ChatArea_OperateCameraMenuClick);
            this.chatArea.OperateMicMenuClick += new OperateMicMenuActionHandler(ChatArea_OperateMicMenuClick);
            this.chatArea.OperateSpeakerSoundMenuClick += new OperateSpeakerSoundMenuActionHandler(ChatArea_OperateSpeakerSoundMenuClick);

            this.chatArea.OnHandUpAgreeClick += new StudentHandUpAgreeHandler(ChatArea_OnHandUpAgreeClick);
            this.chatArea.IsStreamBreak += new IsStreamBreakHandler(ChatArea_IsStreamBreak);

            this.chatArea.OnAllBannded += new OnAllBannedHandler(ChatArea_OnAllBannded);
            this.chatArea.OnNoticeTextEditClick += new OnNoticeTextEditClickHandler(ChatArea_OnNoticeTextEditClick);
            this.chatArea.OnNoticeTextRemoveClick += new OnNoticeTextRemoveClickHandler(ChatArea_OnNoticeTextRemoveClick);
            this.chatArea.OnSendChatMessage += new OnSendChatMessageHandler(ChatArea_OnSendChatMessage);

            this.chatArea.OnMsgItemResendClick += new OnMsgItemResendClickHandler(ChatArea_OnMsgItemResendClick);

            this.chatArea.EndSpeakingMenuClick += new EndSpeakingMenuActionHandler(ChatArea_EndSpeakingMenuClick);

            this.chatArea.OnOpenLocalFile += new OnOpenLocalFileHandler(ChatArea_OnOpenLocalFile);
            this.chatArea.OnChatImageUploadCompleted += ChatArea_OnChatImageUploadCompleted;

            this.chatArea.ChangeTab += ChatArea_ChangeTab;
            this.chatArea.OnOnlineUserSearch += ChatArea_OnOnlineUserSearch;

            // Remote settings are applied after the handlers are wired, so the chat area starts
            // with the server's ban, upload and rate-limit state.
            this.SetChatAreaFromRemoteSettings();
        }

        /// <summary>
        /// Copies the room settings into the chat area. An ImageSendPermissions value of 1 turns
        /// image upload off, and any other value turns it on. chatFrequency is multiplied by 1000
        /// for the send limit; for example, 3 becomes 3000. If chatFrequency has no value, the
        /// current limit is kept.
        /// </summary>
        private void SetChatAreaFromRemoteSettings()
        {
            if (InteractiveInfo.FlagAllowChat)
            {
                this.chatArea.ChatControl.SetAllBannedChecked(false);
            }
            else
            {
                this.chatArea.ChatControl.SetAllBannedChecked(true);
            }

            if (InteractiveInfo.ImageSendPermissions == 1)
            {
                this.chatArea.CanUploadImage = false;
            }
            else
            {
                this.chatArea.CanUploadImage = true;
            }

            if (InteractiveInfo.LiveRoomInfo.chatFrequency.HasValue)
            {
                this.chatArea.ChatControl.SendChatMsgLimitTime = InteractiveInfo.LiveRoomInfo.chatFrequency.Value * 1000;
            }
            
        }

        /// <summary>
        /// The search text is only logged: the whole online list is fetched again and passed to
        /// CheckGetOnlineUser.
        /// </summary>
        private async void ChatArea_OnOnlineUserSearch(string searchName)
        {
            try
            {
                logger.Info("手动搜索用户列表：" + searchName);

                OnlineUserDataV2 userData = await GetOnlineUserListV2();
                this.CheckGetOnlineUser(userData.OnlineUserList, userData.UserCount);
            }
            catch (Exception ex)
            {
                logger.Error("ChatArea_OnOnlineUserSearch Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Completes an image message once the upload has finished. On success it builds a ToUser
        /// from the private chat target, if there is one, and sends the image message. On failure
        /// it stores the data needed to send again on the chat entity and marks it for resend.
        /// </summary>
        private void ChatArea_OnChatImageUploadCompleted(bool isSuccess, string imgUrl, ChatMsgListItemEntity chatEntity, ImageContent imgcontent, OnlineUserEntity chatToUser)
        {
            try
            {
                if (isSuccess)
                {
                    ToUser toUser = null;
                    if (chatToUser != null)
                    {
                        toUser = new ToUser()
                        {
                            avatar = chatToUser.avatar,
                            userCode = chatToUser.userCode,
                            userName = chatToUser.userName,
                            userRole = chatToUser.userRole.Value
                        };
                    }

                    this.SendImageChatMsg(imgUrl, chatToUser, imgcontent, toUser, chatEntity);
                }
                else
                {
                    logger.Info("发送消息失败：上传图片失败");

                    // The resend data keeps the group id, the local IM user info, the image URL,
                    // the target and the image content, with type "image".
                    chatEntity.ReSendData = new ReSendMsgEntity(App.timGroupId, selfUserInfo4Im)
                    {
                        msg = imgUrl,
                        chatToUser = chatToUser,
                        imgcontent = imgcontent,
                        type = "image"
                    };
                    chatEntity.NeedReSend = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("ChatArea_OnChatImageUploadCompleted Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The chat area shows the new ban state at once, before the server call.
        /// InteractiveInfo.FlagAllowChat changes only when the message API call succeeds, and a
        /// failure is only logged.
        /// </summary>
        private async void ChatArea_OnAllBannded(bool isBanned)
        {
            this.chatArea.IsAllChatBannd(isBanned, null);

            if (isBanned)
            {
                bool isSuccess = await this.messageApiHelper.ForbidChat4All(App.userName);
                if (!isSuccess)
                {
                    logger.Info("全体禁言消息接口调用失败");
                }
                else
                {
                    InteractiveInfo.FlagAllowChat = false;
                }
            }
            else
            {
                bool isSuccess = await this.messageApiHelper.AllowChat4All(App.userName);
                if (!isSuccess)
                {
                    logger.Info("全体解除禁言消息接口调用失败");
                }
                else
                {
                    InteractiveInfo.FlagAllowChat = true;
                }
            }
        }

        /// <summary>
        /// Marks the user's entity and updates the chat area first, then asks the server to ban or
        /// allow that one user. A failed call is only logged.
        /// </summary>
        private async void ChatArea_BanndUserChatMenuClick(OnlineUserEntity userEntity, bool isBannd)
        {
            try
            {
                userEntity.isChatBannd = isBannd;
                this.chatArea.IsAllChatBannd(isBannd, userEntity);

                if (isBannd)
                {
                    bool isSuccess = await this.messageApiHelper.ForbidChat4One(userEntity.userCode, App.userName);
                    if (!isSuccess)
                    {
                        logger.Info("禁言消息接口调用失败");
                    }
                }
                else
                {
                    bool isSuccess = await this.messageApiHelper.AllowChat4One(userEntity.userCode, App.userName);
                    if (!isSuccess)
                    {
                        logger.Info("解除禁言接口调用失败");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("ChatArea_BanndUserChatMenuClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// The user is removed from the local blacklist before the server call, and a failed
        /// UserFree call is only logged.
        /// </summary>
        private async void OnlineUserControl_OnRemoveBlackUserClick(object sender, OnRemoveBlackUserClickArgs args)
        {
            try
            {
                logger.Info("取消黑名单usc: " + args.UserEntity.userCode);

                this.chatArea.RemoveBlackUser(args.UserEntity.userCode);

                bool isSuccess = await this.messageApiHelper.UserFree(App.userName, args.UserEntity.userCode);
                if (!isSuccess)
                {
                    logger.Info("解除黑名单消息接口调用失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error("OnlineUserControl_OnRemoveBlackUserClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Kicks a user for the given time. A user already in the blacklist with isBlackUser set
        /// gets a message and no server call. After a successful kick the user moves from the
        /// online list to the blacklist; a failure is logged and shown as a toast.
        /// </summary>
        private async void ChatArea_KickUserMenuClick(OnlineUserEntity userEntity, int time)
        {
            try
            {
                List<string> userCodes = new List<string>();
                userCodes.Add(userEntity.userCode);

                var blackUserList = this.chatArea.BlackUserList;
                if (blackUserList.Any(q => q.userCode == userEntity.userCode && q.isBlackUser))
                {
                    EvnevexMessageBox.ShowOk(string.Format("该{0}已被踢出", App.AppParams.StudentName), this, true);
                    return;
                }

                logger.Info("踢人usc:" + string.Join(",", userCodes.ToArray()));

                bool isSuccess = await this.messageApiHelper.KickOut(time, App.userCode, userEntity.userCode);
                if (isSuccess)
                {
                    userEntity.isBlackUser = true;
                    // The remove and the add run under the lock that guards the online user list,
                    // so other holders of that lock never see the user in both lists or in
                    // neither.
                    lock (ChatAreaTabControl.OnlineUserListLocker)
                    {
                        this.chatArea.RemoveOnlineUser(userEntity.userCode);
                        this.chatArea.AddBlackUser(userEntity);
                        logger.Info("加入黑名单:" + userEntity.userCode);
                    }
                    return;
                }

                logger.Info(string.Format("踢人消息接口调用失败：userCode={0}, time={1}", userEntity.userCode, time));
                ShowToast("踢人失败", "information");
            }
            catch (Exception ex)
            {
                logger.Error("ChatArea_KickUserMenuClick Error" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Tab index 3 refreshes the online list and the blacklist from the server. Tab index 0
        /// sets isInMicTab, and any other tab clears it.
        /// </summary>
        private async void ChatArea_ChangeTab(int tabIndex)
        {
            if (tabIndex == 3)
            {
                logger.Info("选中用户Tab，刷新数据");

                OnlineUserDataV2 userData = await GetOnlineUserListV2();
                // A null online result is skipped, but the blacklist result is passed on
                // unchecked.
                if (userData != null)
                {
                    this.CheckGetOnlineUser(userData.OnlineUserList, userData.UserCount);
                }

                List<OnlineUserEntity> blackUserList = await GetBlackUserList();
                this.CheckGetBlakUserList(blackUserList);
            }

            if (tabIndex == 0)
            {
                this.isInMicTab = true;
            }
            else
            {
                this.isInMicTab = false;
            }
        }

        /// <summary>
        /// When the current speaker is the local user, this ends their own link: it restores the
        /// hand-up buttons, stops the mic and speaker, closes the camera push, clears the link
        /// flags, and then tells the server. For any other speaker, it ends the speaking state
        /// locally and sends a force-off-mic message for that user through the IM client.
        /// </summary>
        private async void ChatArea_EndSpeakingMenuClick(OnlineUserEntity userEntity)
        {
            if (this.chatArea.SpeakingControl.CurrentSpeakingUser != null && this.chatArea.SpeakingControl.CurrentSpeakingUser.userCode == App.userCode)
            {
                logger.Info("自己下麦");

                this.chatArea.SpeakingControl.RemoveIsStreamBreak();
                this.chatArea.OnSpeakingEnd();

                // The button changes are queued on the dispatcher, so they may run after the
                // capture shutdown below has started.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.gridHandUp.Visibility = Visibility.Visible;
                    this.btnHandUp.Visibility = Visibility.Visible;
                    this.btnEndHandUp.Visibility = Visibility.Collapsed;
                }));

                InteractiveInfo.EvnevexCatureApi.StopMic();
                InteractiveInfo.EvnevexCatureApi.StopSpk();
                this.camera.CloseCameraAndPush(true, false);

                InteractiveInfo.IsMicLinking = false;
                InteractiveInfo.IsMicCamLinking = false;
                InteractiveInfo.CameraIsOpen = false;
                InteractiveInfo.IsHandUping = false;

                // The server is told only after the local mic, speaker and camera are already
                // stopped; a failed call is only logged.
                bool isSuccess = await this.messageApiHelper.MicLinkConnect(false, App.userCode);
                if (!isSuccess)
                {
                    logger.Info("自己下麦：调用消息接口失败");
                }
            }
            else
            {
                logger.Info("强制别人下麦");

                this.chatArea.SpeakingControl.RemoveIsStreamBreak();
                this.chatArea.OnSpeakingEnd();

                List<string> userCodes = new List<string>();
                userCodes.Add(userEntity.userCode);

                // The message is built from a list that holds just the target user code.
                string json = JsonHelper.ToJson(messageFactory.MessageClassOffMic(userCodes));
                App.ImClient.RespMessageWithUid("/evnevex/live/api/message/force/off/mic", json);
            }
        }

        /// <summary>
        /// Ignored entirely when ImageSendPermissions is 1. Otherwise it reads the pixel size from
        /// the first frame of a PNG or JPEG file. Any other extension keeps a size of 0 by 0, and
        /// the local file path is then sent as an image message.
        /// </summary>
        private void ChatArea_OnOpenLocalFile(OpenLocalFileType type, string filepath)
        {
            if (InteractiveInfo.ImageSendPermissions != 1)
            {
                OnlineUserEntity chatToUser = this.chatArea.GetPrivateChatUser();

                int width = 0;
                int height = 0;

                FileInfo fileInfo = new FileInfo(filepath);
                // The extension is lower-cased, so ".PNG" and ".JPG" pick the same decoders as
                // their lower-case forms.
                string extension = fileInfo.Extension.ToLower();

                if (extension == ".png")
                {
                    PngBitmapDecoder decoder = new PngBitmapDecoder(new Uri(filepath), BitmapCreateOptions.None, BitmapCacheOption.None);
                    BitmapFrame frame = decoder.Frames[0];
                    width = frame.PixelWidth;
                    height = frame.PixelHeight;
                }
                else if (extension == ".jpg" || extension == ".jpeg")
                {
                    JpegBitmapDecoder decoder = new JpegBitmapDecoder(new Uri(filepath), BitmapCreateOptions.None, BitmapCacheOption.None);
                    BitmapFrame frame = decoder.Frames[0];
                    width = frame.PixelWidth;
                    height = frame.PixelHeight;
                }

                ImageContent imgContent = new ImageContent()
                {
                    path = filepath,
                    width = width,
                    height = height
                };

                // Forces a garbage collection after the decoders go out of scope, before the
                // message is sent.
                GC.Collect();

                this.SendChatMsgType(filepath, chatToUser, "image", imgContent);
            }
        }

        /// <summary>
        /// 发送聊天消息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="chatToUser"></param>
        private void ChatArea_OnSendChatMessage(string msg, OnlineUserEntity chatToUser)
        {
            //发送类型: 文字消息

            this.SendChatMsgType(msg, chatToUser, "content", null);

        }


        #endregion
    }
}
