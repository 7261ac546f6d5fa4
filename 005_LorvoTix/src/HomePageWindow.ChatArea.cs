/*
 * Runs the teacher window's chat panel, online and black lists, hand-up and link-mic handling, and
 * the background checks behind them. Chat panel events reach handlers that update the panel at
 * once, then call the message API helper; a failed send marks the entry for resend, and resends go
 * back through SendChatMsgType. Three System.Threading timers (user-list sync every 60 s, network
 * probe every 5 s, session check every 30 s) run on pool threads and hand UI work back to the
 * window dispatcher. Each start method creates its timer only while the field is null, and each
 * stop method disposes it and nulls the field, so start and stop can be repeated. DisAllTimer
 * stops these timers and the network-quality check when the page closes.
 */
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonControl.NetStatus;
using jaltatro.Common;
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.Room;
using jaltatro.Help;
using LorvoTix.CommonInfo;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using SelveVia.BWebSocket;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Timer = System.Threading.Timer;

namespace LorvoTix
{
    /// <summary>
    /// 教师端直播课堂界面
    /// </summary>
    public partial class HomePageWindow : Window
    {
        #region 聊天部分

        /// <summary>
        /// 初始化聊天区域的配置
        /// </summary>
        private void SetChatAreaFromRemoteSettings()
        {
            // FlagAllowChat from the remote settings maps inversely onto the 'ban all' checkbox:
            // when chat is allowed the box is unchecked, otherwise it is checked.
            if (InteractiveInfo.FlagAllowChat)
            {
                this.chatArea.ChatControl.SetAllBannedChecked(false);
            }
            else
            {
                this.chatArea.ChatControl.SetAllBannedChecked(true);
            }
            // Only permission value 1 blocks image upload; any other value, including ones not
            // listed anywhere, enables it.
            if (InteractiveInfo.ImageSendPermissions == 1)
            {
                this.chatArea.CanUploadImage = false;
            }
            else
            {
                this.chatArea.CanUploadImage = true;
            }
            // The frequency is scaled by 1000 before it is stored, so a frequency of 3 gives a
            // limit of 3000; when it is null the control keeps whatever limit it already had.
            if (InteractiveInfo.LiveRoomInfo.chatFrequency != null)
            {
                this.chatArea.ChatControl.SendChatMsgLimitTime = (int)InteractiveInfo.LiveRoomInfo.chatFrequency * 1000;
            }
        }

        /// <summary>
        /// The search text is only logged and is not passed to the fetch; the full online list and
        /// its count are reloaded and handed to CheckGetOnlineUser.
        /// </summary>
        private async void ChatArea_OnOnlineUserSearch(string searchName)
        {
            try
            {
                logger.Info("手动搜索用户列表：" + searchName);

                var result = await GetOnlineUserListV2();
                var userListRes = result;
                CheckGetOnlineUser(userListRes.OnlineUserList, userListRes.UserCount);
            }
            catch (Exception ex)
            {
                // This is an async void handler, so exceptions from the awaited fetch must be
                // caught here or they would escape on the synchronization context.
                logger.Error("ChatArea_OnOnlineUserSearch Error:" + ex.Message, ex);
            }

        }

