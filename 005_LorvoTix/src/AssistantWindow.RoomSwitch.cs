/*
 * Moves the assistant window from one live room to another on a new server, and holds the
 * dependency properties and busy-overlay setup this window uses. A switch runs in a fixed order:
 * show the busy overlay, stop timers, end the class if one is running, detach the IM handlers and
 * disconnect, then store the new server URL and room id and authenticate again. Any failed
 * authentication shows a dialog and ends the process. On success the message and room services are
 * rebuilt, the IM handlers are attached again, and the chat area and user list are refreshed.
 * After a short delay, one of two background checks decides whether to resume class playback; they
 * share needStartClass4SwitchRoom, currScreenPath and the static InteractiveInfo state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LorvoTix.CommonInfo;
using jaltatro.Common;
using jaltatro.CommonWindow;
using LorvoTix.Entity;
using LorvoTix.CourseSub;
using jaltatro.CommonControl.ChatArea;
using System.Windows.Media.Animation;
using System.Threading;
using System.Threading.Tasks;
using LorvoTix.Service;
using jaltatro.Entity.Room;
using LorvoTix.Help;
using System.Windows.Threading;
using jaltatro.CommonControl.NetStatus;
using Newtonsoft.Json.Linq;
using jaltatro.CommonControl;
using Newtonsoft.Json;
using SelveVia.BWebSocket;
using log4net;
using System.Diagnostics.Eventing;
using HyPenAssis;
using ZaltaVex;
using System.Management;
using LorvoTix.Help.MessageApi;
using SelveVia;
using log4net.Util;

namespace LorvoTix
{
    /// <summary>
    /// 助教窗体
    /// </summary>
    public partial class AssistantWindow
    {
        /// <summary>
        /// Bool property with default false; AffectsArrange makes every change start a new arrange
        /// pass, and IsShowBtnPullChanged runs on each change.
        /// </summary>
        public static readonly DependencyProperty IsShowBtnPullProperty = DependencyProperty.Register("IsShowBtnPull", typeof(bool), typeof(AssistantWindow), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(IsShowBtnPullChanged)));

        /// <summary>
        /// Same metadata shape as IsShowBtnPull (false default, arrange on change), with
        /// IsCamShowBtnPullChanged as its callback.
        /// </summary>
        public static readonly DependencyProperty IsCamShowBtnPullProperty = DependencyProperty.Register("IsCamShowBtnPull", typeof(bool), typeof(AssistantWindow), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(IsCamShowBtnPullChanged)));

        /// <summary>
        /// Same pattern again; changes go through IsOperateCamShowBtnChanged.
        /// </summary>
        public static readonly DependencyProperty IsOperateCamShowBtnProperty = DependencyProperty.Register("IsOperateCamShowBtn", typeof(bool), typeof(AssistantWindow), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(IsOperateCamShowBtnChanged)));

        /// <summary>
        /// String property whose default is a fixed title text; ShowTitleChanged runs on each
        /// change and the arrange pass is redone.
        /// </summary>
        public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(string), typeof(AssistantWindow), new FrameworkPropertyMetadata("空中课堂", FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(ShowTitleChanged)));

        /// <summary>
        /// Plain PropertyMetadata with no callback and no layout flag, so a change reaches only
        /// whatever binds to it.
        /// </summary>
        public static readonly DependencyProperty IsShowFusingButtonProperty = DependencyProperty.Register("IsShowFusingButton", typeof(bool), typeof(AssistantWindow), new PropertyMetadata(false));

        /// <summary>
        /// Creates the busy overlay on first call and reuses it afterwards; a reused overlay gets
        /// this window as Owner again if its Owner is null.
        /// </summary>
        private void InitBusyWindow()
        {
            if (busyWindow == null)
            {
                busyWindow = new IsBusyWindow();
                // Bounds are copied only when the overlay loads, so it covers the window minus a
                // 50-pixel top strip: a window at Top 100 with ActualHeight 700 gives an overlay
                // at Top 150 with Height 650.
                busyWindow.Loaded += (sender, args) =>
                {
                    busyWindow.Left = Left;
                    busyWindow.Top = Top + 50;
                    busyWindow.Width = ActualWidth;
                    busyWindow.Height = ActualHeight - 50;
                };
                // Owning the overlay keeps it tied to this window, so it stays above it and
                // minimizes with it.
                busyWindow.Owner = this;
            }
            else
            {
                if (busyWindow.Owner == null)
                {
                    busyWindow.Owner = this;
                }
            }
        }

        /// <summary>
        /// 切换房间
        /// </summary>
        /// <param name="newServerUrl"></param>
        /// <param name="newRoomId"></param>
        private async void LiveRoomSwitch(string newServerUrl, string newRoomId)
        {
            // The method is async void, so callers cannot await it; every exception in the switch
            // lands in the outer catch, which shows a dialog and exits the process.
            try
            {
                logger.Info("SwitchRoom:开始执行切换房间操作...");
                // Queued through the dispatcher so the indicator can be shown from any calling
                // thread; the null check skips it when InitBusyWindow has not run.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    busyWindow?.ShowBusyIndicator("正在切换房间...");
                }));

                // Timers are stopped before anything else so none of them act on the old room
                // during the switch; they are started again only after authentication succeeds.
                StopAllTimer();

                if (InteractiveInfo.IsStartClass)
                {
                    // InvokeAsync with a Func<Task> yields a task that wraps the inner task; the
                    // first await unwraps it and the second waits until DoClassOver has finished
                    // on the UI thread, so the class is over before the IM connection is dropped.
                    await await Dispatcher.InvokeAsync(new Func<Task>(async () =>
                    {
                        logger.Info("SwitchRoom: 开始下课");
                        var overRes = await DoClassOver();
                        logger.Info($"SwitchRoom: 下课结束，overRes={overRes}");
                    }));
                }

                //先断开IM连接
                App.ImClient.OnMessage -= ImClient_OnMessage;
                // Handlers come off before Disconnect so no message from the old room reaches this
                // window; they are attached again only after the new authentication.
                App.ImClient.OnKickedOut -= ImClient_OnKickedOut;
                App.ImClient.Disconnect(true, true);
                //清理变量
                currScreenPath = null;
                // Stream paths from the old room are cleared so StartClassAfterSwitchRoom sees
                // null unless a new screen path is set after the switch.
                currAssisCamPath = null;

                // Pauses the running thread for two seconds between the disconnect and writing the
                // new room settings.
                System.Threading.Thread.Sleep(2000);

                //修改BZT编号和服务器路径
                App.AppParams.ServerUrl = newServerUrl;
                // Both the parameter object and the static App fields are updated, because the
                // services built after authentication read App.serverUrl.
                App.serverUrl = newServerUrl;
                App.AppParams.RoomId = newRoomId;
                App.roomId = newRoomId;
                
                //开始鉴权
                var authHelper = new AuthenticationHelper(this);
                var authResInfo = await authHelper.StartAuthentication();
                var authRes = authResInfo.Result;
                var errCode = "";
                // Maps each failed authentication result to the code shown to the user; any
                // unlisted result, including Success, gets A900009, but errCode is only read on
                // the failure branch below.
                switch (authRes)
                {
                    case AuthenticationResult.AuthFailed:
                        errCode = "A000001";
                        break;
                    case AuthenticationResult.GetTimSigError:
                        errCode = "A000002";
                        break;
                    case AuthenticationResult.ImConnectFailed:
                        errCode = "A000003";
                        break;
                    case AuthenticationResult.GetRoomInfoError:
                        errCode = "A000004";
                        break;
                    case AuthenticationResult.ImConnectFailed_TimLogin:
                        errCode = "A000005";
                        break;
                    case AuthenticationResult.ImConnectFailed_JoinGroup:
                        errCode = "A000006";
                        break;
                    case AuthenticationResult.OtherError:
                        errCode = "A000007";
                        break;
                    case AuthenticationResult.AuthStatusError_Logined:
                        errCode = "A000008";
                        break;
                    case AuthenticationResult.JoinCodeExpire:
                        errCode = "A000009";
                        break;
                    case AuthenticationResult.EntryTimeError:
                        errCode = "A000010";
                        break;
                    default:
                        errCode = "A900009";
                        break;
                }

                logger.Info($"SwitchRoom: 鉴权结果={authRes}");

                // Exit ends the process at once with code 0 and shows no dialog.
                if (authRes == AuthenticationResult.Exit)
                {
                    logger.Info("SwitchRoom: 根据鉴权结果，退出");
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //错误退出程序
                        System.Environment.Exit(0);
                    }));
                    return;
                }
                else if (authRes != AuthenticationResult.Success)
                {
                    logger.Info("SwitchRoom: 根据鉴权结果，发生错误，退出");
                    // JoinCodeExpire (A000009) shows the server's error code and message,
                    // EntryTimeError (A000010) a fixed not-yet-open text, and every other failure
                    // a generic text with errCode; each branch then exits the process.
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        if ("A000009".Equals(errCode))
                        {
                            var errInfo = $"出错了，错误编码：{authResInfo.ErrorCode}，{authResInfo.ErrorMsg}";
                            EvnevexMessageBox.ShowDialog(errInfo, this);
                            //错误退出程序
                            System.Environment.Exit(0);
                        }
                        else if ("A000010".Equals(errCode))
                        {
                            var errInfo = $"未到开始时间限制用户进入";
                            EvnevexMessageBox.ShowDialog(errInfo, this);
                            //错误退出程序
                            System.Environment.Exit(0);
                        }
                        else
                        {
                            var errInfo = "重新进入直播间时发生错误（" + errCode + "），请尝试重新启动程序后进入！";
                            EvnevexMessageBox.ShowDialog(errInfo, this);
                            //错误退出程序
                            System.Environment.Exit(0);
                        }

                    }));
                    return;
                }

                // The message factory, room service and API helper are rebuilt from App.timGroupId
                // and App.serverUrl as they stand after authentication, so later calls go to the
                // new room.
                messageFactory = new MessageFactory(App.timGroupId, selfUserInfo4Im);
                roomService = new RoomService(App.serverUrl);
                messageApiHelper = new MessageApiHelper(App.serverUrl, messageFactory);

                // Status 20 is the value this code treats as a class in progress;
                // CheckRoomInfo4SwitchRoom uses the same test.
                var isAlreadyStartClass = InteractiveInfo.LiveRoomInfo.status == 20;
                logger.Info($"SwitchRoom: 鉴权后是否上课={isAlreadyStartClass}");

                if (isAlreadyStartClass)
                {
                    // This flag is read five seconds later by CheckClassStart4SwitchRoom; this
                    // method only sets it to true and never clears it.
                    this.needStartClass4SwitchRoom = true; //若切换房间后，已经上课，设置为true
                }
                StartAllTimer4RestartClass();

                //后续操作必须放在重连IM等操作后
                App.ImClient.OnMessage += ImClient_OnMessage;
                App.ImClient.OnKickedOut += ImClient_OnKickedOut;

                // Chat settings and the user list are loaded on the UI thread; the busy indicator
                // is hidden whether this setup succeeds or throws.
                Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    try
                    {
                        logger.Info("SwitchRoom: 开始设置聊天区域和用户列表");
                        SetChatAreaFromRemoteSettings();
                        InitUserList();
                        logger.Info("SwitchRoom: 开始设置聊天区域和用户列表--End");

                        busyWindow?.HideBusyIndicator();
                    }
                    catch (Exception exp)
                    {
                        logger.Error("SwitchRoom: 开始设置聊天区域和用户列表Error, " + exp.Message, exp);
                        busyWindow?.HideBusyIndicator();
                    }
                }));

                // After a half-second pause exactly one delayed check is scheduled: class playback
                // when the room is already in class, otherwise a single room-info query.
                System.Threading.Thread.Sleep(500);
                if (isAlreadyStartClass)
                {
                    //若已经上课，则创建新的用于上课进入直播间（摄像头等拉流）的定时器
                    CheckClassStart4SwitchRoom();
                }
                else
                {
                    CheckRoomInfo4SwitchRoom();
                }
            }
            catch (Exception exp)
            {
                logger.Error("LiveRoomSwitch Error:" + exp.Message, exp);

                Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    var errInfo = "重新进入直播间时发生错误，请尝试重新启动程序后进入！";
                    EvnevexMessageBox.ShowDialog(errInfo, this);
                    //程序异常，退出
                    System.Environment.Exit(0);
                }));
            }
        }

        /// <summary>
        /// Waits five seconds on a pool thread, then, if needStartClass4SwitchRoom is still true,
        /// starts playback on the UI thread. StartClassAfterSwitchRoom is async void, so the catch
        /// here only sees exceptions thrown before its first await.
        /// </summary>
        private void CheckClassStart4SwitchRoom()
        {
            Task.Run(() =>
            {
                Thread.Sleep(5 * 1000);
                if (this.needStartClass4SwitchRoom)
                {
                    //需要进入直播
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        try
                        {
                            logger.Info($"SwitchRoom: CheckClassStart4SwitchRoom 开始上课");
                            StartClassAfterSwitchRoom();
                        }
                        catch (Exception exp)
                        {
                            logger.Error("SwitchRoom: CheckClassStart4SwitchRoom Error, " + exp.Message, exp);
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// 切换房间后，再上课
        /// </summary>
        private async void StartClassAfterSwitchRoom()
        {
            // The screen and camera streams are attempted only when GetPullS returns true; if it
            // fails, the user gets an error toast.
            var resPullS = await GetPullS();
            if (resPullS)
            {
                //播放摄像头视频
                if (currScreenPath != null)
                {
                    try
                    {
                        // The try only covers queueing the action; exceptions thrown later inside
                        // the queued action are not caught by it.
                        Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            // The info panel is hidden before the screen video opens, and the
                            // stream status check uses the same currScreenPath that was just
                            // played.
                            info.Visibility = Visibility.Collapsed;

                            OpenScreenLiveVideo();

                            //开始老师屏幕状态检查
                            StartCheckPullNetStatus(currScreenPath);
                        }));
                    }
                    catch (Exception exp)
                    {
                        logger.Error("SwitchRoom: StartClassAfterSwitchRoom 屏幕播放失败, " + exp.Message, exp);
                    }
                }
                else
                {
                    logger.Error("SwitchRoom: StartClassAfterSwitchRoom 获取拉流地址失败, currScreenPath is null");
                    ShowToast("获取拉流地址失败", "error");
                }

                // Camera status "1" is the same value CheckRoomInfo4SwitchRoom maps to IsStartCam
                // true; any other value skips the camera pull.
                if (InteractiveInfo.LiveRoomInfo.cameraStatus == "1")
                {
                    logger.Info($"SwitchRoom: StartClassAfterSwitchRoom 开始拉流摄像头");
                    SatrtCamPull();
                    logger.Info($"SwitchRoom: StartClassAfterSwitchRoom 开始拉流摄像头--End");
                }
                else
                {
                    logger.Info("SwitchRoom: StartClassAfterSwitchRoom 摄像头没有开启");
                }
            }
            else
            {
                logger.Error("SwitchRoom: StartClassAfterSwitchRoom 获取拉流地址失败");
                ShowToast("获取拉流地址失败", "error");
            }
        }

        /// <summary>
        /// 查询房间信息
        /// </summary>
        private void CheckRoomInfo4SwitchRoom()
        {
            // Runs a single delayed check on a pool thread with no retry: if the class has not
            // started after five seconds, it queries the room once, stores the returned room info,
            // and resumes playback on the UI thread if the room is now in class.
            Task.Run(async () =>
            {
                try
                {
                    // Thread.Sleep blocks the pool thread for the whole delay instead of yielding
                    // it.
                    Thread.Sleep(5000);
                    var isStartClass = InteractiveInfo.IsStartClass;
                    if (!isStartClass)
                    {
                        var roomInfoRes = await roomService.GetRoomInfo();
                        // The room data is used only when the response is non-null, has data, and
                        // has code 1; in every other case the query is logged as failed and
                        // nothing changes.
                        if (roomInfoRes != null && roomInfoRes.data != null && roomInfoRes.code == 1)
                        {
                            //更新房间信息
                            InteractiveInfo.LiveRoomInfo = roomInfoRes.data;
                            logger.Info($"SwitchRoom: CheckRoomInfo4SwitchRoom 更新房间信息");
                            //摄像头开启状态
                            InteractiveInfo.ImageSendPermissions = roomInfoRes.data.imageSendPermissions;
                            App.screenMode = roomInfoRes.data.roomTemplate;
                            // IsStartClass is only ever set to true here, so a room that is not in
                            // class leaves the earlier value in place.
                            if (roomInfoRes.data.status == 20)
                            {
                                InteractiveInfo.IsStartClass = true;
                            }
                            // Any camera status other than "1", including null, sets IsStartCam to
                            // false.
                            if (roomInfoRes.data.cameraStatus == "1")
                            {
                                InteractiveInfo.IsStartCam = true;
                            }
                            else
                            {
                                InteractiveInfo.IsStartCam = false;
                            }
                            if (InteractiveInfo.IsStartClass)
                            {
                                //已经上课了
                                Dispatcher.BeginInvokeLogged(new Action(() =>
                                {
                                    try
                                    {
                                        logger.Info($"SwitchRoom: CheckRoomInfo4SwitchRoom 开始上课");
                                        StartClassAfterSwitchRoom();
                                    }
                                    catch (Exception exp)
                                    {
                                        logger.Error("SwitchRoom: CheckRoomInfo4SwitchRoom StartClassAfterSwitchRoom Error, " + exp.Message, exp);
                                    }
                                }));
                            }
                        }
                        else
                        {
                            logger.Info($"SwitchRoom: CheckRoomInfo4SwitchRoom 查询房间信息失败");
                        }
                    }
                    else
                    {
                        logger.Info($"SwitchRoom: CheckRoomInfo4SwitchRoom 延迟后，发现已经上课了");
                    }

                }
                catch (Exception exp)
                {
                    logger.Error("SwitchRoom: CheckRoomInfo4SwitchRoom Error, " + exp.Message, exp);
                }
            });
        }
    }
}
