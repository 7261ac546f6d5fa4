using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Configuration;
using System.Timers;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Interop;
using Microsoft.Win32;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using LorvoTix.CommonInfo;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

using log4net;
using System.Windows.Media.Animation;
using jaltatro.CommonControl.ChatArea;
using jaltatro.Help;
using jaltatro.CourseSub;
using jaltatro.CommonWindow;
using jaltatro.CommonControl.PaintToolBar;

using jaltatro.CommonControl.UserList;
using jaltatro.Entity.ImMessage;
using jaltatro.Common;
using SelveVia.BWebSocket;
using LorvoTix.Help.CoursewareManage;


namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        private async void LiveRoomSwitch0(string newServerUrl, string newRoomId)
        {
            try
            {
                logger.Info("SwitchRoom:开始执行切换房间操作...");

                Thread.Sleep(100);
                
                DisAllTimer();

                bool needStartClass = InteractiveInfo.IsStartClass;
                if (InteractiveInfo.IsStartClass)
                {
                    this.Dispatcher.Invoke(new System.Action(async () =>
                    {
                        logger.Info("SwitchRoom:开始下课...");
                        bool res1 = await DoClassOver(true);
                        logger.Info($"SwitchRoom:下课结束...{res1}");
                    }));
                }

                App.ImClient.OnMessage -= ImClient_OnMessage;
                App.ImClient.OnKickedOut -= ImClient_OnKickedOut;
                App.ImClient.Disconnect(true, true);
                Thread.Sleep(2000);

                App.AppParams.ServerUrl = newServerUrl;
                App.serverUrl = newServerUrl;
                App.AppParams.RoomId = newRoomId;
                App.roomId = newRoomId;

                var authHelper = new AuthenticationHelper(this);
                var authResInfo = await authHelper.StartAuthentication();
                var authRes = authResInfo.Result;

                string errCode = "";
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
                if (authRes == AuthenticationResult.Exit)
                {
                    logger.Info("SwitchRoom: 根据鉴权结果，退出");

                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        Environment.Exit(0);
                    }), new object[0]);

                    return;
                }
                else if (authRes != AuthenticationResult.Success)
                {
                    logger.Info("SwitchRoom: 根据鉴权结果，发生错误，退出");
                    Dispatcher.BeginInvoke0(new System.Action(() =>
                        {
                            string errorText;
                            switch (authRes)
                            {
                                case AuthenticationResult.ImConnectFailed:
                                    errorText = "登录失败，网络不稳定，请检查网络后重新进入直播间。";
                                    break;
                                case AuthenticationResult.ImConnectFailed_TimLogin:
                                    errorText = "登录失败，请检查网络并确保已升级到最新客户端之后重新进入直播间。";
                                    break;
                                case AuthenticationResult.ImConnectFailed_JoinGroup:
                                    errorText = "星海课堂已在其他地方登录。";
                                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CustomServer_IM"]))
                                    {
                                        errorText = "课堂己在其它地方登录";
                                    }
                                    break;
                                case AuthenticationResult.AuthFailed:
                                    errorText = "鉴权认证失败，请重新进入直播间。如果多次失败，请联系工作人员。";
                                    break;
                                default:
                                    errorText = "重新进入教室过程中发生错误，请重新启动程序并进入。如果多次失败，请联系工作人员。";
                                    break;
                            }
                            if (!string.IsNullOrEmpty(authResInfo.Message))
                            {
                                errorText = authResInfo.Message;
                            }
                            string msg = $"{errorText}（错误代码：{errCode}）";
                            MessageBox.Show(msg);

                            Environment.Exit(0);
                        }), null);
                    return;
                }

                StartAllTimer4RestartClass();

                App.ImClient.OnMessage += ImClient_OnMessage;
                App.ImClient.OnKickedOut += ImClient_OnKickedOut;

                Thread.Sleep(500);
                messageFactory = new MessageFactory(App.timGroupId, selfUserInfo4Im);
                roomService = new RoomService(App.serverUrl);
                messageApiHelper = new MessageApiHelper(App.serverUrl, messageFactory);
                camera.SetAppParams(App.serverUrl, App.appKey, App.partnerId);

                Dispatcher.BeginInvoke0(new System.Action(() =>
                {
                    try
                    {
                        logger.Info($"SwitchRoom: 开始设置聊天区域和用户列表");
                        SetChatAreaFromRemoteSettings();
                        InitUserList();

                        //--repair 迟到的学生不能发言
                        chatArea.SetAllBanndChecked(!InteractiveInfo.FlagAllowChat);
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"SwitchRoom: 开始设置聊天区域和用户列表Error, {ex.Message}", ex);
                    }
                }), null);

                if (needStartClass)
                {
                    bool res = await DoStartClass(true);
                    logger.Info($"SwitchRoom: 重新上课，res={res}");
                }

                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    if (busyWindow != null)
                    {
                        busyWindow.HideBusyIndicator();
                    }
                    
                    if (InteractiveInfo.IsStuLockScreen)
                    {
                        logger.Info($"SwitchRoom:执行{App.AppParams.StudentName}锁");
                        DoLockStudentScreen();
                    }
                    else
                    {
                        logger.Info($"SwitchRoom:执行{App.AppParams.StudentName}解锁");
                        DoUnlockStudentScreen();
                    }
                }), new object[0]);

                logger.Info("SwitchRoom:执行切换房间操作结束...");
            }
            catch (Exception ex)
            {
                logger.Error("LiveRoomSwitch Error:" + ex.Message, ex);

                Dispatcher.BeginInvoke0(new System.Action(() =>
                {
                    string msg = "重新进入直播间时发生错误，请尝试重新启动程序后进入！";
                    EvnevexMessageBox.ShowDialog(msg, this);

                    Environment.Exit(0);
                }), null);
            }
        }

        /// <summary>
        /// 如果是切换房间，在此重新上课
        /// </summary>
        void DoSwitchRoomAfterLoaded()
        {
            try
            {
                if (App.IsSwitchRoom)
                {
                    App.IsSwitchRoom = false;
                    if (App.NeedStartClassAfterSwitch)
                    {
                        App.NeedStartClassAfterSwitch = false;
                        if (busyWindow == null)
                        {
                            InitBusyWindow();
                        }
                        busyWindow?.ShowBusyIndicator("启动上课中...");

                        Action action = new System.Action(() =>
                        {


                            DoStartClass(false);

                        });

                        Task.Run(action);

                        this.Activate();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("DoSwitchRoomAfterLoaded Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 清空
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectClearClick()
        {
            try
            {
                if (InteractiveInfo.CurrentCourse != null && InteractiveInfo.CurrentCourse.resType != null)
                { 
                    MessageBoxResult result = EvnevexMessageBox.ShowDialog("确定清空画布吗？", "提示", MessageBoxButton.OKCancel, Window.GetWindow(this));
                    if (result == MessageBoxResult.OK)
                    {
                        drawWindow.Clear_Click();
                        SetForeKeyFrame();
                    }

                    currentCanvasSelect = CanvasSelect.clear;
                }
                else
                { 
                    logger.Info("CanvasToolWindow_SelectClearClick: CurrentCourse is null or CurrentCourse.resType is null");
                }
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectClearClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 橡皮
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectRemoveClick()
        {
            try
            {
                if (drawWindow != null && drawWindow.canvas != null)
                {
                    drawWindow.Remove_Click();
                }

                currentCanvasSelect = CanvasSelect.eraser;
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectRemoveClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        ///撤销
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectUndoClick()
        {
            try
            {
                if (InteractiveInfo.CurrentCourse != null && InteractiveInfo.CurrentCourse.resType != null)
                {
                    drawWindow.Undo_Click();
                }
                currentCanvasSelect = CanvasSelect.undo;

                SetForeKeyFrame();
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectUndoClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 鼠标
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectMouseClick()
        {
            try
            {
                if (drawWindow != null && drawWindow.canvas != null)
                {
                    drawWindow.Mouse_Click();
                    this.Cursor = Cursors.Arrow;

                    currentCanvasSelect = CanvasSelect.mouse;
                }
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectMouseClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 画图命令
        /// </summary>
        /// <param name="currentShape"></param>
        private void CanvasToolWindow_SelectGraphicalClick(shape currentShape, string currGraphicalColor, double currGraphicalSize)
        {
            try
            {
                if (drawWindow != null && drawWindow.canvas != null)
                {
                    if (currentShape == shape.round)
                    {
                        drawWindow.Circular_Click(currGraphicalColor, currGraphicalSize);
                    }
                    else if (currentShape == shape.rectangle)
                    {
                        drawWindow.Rectangle_Click(currGraphicalColor, currGraphicalSize);
                    }
                    else if (currentShape == shape.triangle)
                    {
                        drawWindow.Triangle_Click(currGraphicalColor, currGraphicalSize);
                    }
                    else if (currentShape == shape.line)
                    {
                        drawWindow.TLine_Click(currGraphicalColor, currGraphicalSize);
                    }

                    this.currGraphicalColor = currGraphicalColor;
                    this.currentShape = currentShape;
                    this.currGraphicalSize = currGraphicalSize;

                    //--- repair 关键帧状态没清除
                    currentCanvasSelect = CanvasSelect.shape;
                    SetForeKeyFrame();
                }
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectGraphicalClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 画图铅笔命令
        /// </summary>
        /// <returns></returns>
        private void CanvasToolWindow_SelectCanPenClick(double currPencilSize, string currPencilColor)
        {
            try
            {
                drawWindow.SetSizeAndColorPencil(currPencilSize, currPencilColor);
                currentCanvasSelect = CanvasSelect.pen;
                this.CurrPencilColor = currPencilColor;
                this.currPencilSize = currPencilSize;

                SetForeKeyFrame();
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow CanvasToolWindow_SelectCanPenClick Error:" + ex.Message, ex);
            }
        }

        private void btnStartRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popRecordStart.IsOpen = false;
                if (!InteractiveInfo.IsStartClass)
                {
                    ShowToast("请先开始上课再进行录制", "information");
                    return;
                }

                if (!InteractiveInfo.IsLocalRecording)
                {
                    StartLocalRecorder();
                }

            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow btnStartRecord_Click Error:" + ex.Message, ex);
            }

        }

        private void btnStopRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popRecordStop.IsOpen = false;
                if (InteractiveInfo.IsLocalRecording)
                {
                    StopLocalRecorder();
                }
            }
            catch (Exception ex)
            {
                logger.Error("HomePageWindow btnStopRecord_Click Error:" + ex.Message, ex);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //窗口消息回调
            thisApp?.BusinessCallbacks.ReceiveWindowMessage(this, hwnd, msg, wParam, lParam);

            if (msg == WM_COPYDATA)
            {
                CopyDataStruct cds = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                logger.Info($"HomePageWindow收到窗口消息：{cds.lpData}");

                Task.Run(() =>
                {
                    string wndMsg2Rec = WinHelp.GetWndMsg4Data(cds.lpData, "Recorder::");
                    if (!string.IsNullOrEmpty(wndMsg2Rec))
                    {
                        HandleWndMsg4Recorder(wndMsg2Rec);
                    }
                });

            }
            return hwnd;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source1 = PresentationSource.FromVisual(this) as HwndSource;  //获取源
            if (source1 != null)
            {
                source1.AddHook(new HwndSourceHook(WndProc));
            }
        }

        public void SetHypenArea4Answer(string canvasWidth, string canvasHeight, string p1X, string p1Y)
        {
            //保存旧数据
            App.hypenAssiswidth = HyPenAssis.HyPenAssis.width;
            App.hypenAssisheight = HyPenAssis.HyPenAssis.height;
            App.hypenAssisp0 = HyPenAssis.HyPenAssis.p0;
            App.hypenAssisScreenwidth = HyPenAssis.HyPenAssis.Screenwidth;
            App.hypenAssisScreenheight = HyPenAssis.HyPenAssis.Screenheight;
            App.hypenAssisChangeType = HyPenAssis.HyPenAssis.ChangeType;

            HyPenAssis.HyPenAssis.ChangeType = "answer";
            try
            {
                HyPenAssis.HyPenAssis.Answerwidth = Convert.ToInt32(canvasWidth);
                HyPenAssis.HyPenAssis.Answerheight = Convert.ToInt32(canvasHeight);
                HyPenAssis.HyPenAssis.Screenwidth = System.Windows.Forms.Screen.AllScreens.Max(x => x.WorkingArea.Right) - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Left);
                HyPenAssis.HyPenAssis.Screenheight = System.Windows.Forms.Screen.AllScreens.Max(x => x.Bounds.Bottom) - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Top);
                HyPenAssis.HyPenAssis.p1.X = Convert.ToInt32(p1X);
                HyPenAssis.HyPenAssis.p1.Y = Convert.ToInt32(p1Y);
            }
            catch (Exception ex)
            {
                logger.Error("设置答疑画板位置错误" + ex.Message, ex);
            }
        }

        public void EndAnswerQuestion4Biz(bool isBeforeShare)
        {
            HyPenAssis.HyPenAssis.width = App.hypenAssiswidth;
            HyPenAssis.HyPenAssis.height = App.hypenAssisheight;
            HyPenAssis.HyPenAssis.p0 = App.hypenAssisp0;
            HyPenAssis.HyPenAssis.Screenwidth = App.hypenAssisScreenwidth;
            HyPenAssis.HyPenAssis.Screenheight = App.hypenAssisScreenheight;
            HyPenAssis.HyPenAssis.ChangeType = App.hypenAssisChangeType;
            try
            {
                if (!isBeforeShare)
                {
                    btnShareScreen_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                logger.Error("结束答疑时关闭共享桌面Error：" + ex.Message, ex);
            }
        }
    }
}