        /// <summary>
        /// 聊天区域图片上传完成后发送消息
        /// </summary>
        /// <param name="isSuccess">是否上传成功</param>
        /// <param name="imgUrl">上传后的图片路径，上传失败时的本地路径</param>
        /// <param name="chatEntity">对应的聊天消息</param>
        /// <param name="imgcontent">对应的发送图片消息内容</param>
        private void ChatArea_OnChatImageUploadCompleted(bool isSuccess, string imgUrl, ChatMsgListItemEntity chatEntity, ImageContent imgcontent, OnlineUserEntity chatToUser)
        {
            // On success imgUrl is the uploaded address and the message goes through
            // SendImageChatMsg; on failure imgUrl is still the local path, so it is kept in the
            // resend data and a resend uploads the file again.
            try
            {
                if (isSuccess)
                {
                    ToUser toUser = null;
                    if (chatToUser != null)
                    {
                        // A null chatToUser leaves toUser null, which matches the non-private case
                        // in SendChatMsgType; otherwise the target is copied into the message
                        // API's ToUser shape.
                        toUser = new ToUser()
                        {
                            avatar = chatToUser.avatar,
                            userCode = chatToUser.userCode,
                            userName = chatToUser.userName,
                            userRole = chatToUser.userRole.Value
                        };
                    }
                    SendImageChatMsg(imgUrl, chatToUser, imgcontent, toUser, chatEntity);
                }
                else
                {
                    logger.Info("上传图片失败，显示重发...");
                    // The sender for this resend record is built from App fields, while the text
                    // and image send failures use selfUserInfo4Im.
                    jaltatro.Entity.ImMessage.User u = new jaltatro.Entity.ImMessage.User()
                    {
                        avatar = App.avatar,
                        deviceType = Const.DEVICE_TYPE_WINDOWS,
                        userCode = App.userCode,
                        userName = App.userName,
                        userRole = App.userRole
                    };
                    // 上传图片失败
                    chatEntity.ReSendData = new ReSendMsgEntity(App.timGroupId, u)
                    {
                        msg = imgUrl,
                        chatToUser = chatToUser,
                        imgcontent = imgcontent,
                        type = "image"
                    };
                    // NeedReSend shows the resend button; clicking it goes to
                    // ChatArea_OnMsgItemResendClick, which passes the 'image' type and the local
                    // path back to SendChatMsgType, so the upload runs again.
                    chatEntity.NeedReSend = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("ChatArea_OnChatImageUploadCompleted Error:" + ex.Message, ex);
            }

        }

        /// <summary>
        /// 聊天区域打开本地图片文件
        /// </summary>
        /// <param name="filepath">本地图片路径</param>
        private void ChatArea_OnOpenLocalFile(OpenLocalFileType type, string filepath)
        {
            // Same rule as CanUploadImage in SetChatAreaFromRemoteSettings: with permission 1 the
            // opened file is ignored without any message.
            if (InteractiveInfo.ImageSendPermissions != 1)
            {
                // The private-chat target is read before decoding, so the image goes to whoever
                // was selected when the file was picked.
                OnlineUserEntity chatToUser = this.chatArea.GetPrivateChatUser();

                int imgWidth = 0;
                int imgHeight = 0;
                bool needSend = false;
                try
                {
                    string imgExt = "";
                    // The detected content type wins over the name, so a PNG saved as .jpg is
                    // decoded as PNG; for any other detected type the lowercased extension
                    // decides, e.g. 'photo.JPEG' gives '.jpeg'.
                    var ft = FileType.GetFileType(filepath);
                    if (ft == "png" || ft == "jpg")
                    {
                        imgExt = "." + ft;
                    }
                    else
                    {
                        FileInfo fInfo = new FileInfo(filepath);
                        imgExt = fInfo.Extension.ToLower();
                    }
                    // Only the first frame's pixel size is read. For an extension other than png,
                    // jpg or jpeg no decoder runs, width and height stay 0, and needSend still
                    // becomes true.
                    if (imgExt == ".png")
                    {
                        PngBitmapDecoder pngDecoder = new PngBitmapDecoder(new Uri(filepath), BitmapCreateOptions.None, BitmapCacheOption.None);
                        BitmapFrame firstFrame = pngDecoder.Frames[0];
                        imgWidth = firstFrame.PixelWidth;
                        imgHeight = firstFrame.PixelHeight;
                    }
                    else if (imgExt == ".jpg" || imgExt == ".jpeg")
                    {
                        JpegBitmapDecoder jDecoder = new JpegBitmapDecoder(new Uri(filepath), BitmapCreateOptions.None, BitmapCacheOption.None);
                        BitmapFrame firstFrame = jDecoder.Frames[0];
                        imgWidth = firstFrame.PixelWidth;
                        imgHeight = firstFrame.PixelHeight;
                    }
                    GC.Collect();
                    needSend = true;
                }
                catch (Exception ex)
                {
                    // Any decode or file error shows one dialog and cancels the send; nothing is
                    // added to the chat list.
                    needSend = false;
                    logger.Error("ChatArea_OnOpenLocalFile: 打开图片文件获取尺寸失败, error=" + ex.Message, ex);
                    EvnevexMessageBox.ShowOk("打开图片文件失败！", this, true);
                }
                // The send sits outside the decode try, so a send error is only logged and does
                // not show the 'open failed' dialog.
                if (needSend)
                {
                    ImageContent imgcontent = new ImageContent()
                    {
                        path = filepath,
                        width = imgWidth,
                        height = imgHeight
                    };
                    try
                    {
                        // The local path is passed as msg; SendChatMsgType matches it against the
                        // local-path pattern and starts an upload instead of sending directly.
                        SendChatMsgType(filepath, chatToUser, "image", imgcontent);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("ChatArea_OnOpenLocalFile: 发送消息时错误, error=" + ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// 选中聊天区域列表的某个Tab
        /// </summary>
        /// <param name="tabIndex"></param>
        private async void ChatArea_ChangeTab(int tabIndex)
        {
            try
            {
                // Index 3 is the user tab; other tabs do nothing here. The two lists reload one
                // after the other, so a failure in the online fetch also skips the black-list
                // reload.
                if (tabIndex == 3)  // 用户Tab
                {
                    logger.Info("选中用户Tab，刷新数据");
                    // 加载直播间在线用户列表
                    var result = await GetOnlineUserListV2();
                    var userListRes = result;
                    CheckGetOnlineUser(userListRes.OnlineUserList, userListRes.UserCount);
                    // 加载黑名单用户列表
                    var lstBlackUser = await GetBlackUserList();
                    CheckGetBlakUserList(lstBlackUser);
                }
            }
            catch (Exception ex)
            {
                logger.Error("ChatArea_ChangeTab Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 开启用户列表同步的定时器
        /// </summary>
        public void StartCheckUserListTimer()
        {
            if (checkUserTimer == null)
            {
                // The first tick fires after 100 ms, then every 60 s; a second call while the
                // timer exists does nothing.
                checkUserTimer = new Timer(CheckUserListTimerInvoker, null, 100, 60000);
            }
        }
        /// <summary>
        /// 加载直播间在线用户列表
        /// </summary>
        public async void CheckUserListTimerInvoker(object obj)
        {
            try
            {
                // A tick that starts after DisCheckUserListTimer has nulled the field returns here
                // instead of fetching.
                if (checkUserTimer == null)
                {
                    return;
                }
                // Both fetches run from the pool-thread tick; only the list updates go through the
                // dispatcher because they touch UI controls.
                var onlineUserDataRes = await GetOnlineUserListV2();
                var onlineUserData = onlineUserDataRes;
                var lstBlackUser = await GetBlackUserList();
                await DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                {
                    CheckGetOnlineUser(onlineUserData.OnlineUserList, onlineUserData.UserCount);
                    CheckGetBlakUserList(lstBlackUser);
                }), null);
            }
            catch (Exception ex)
            {
                logger.Error("CheckUserListTimerInvoker Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 停止用户列表同步的定时器
        /// </summary>
        public void DisCheckUserListTimer()
        {
            // Dispose stops further ticks, and nulling the field lets StartCheckUserListTimer
            // create a new timer later.
            checkUserTimer?.Dispose();
            checkUserTimer = null;
        }

        /// <summary>
        /// 直播课切换成互动课或录播课时
        /// </summary>
        public void OnLiveTypeChanged()
        {
            // This can be called off the UI thread, so the dialog and Close are marshalled to the
            // dispatcher; the dialog is shown before the window closes.
            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
            {
                EvnevexMessageBox.ShowDialog("直播课已切换，请重新进入", Window.GetWindow(this));
                this.Close();
            }), null);
        }
        #endregion

        #region 监听切换WIFI
        /// <summary>
        /// 开启检查IP是否变更的定时器
        /// </summary>
        public void StartIpTimer()
        {
            // First tick after 100 ms, then every 5 s, so the three consecutive failed checks that
            // ConnectIpTimerInvoker needs span about 10 s.
            if (checkIptimer == null)
            {
                // 连续3次IP变更
                checkIptimer = new Timer(ConnectIpTimerInvoker, null, 100, 5000);
            }
        }

        /// <summary>
        /// 网络切换时重新连接WS
        /// </summary>
        public void ConnectIpTimerInvoker(object obj)
        {
            // The lock keeps countIp updates one at a time if a tick runs long enough to overlap
            // the next one.
            lock (ipTimerLocker)
            {
                try
                {
                    // countIp counts consecutive failed checks; the first successful check after a
                    // failure handles recovery and resets it to 0.
                    var res = CheckNet();
                    if (!res)
                    {
                        countIp++;
                        // From the third failure on, the toast repeats on every failed tick until
                        // the network check succeeds again.
                        if (countIp >= 3)
                        {
                            ShowToast("网络中断,请检查网络", "information");
                            logger.Info("网络中断 上课状态：" + InteractiveInfo.IsStartClass.ToString());
                        }
                    }
                    else
                    {
                        // The message socket reconnects only after an outage of 3 or more failed
                        // ticks, so a single failed tick does not trigger it.
                        if (countIp >= 3)
                        {
                            ShowToast("网络恢复", "information");
                            logger.Info("重新连接ws 消息");
                            ReConnectWs();
                        }
                        // Any earlier failure, even one, triggers a restream while class is
                        // running; e.g. a count of 1 or 2 runs only this branch, while 3 or more
                        // runs both the socket reconnect and this branch.
                        if (countIp > 0 && InteractiveInfo.IsStartClass)
                        {
                            ShowToast("网络恢复，重新推流", "information");
                            logger.Info("网络恢复 上课状态：" + InteractiveInfo.IsStartClass.ToString());
                            // Room info is refreshed before the pull, and RePullLinkMic is told to
                            // check the mic queue if it cannot restore the current speaker.
                            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(async () =>
                            {
                                logger.Info("网络恢复，重新推流");
                                try
                                {
                                    // 0.刷新房间信息
                                    await RefreshRoomInfo();
                                    // 1. 重新推视频
                                    if (this.chatArea.SpeakingControl.CurrentSpeakingUser != null)
                                    {
                                        RePullLinkMic(this.chatArea.SpeakingControl.CurrentSpeakingUser, true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.Error("网络恢复后重新推流连麦错误：" + ex.Message, ex);
                                }
                            }), null);
                        }
                        // The reset comes after both checks above, since they need the count from
                        // before this success.
                        countIp = 0;
                    }
                }
                catch (Exception e)
                {
                    logger.Error("ConnectIpTimerInvoker" + e.Message);
                }
            }
        }

        /// <summary>
        /// 停止检查IP是否变更的定时器
        /// </summary>
        public void DisCheckIpTimer()
        {
            // Nulling the field lets StartIpTimer create a fresh timer, e.g. when
            // StartAllTimer4RestartClass runs for a new class.
            checkIptimer?.Dispose();
            checkIptimer = null;
        }

        #endregion

        #region 本机网络质量检测

        /// <summary>
        /// 开始检查本机与推流服务器的网络质量
        /// </summary>
        private void StartCheckPushNetStatus()
        {
            try
            {
                // The ping host comes from the PingDomain app setting, with a fixed fallback when
                // the key is missing or empty; the DPI scale is set on the control before the
                // check starts.
                string ip = ConfigurationManager.AppSettings["PingDomain"];
                if (string.IsNullOrEmpty(ip))
                {
                    ip = "ping.example";
                }
                netStatusCtr.DpiScale = (double)App.dpiScale;
                netStatusCtr.StartNetCheck(ip);
            }
            catch (Exception ex)
            {
                logger.Error("StartCheckPushNetStatus Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 停止检查本机与推流服务器的网络质量
        /// </summary>
        private void StopCheckPushNetStatus()
        {
            try
            {
                // Errors from stopping are logged so that DisAllTimer can carry on.
                netStatusCtr.StopNetCheck();
            }
            catch (Exception ex)
            {
                logger.Error("StopCheckPushNetStatus Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 网络质量状态发生变化
        /// </summary>
        /// <param name="pingTime"></param>
        /// <param name="level"></param>
        private void NetStatusCtr_OnNetStatusChanged(long pingTime, int level, double cpu, double memory)
        {
            try
            {
                // Only CPU load above 90 is acted on; pingTime and level are not used here, and
                // memory only appears in the log.
                if (cpu > 90)
                {
                    // This throttles the warning to at most one per showCpuOverloadInterval
                    // milliseconds. The timestamp updates only when a warning is shown, so steady
                    // high load gives one toast per interval.
                    if ((DateTime.Now - this.lastShowCpuOverloadTime).TotalMilliseconds >= this.showCpuOverloadInterval)
                    {
                        logger.Info(string.Format("CPU负载过高:cpu={0}, memory={1}", cpu, memory));
                        // The callback's thread is not fixed here, so the toast is marshalled to
                        // the dispatcher.
                        DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                        {
                            this.toast.ShowToast("warning", "CPU负载过高，请关闭其他程序！");
                        }), null);
                        this.lastShowCpuOverloadTime = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("NetStatusCtr_OnNetStatusChanged Error:" + ex.Message, ex);
            }
        }

        #endregion

        #region 检查用户是否被踢下线

        /// <summary>
        /// The session check starts after 1 s and repeats every 30 s; the null check stops a second
        /// timer from being created.
        /// </summary>
        private void StartAuthSessionCheckTimer()
        {
            if (authSessionCheckTimer == null)
            {
                authSessionCheckTimer = new System.Threading.Timer(AuthSessionCheckTimerInvoker, null, 1000, 30000);
            }
        }
        /// <summary>
        /// Compares the server's session for this user with App.authSessionId. A different
        /// non-empty value means another session has replaced this one, so the timer stops and
        /// OnKickedOut runs. An empty session is treated as a lost message connection: the socket
        /// reconnects, the message sequence reloads and room info refreshes.
        /// </summary>
        private async void AuthSessionCheckTimerInvoker(object obj)
        {
            try
            {
                var sessRes = await roomService.GetUserSession(App.partnerId, App.roomId, App.userCode, App.userRole);
                if (sessRes != null && sessRes.success && sessRes.data != null)
                {
                    string sessionid = sessRes.data.session;
                    if (!string.IsNullOrEmpty(sessionid))
                    {
                        if (App.authSessionId != sessionid)
                        {
                            logger.Info("检查AuthSessionId：与当前session不同");
                            // The timer stops before OnKickedOut so that later ticks cannot run
                            // the kick-out again.
                            this.DisAuthSessionCheckTimer();
                            this.OnKickedOut();
                        }
                    }
                    else
                    {
                        // 尝试重新连接消息服务
                        try
                        {
                            this.ReConnectWs();
                            // The sequence is fetched again after the reconnect and stored in
                            // App.messageSequence.
                            var msgSeq = await this.roomService.GetMessageSequenct(App.partnerId, App.roomId);
                            App.messageSequence = msgSeq;
                            await this.RefreshRoomInfo();
                        }
                        catch (Exception ex)
                        {
                            logger.Error("AuthSessionCheckTimerInvoker sessionId为空Error:" + ex.Message, ex);
                        }
                    }
                }
                else
                {
                    // A failed or empty response is only logged; the next tick 30 s later tries
                    // again.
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

        /// <summary>
        /// 关闭页面时释放定时器
        /// </summary>
        private void DisAllTimer()
        {
            // Called when the page closes; the stop methods shown here use a null-conditional
            // Dispose, so timers that never started are skipped.
            try
            {
                DisCheckUserListTimer();
                DisChangeTimer();
                DisCheckIpTimer();
                DisAuthSessionCheckTimer();
                StopCheckPushNetStatus();
            }
            catch (Exception ex)
            {
                logger.Error("DisAllTimer Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 上课时启动所有的定时器
        /// </summary>
        private void StartAllTimer4RestartClass()
        {
            try
            {
                // Only the IP and session timers restart for a new class; InitUserList starts the
                // user-list timer.
                StartIpTimer();
                StartAuthSessionCheckTimer();
            }
            catch (Exception ex)
            {
                logger.Error("StartAllTimer Error:" + ex.Message, ex);
            }
        }

        private void ChatArea_EndSpeakingMenuClick(OnlineUserEntity userEntity)
        {
            // The speaking session ends locally first: break watching is removed, the speaker view
            // ends and any relay used by delayed rooms stops. Then a force-off-mic message naming
            // this one user is sent over the IM client.
            this.chatArea.SpeakingControl.RemoveIsStreamBreak();
            this.chatArea.OnSpeakingEnd();
            if (this.relayLinkMicHelper != null)
            {
                this.relayLinkMicHelper.StopRelay();
                this.relayLinkMicHelper = null;
            }
            List<string> lstUserCodes = new List<string>();
            lstUserCodes.Add(userEntity.userCode);
            // MessageClassOffMic takes a list of user codes, so the single user is wrapped in one.
            string res = JsonHelper.ToJson(this.messageFactory.MessageClassOffMic(lstUserCodes));
            App.ImClient.RespMessageWithUid("/evnevex/live/api/message/force/off/mic", res);
        }

        private void ChatArea_OnNoticeTextEditClick(string noticeText)
        {
            // The dialog opens modally with the current notice, and the Save handler checks the
            // input and closes it.
            NoticeEditWindow noticeEdit = new NoticeEditWindow() { NoticeText = noticeText };
            noticeEdit.btnSave.Click += (sender, e) =>
            {
                // Emptiness is checked on the trimmed text, but the change check and the saved
                // notice use the untrimmed text, so ' abc ' counts as different from 'abc' and is
                // saved with its spaces.
                string noticeTxt = noticeEdit.tbMessage.Text.Trim();
                if (!string.IsNullOrEmpty(noticeTxt))
                {
                    if (noticeEdit.tbMessage.Text != noticeEdit.NoticeText)
                    {
                        this.chatArea.NoticeText = noticeEdit.tbMessage.Text;
                        UpdateNotice(this.chatArea.NoticeText);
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
                // The dialog closes in every case, including empty and unchanged input.
                noticeEdit.Close();
            };
            noticeEdit.ShowDialog();
        }

        private void ChatArea_OnNoticeTextRemoveClick()
        {
            // Removing the notice is an update to the empty string; UpdateNotice then skips the
            // 'changed' toast.
            UpdateNotice("");
        }

        private async void UpdateNotice(string noticeTxt)
        {
            logger.Info("发布消息成功");
            // 通过接口发送消息
            var msgApiRes = await messageApiHelper.UpdateClassNotice4Msg(noticeTxt);
            // On success a toast shows only for non-empty text, so removing a notice succeeds
            // silently; on failure the toast shows for both updates and removals.
            if (msgApiRes)
            {
                if (!string.IsNullOrEmpty(noticeTxt))
                {
                    ShowToast("已修改公告：" + noticeTxt, "information");
                }
            }
            else
            {
                ShowToast("公告发送失败", "information");
            }
        }

        private async void OnlineUserControl_OnRemoveBlackUserClick(object sender, OnRemoveBlackUserClickArgs args)
        {
            try
            {
                logger.Info("取消黑名单usc: " + args.UserEntity.userCode);
                // The user leaves the local black list before the API call and is not added back
                // if the call fails; the failure is only logged.
                this.chatArea.RemoveBlackUser(args.UserEntity.userCode);
                // 发消息
                var msgApiRes = await messageApiHelper.UserFree(App.userName, args.UserEntity.userCode);
                if (!msgApiRes)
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
        /// 禁言用户
        /// </summary>
        /// <param name="userEntity">
        /// 为空时，表示当前登录的用户
        /// 不为空时，表示修改的某个用户
        /// </param>
        /// <param name="isBannd">是否禁言</param>
        private async void ChatArea_BanndUserChatMenuClick(OnlineUserEntity userEntity, bool isBannd)
        {
            try
            {
                // The ban state changes on the entity and in the panel before the API call and
                // stays changed if the call fails.
                userEntity.isChatBannd = isBannd;
                this.chatArea.IsAllChatBannd(isBannd, userEntity);
                if (isBannd)    // Close
                {
                    // 通过接口发送消息
                    var msgApiRes = await messageApiHelper.ForbidChat4One(userEntity.userCode, App.userName);
                    if (!msgApiRes)
                    {
                        logger.Info("禁言消息接口调用失败");
                    }
                }
                else            // Open
                {
                    // 通过接口发送消息
                    var msgApiRes = await messageApiHelper.AllowChat4One(userEntity.userCode, App.userName);
                    if (!msgApiRes)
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

        private async void ChatArea_OnAllBannded(bool isBanned)
        {
            // The panel changes at once, but InteractiveInfo.FlagAllowChat, which
            // SetChatAreaFromRemoteSettings reads, changes only after the API call succeeds.
            this.chatArea.IsAllChatBannd(isBanned, null);
            if (isBanned)   // 禁言
            {
                // 通过接口发送消息
                var msgApiRes = await messageApiHelper.ForbidChat4All(App.userName);
                if (!msgApiRes)
                {
                    logger.Info("全体禁言消息接口调用失败");
                }
                else
                {
                    InteractiveInfo.FlagAllowChat = false;
                }
            }
            else            // 解除禁言
            {
                // 通过接口发送消息
                var msgApiRes = await messageApiHelper.AllowChat4All(App.userName);
                if (!msgApiRes)
                {
                    logger.Info("全体解除禁言消息接口调用失败");
                }
                else
                {
                    InteractiveInfo.FlagAllowChat = true;
                }
            }
        }

        #region 聊天发送消息
        private void ChatArea_OnSendChatMessage(string msg, OnlineUserEntity chatToUser)
        {
            // Typed text goes through the 'content' branch with no image content.
            this.SendChatMsgType(msg, chatToUser, "content");
        }

        private void ChatArea_OnMsgItemResendClick(object sender, ChatMsgListItemEntity chatMsgItem)
        {
            // 将重发按钮隐藏
            chatMsgItem.NeedReSend = false;
            // The failed entry is removed and sent as a new message through the same path, so a
            // second failure gives a new entry with its own resend data.
            if (chatMsgItem.ReSendData != null)
            {
                // Runs on the dispatcher because it changes the chat list.
                DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                {
                    this.chatArea.RemoveChatMsg(chatMsgItem);
                    this.SendChatMsgType(chatMsgItem.ReSendData.msg, chatMsgItem.ReSendData.chatToUser, chatMsgItem.ReSendData.type, chatMsgItem.ReSendData.imgcontent);
                }), null);
            }
            else
            {
                logger.Error("重发消息，重发数据为空");
            }
        }

        /// <summary>
        /// Shared send path for new and resent messages; a blank or whitespace msg is ignored for
        /// every type, and types other than 'content' and 'image' do nothing. Text appears in the
        /// panel at once and the API result then decides its resend state. An image with a local
        /// path uploads through the chat area first; an image that already has a remote address
        /// goes straight to SendImageChatMsg.
        /// </summary>
        private async void SendChatMsgType(string msg, OnlineUserEntity chatToUser, string type, ImageContent imgcontent = null)
        {
            if (!string.IsNullOrWhiteSpace(msg))
            {
                if (type == "content")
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
                    // 清空输入框
                    this.chatArea.ClearChatInput();
                    // 发送消息
                    try
                    {
                        // The sender's display details come from the online list, with App fields
                        // as a fallback when the teacher is not in it.
                        var findUser = this.chatArea.FindOnlineUserByCode(App.userCode);
                        if (findUser == null)
                        {
                            findUser = new OnlineUserEntity()
                            {
                                userCode = App.userCode,
                                avatar = App.avatar,
                                userName = App.userName,
                                userRole = App.userRole,
                                deviceType = App.deviceType
                            };
                        }
                        ChatMsgListItemEntity chatEntity = new ChatMsgListItemEntity(findUser)
                        {
                            IsMe = true,
                            IsFirst = false,
                            Content = msg
                        };
                        // The private flag is set in its own try, so an error there, such as a
                        // null role in the cast, is logged and the message still appears and
                        // sends.
                        try
                        {
                            // 私聊
                            if (chatToUser != null)
                            {
                                chatEntity.IsPrivate = true;
                                chatEntity.ChatToName = chatToUser.userName;
                                chatEntity.ChatToRole = (int)chatToUser.userRole;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error("flagPrivateChat" + ex.Message, ex);
                        }

                        // The entry is added before the API call, so the message shows at once and
                        // its resend state is updated in place when the result arrives.
                        this.chatArea.AddChatMsg(chatEntity);
                        // 通过接口发送消息
                        var msgApiRes = await messageApiHelper.MessageChat4Text(msg, toUser);
                        // Three outcomes: Failed stores resend data and shows the resend button;
                        // Block clears resend data and tells the user the content was rejected,
                        // with no retry offered; any other result clears resend data.
                        if (msgApiRes == SendChatMessageResult.Failed)
                        {
                            logger.Info("发送文本消息失败：调用消息接口失败，msg=" + msg);
                            // 发送失败
                            chatEntity.ReSendData = new ReSendMsgEntity(App.timGroupId, selfUserInfo4Im)
                            {
                                msg = msg,
                                chatToUser = chatToUser,
                                imgcontent = imgcontent,
                                type = type
                            };
                            chatEntity.NeedReSend = true;
                        }
                        else if (msgApiRes == SendChatMessageResult.Block)
                        {
                            // 触发服务器敏感拦截，提示不能发送
                            chatEntity.NeedReSend = false;
                            chatEntity.ReSendData = null;
                            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                            {
                                EvnevexMessageBox.ShowOk("你发送的内容含有敏感信息，未能发送成功", this, true);
                            }), null);
                        }
                        else
                        {
                            chatEntity.NeedReSend = false;
                            chatEntity.ReSendData = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("加入聊天框内容" + ex.Message, ex);
                    }
                }
                else if (type == "image")
                {
                    // 发送图片
                    logger.Info("发送聊天图片：" + msg);
                    // The chat area's local-path pattern decides the route: a match is uploaded
                    // first, and anything else is treated as an address that is already uploaded.
                    bool isLocalPath = jaltatro.CommonControl.UrlImage.LocalFilePathReg.IsMatch(msg);
                    try
                    {
                        var findUser = this.chatArea.FindOnlineUserByCode(App.userCode);
                        if (findUser == null)
                        {
                            findUser = new OnlineUserEntity()
                            {
                                userCode = App.userCode,
                                avatar = App.avatar,
                                userName = App.userName,
                                userRole = App.userRole,
                                deviceType = App.deviceType
                            };
                        }
                        ChatMsgListItemEntity chatEntity = new ChatMsgListItemEntity(findUser)
                        {
                            IsMe = true,
                            IsFirst = false,
                            MsgType = "image"
                        };
                        // The entry shows the local file while it uploads, or the remote image
                        // otherwise.
                        if (isLocalPath)
                        {
                            chatEntity.LocalImagePath = msg;
                        }
                        else
                        {
                            chatEntity.RemoteImageHref = msg;
                        }
                        try
                        {
                            // 私聊
                            if (chatToUser != null)
                            {
                                chatEntity.IsPrivate = true;
                                chatEntity.ChatToName = chatToUser.userName;
                                chatEntity.ChatToRole = (int)chatToUser.userRole;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error("flagPrivateChat" + ex.Message, ex);
                        }

                        this.chatArea.AddChatMsg(chatEntity);
                        if (isLocalPath)
                        {
                            // The upload runs in the chat area;
                            // ChatArea_OnChatImageUploadCompleted then sends the message or marks
                            // the entry for resend.
                            this.chatArea.StartUploadChatImage(App.serverUrl, App.appKey, App.partnerId, chatEntity, imgcontent, chatToUser, App.AppParams.JoinCode);
                        }
                        else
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
                            this.SendImageChatMsg(msg, chatToUser, imgcontent, toUser, chatEntity);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("加入聊天框内容:" + ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// msg is used only for the resend record, so resending a remote address skips the upload
        /// and resending a local path uploads again.
        /// </summary>
        private async void SendImageChatMsg(string msg, OnlineUserEntity chatToUser, ImageContent imgcontent, ToUser toUser, ChatMsgListItemEntity entity)
        {
            // 通过接口发送消息
            var msgApiRes = await messageApiHelper.MessageChat4Image(imgcontent, toUser);
            // The result is a plain bool, so every failure offers a resend; there is no blocked
            // case as there is for text.
            if (!msgApiRes)
            {
                logger.Info("发送图片消息失败:调用消息接口失败");
                // 发送失败
                entity.ReSendData = new ReSendMsgEntity(App.timGroupId, selfUserInfo4Im)
                {
                    msg = msg,
                    chatToUser = chatToUser,
                    imgcontent = imgcontent,
                    type = "image"
                };
                entity.NeedReSend = true;
            }
            else
            {
                entity.NeedReSend = false;
                entity.ReSendData = null;
            }
        }

        #endregion


        /// <summary>
        /// 初始化线上用户列表
        /// </summary>
        private async void InitUserList()
        {
            // 加载直播间在线用户列表
            var result = await GetOnlineUserListV2();
            // The first load uses InitOnlineUserList and sets the count directly, while timer
            // refreshes go through CheckGetOnlineUser.
            var userListRes = result;
            InitOnlineUserList(userListRes.OnlineUserList);
            chatArea.SetOnlineUserCount(userListRes.UserCount);

            // Chat history is requested between the two list loads and is called without await.
            this.GetChatHistory();
            // 加载黑名单用户列表
            var lstBlackUser = await GetBlackUserList();
            // The sync timer starts only after both lists have loaded, so its first tick 100 ms
            // later refreshes lists that already exist.
            InitBlackUserList(lstBlackUser);

            // 开启更新用户列表定时器
            StartCheckUserListTimer();
        }

        /// <summary>
        /// 举手列表同意或拒绝
        /// </summary>
        private async void ChatArea_OnHandUpAgreeClick(OnlineUserEntity userEntity, bool isAgree)
        {
            // Approving or rejecting needs class in progress; the hand-up entry stays in the list
            // when this returns.
            if (!InteractiveInfo.IsStartClass)
            {
                ShowToast("请先上课再同意举手", "information");
                return;
            }
            // 删除列表
            if (isAgree)
            {
                // 如果没有麦序，同意连麦；如果有合理人员连麦，将举手列表的删除，不去通过接口判断
                if (this.chatArea.SpeakingControl.CurrentSpeakingUser == null)
                {
                    // Only one speaker is allowed: with nobody speaking the entry is removed and
                    // approval is sent, otherwise a toast names the limit and the entry stays.
                    this.chatArea.RemoveHandUpUser(userEntity.userCode);
                    var msgApiRes = await messageApiHelper.HandUpCall(userEntity.userCode, true);
                    if (!msgApiRes)
                    {
                        logger.Info("举手同意消息接口调用失败");
                    }
                }
                else
                {
                    ShowToast("只能有一个" + App.AppParams.StudentName + "连麦", "information");
                    return;
                }
            }
            else
            {
                // A rejection always removes the entry, whoever is speaking.
                this.chatArea.RemoveHandUpUser(userEntity.userCode);
                var msgApiRes = await messageApiHelper.HandUpCall(userEntity.userCode, false);
                if (!msgApiRes)
                {
                    logger.Info("举手拒绝消息接口调用失败");
                }
            }
        }

        #region 连麦处理

        /// <summary>
        /// 开始连麦视频是否出现过断流
        /// </summary>
        /// <param name="isStreamBreak"></param>
        private void ChatArea_IsStreamBreak(bool isStreamBreak)
        {
            try
            {
                // A break in the current speaker's stream triggers a re-pull; with nobody speaking
                // there is nothing to restore.
                if (this.chatArea.SpeakingControl.CurrentSpeakingUser != null)
                {
                    this.RePullLinkMic(this.chatArea.SpeakingControl.CurrentSpeakingUser);
                }
                else
                {
                    logger.Info("ChatArea_IsStreamBreak 当前人员已下麦");
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.Error("重新加载连麦视频" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 重新拉取连麦视频
        /// </summary>
        private async void RePullLinkMic(OnlineUserEntity micUser, bool needCheckLinkMicList = false)
        {
            try
            {
                // A null user forces the mic-queue check so that the next queued student can be
                // brought up.
                if (micUser == null)
                {
                    needCheckLinkMicList = true;
                }
                if (micUser != null)
                {
                    // 获取信号地址
                    string playPath = await GetMicPullS(micUser.userCode);
                    // The pull address is stored in currMicCamPath; an empty result falls through
                    // to ending the session.
                    this.currMicCamPath = playPath;

                    if (!string.IsNullOrEmpty(this.currMicCamPath))
                    {
                        string playUrl = this.currMicCamPath;
                        // In delayed rooms with an active relay, the player opens the relay's
                        // local RTMP address instead of the source address.
                        if (App.isDelayLivingRoom && this.relayLinkMicHelper != null)
                        {
                            // 延时教学，使用转推流的地址
                            playUrl = this.relayLinkMicHelper.GetLocalRtmpUrl();
                        }
                        logger.Info(string.Format("RePullLinkMic: isDelayLivingRoom={0}, playUrl={1}", App.isDelayLivingRoom, playUrl));
                        this.chatArea.SpeakingControl.RemoveIsStreamBreak();
                        this.chatArea.SpeakingControl.BztVideo.OpenRtmpFile(playUrl, InteractiveInfo.EvnevexCatureApi.EvnevexGetPushMusic());
                        this.chatArea.SpeakingControl.AddIsStreamBreak();
                        return;
                    }
                }
                // Reached when micUser is null or no pull address came back; the session ends as
                // in ChatArea_EndSpeakingMenuClick, but no force-off message is sent.
                this.chatArea.SpeakingControl.RemoveIsStreamBreak();
                this.chatArea.OnSpeakingEnd();
                if (this.relayLinkMicHelper != null)
                {
                    this.relayLinkMicHelper.StopRelay();
                    this.relayLinkMicHelper = null;
                }

                ShowToast("当前连麦已结束", "information");
                // Only the first queue entry is considered, and only with code 1 and non-null mic
                // data; e.g. if the first queued user has no mic data, nobody is brought up.
                if (needCheckLinkMicList)
                {
                    // 检查麦序，如果有合理的麦序，重新上麦学生
                    var micConnectList = await roomService.GetMicConnectList();
                    if (micConnectList != null)
                    {
                        if (micConnectList.code == 1 && micConnectList.data != null && micConnectList.data.Count > 0)
                        {
                            if (micConnectList.data[0].mic != null)
                            {
                                string userCode = micConnectList.data[0].userCode;
                                OnlineUserEntity findUser = this.chatArea.FindOnlineUserByCode(userCode);
                                // A queued user who is not in the online list gets a minimal
                                // entity with only the code and name.
                                if (findUser == null)
                                {
                                    // 没有匹配到用户信息
                                    logger.Info("RePullLinkMic: 用户列表里没有找到" + userCode);
                                    findUser = new OnlineUserEntity()
                                    {
                                        userCode = userCode,
                                        userName = micConnectList.data[0].userName
                                    };
                                }
                                // The re-connect result is only logged; a failure is not retried
                                // here.
                                bool reMicRes = await this.MicConnect(findUser);
                                logger.Info(string.Format("重新上麦结果：reMicRes={0}", reMicRes));
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error("RePullLinkMic Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 邀请学生单独听讲
        /// </summary>
        private void ChatArea_OperateSpeakerSoundMenuClick(OnlineUserEntity userEntity, bool isOnlySound)
        {
            // Only the entity flag changes; nothing is sent from this handler.
            userEntity.isOnlySound = isOnlySound;
        }
        /// <summary>
        /// 邀请学生操作麦克风
        /// </summary>
        private void ChatArea_OperateMicMenuClick(OnlineUserEntity userEntity, bool isOpen)
        {
            // Only the entity flag changes; nothing is sent from this handler.
            userEntity.isMicOpen = isOpen;
        }
        /// <summary>
        /// 邀请学生操作摄像头
        /// </summary>
        private async void ChatArea_OperateCameraMenuClick(OnlineUserEntity userEntity, bool isOpen)
        {
            // App.MicCameraOpenStatus keeps the last invite state that the API accepted and stays
            // unchanged when the call fails.
            var msgApiRes = await messageApiHelper.InviteOpenCamera(isOpen, userEntity.userCode);
            if (!msgApiRes)
            {
                logger.Info("邀请操作摄像头接口调用失败：isOpen=" + isOpen);
            }
            else
            {
                App.MicCameraOpenStatus = isOpen;
            }
        }
        #endregion
    }
}
