/*
 * Partial window logic for the teacher's live room: deleting course resources from their viewers,
 * applying room settings fetched from the server, a camera-frame push loop, an external local
 * screen recorder, and switching to another room. RefreshRoomInfo copies server flags into the
 * static InteractiveInfo state and then sets button visibility from that state. Local recording
 * starts LiveLocalRecorder.exe with JSON arguments. After that the window and the recorder talk
 * through window messages: "handle:", "startrecord:" and "endrecord:" come in through
 * HandleWndMsg4Recorder, and mic, speaker and stop commands go out through recorderWinHandle. UI
 * updates from worker threads and process events are queued on Dispatcher.
 */
using jaltatro.Help;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using log4net;
using System.Threading;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Windows.Controls.Primitives;
using System.Drawing.Imaging;
using LorvoTix.Entity.Room;
using LorvoTix.CommonInfo;
using ZaltaVex;
using jaltatro.Entity.Room;
using LorvoTix.Entity;
using SelveVia;
using ElreVio;
using jaltatro.Help.Upload;
using jaltatro.CommonWindow;
using jaltatro.Entity.Recorder;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json;
using jaltatro.Entity;
using System.Xml.Linq;
using System.Windows.Media.Animation;
using JalbeLio;
using jaltatro.Common;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        /// <summary>
        /// Removes one resource from the viewer that holds it, chosen by delRes.resType. When it is
        /// the resource now shown (currRes has the same LocalId), the display is also torn down. An
        /// unknown resType matches no case, but if it is current its canvas is still deleted.
        /// Exceptions are logged, not thrown.
        /// </summary>
        private void DeleteCourseRes(CourseRes delRes, CourseRes currRes)
        {
            try
            {
                bool isCurr = false;
                // Resources are matched by LocalId, not by reference. A null currRes means nothing
                // is current.
                if (currRes != null && currRes.LocalId == delRes.LocalId)
                {
                    isCurr = true;
                }

                switch (delRes.resType)
                {
                    case "PPT":
                        if (isCurr)
                        {
                            // Only a current PPT is closed before it is removed from the ppt list.
                            // Other viewers are not stopped first.
                            removePPT();
                        }

                        ppt.Remove(delRes.address);
                        break;
                    case "PDF":
                        ucPDF.Remove(delRes.address);
                        break;
                    case "Image":
                        ucImg.Remove(delRes.address);
                        break;
                    case "Video":
                        ucVideo.Remove(delRes.address);
                        break;
                    case "Whiteboard":
                        ucWhiteBoard.Remove(delRes.address);
                        break;
                    case "Audio":
                        if (isCurr)
                        {
                            audioWin.PauseCurrAudio();
                        }

                        // Remove returns a nullable bool here. Only an explicit true hides the
                        // audio window and marks it hidden; null and false leave it shown.
                        bool? isHide = audioWin.Remove(delRes.address);
                        if (isHide.HasValue && isHide.Value)
                        {
                            audioWin.Hide();
                            audioWin.IsHide = true;
                        }

                        break;
                }
                // Audio plays in its own window and has no canvas, so only the other types, when
                // current, lose their canvas and clear drawWindow.lastTimeRes.
                if (isCurr && (delRes.resType != "Audio"))
                {
                    DeleteCanvas(delRes);
                    drawWindow.lastTimeRes = null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("DeleteCourseRes Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 刷新云平台配置信息
        /// </summary>
        /// <returns></returns>
        private async Task RefreshRoomInfo()
        {
            // Any failed reply (null, no data, or a code other than 1) is logged and leaves all
            // InteractiveInfo and UI state unchanged.
            var result = await roomService.GetRoomInfo();
            if (result == null || result.data == null || result.code != 1)
            {
                logger.Info("刷新房间信息失败");
                return;
            }
            InteractiveInfo.ImageSendPermissions = result.data.imageSendPermissions;
            App.screenMode = result.data.roomTemplate;//展示方式: 312演示模式  313讲堂模式
            InteractiveInfo.LiveRoomNotice = result.data.liveRoomNotice;
            if (InteractiveInfo.LiveRoomNotice != null)
            {
                chatArea.NoticeText = InteractiveInfo.LiveRoomNotice;
            }

            #region 更新logo
            // The logo is downloaded only when flagAllowLogo is positive. It counts only if the
            // returned path is non-empty and the file exists; otherwise LogoUri is cleared.
            // logoUrl is built just for the log lines.
            if (result.data.flagAllowLogo > 0)
            {
                string logoUrl = App.serverUrl + "/assetsView" + result.data.logoURL;
                string tempLogoFilePath = HttpUploadDown.DownLoadFile(
                    App.serverUrl,
                    App.roomId,
                    result.data.logoURL
                );
                if (!string.IsNullOrEmpty(tempLogoFilePath) && File.Exists(tempLogoFilePath))
                {
                    InteractiveInfo.LogoUri = tempLogoFilePath;
                    logger.Info("初始化下载logo文件成功：url=" + logoUrl + ", filepath=" + tempLogoFilePath);
                }
                else
                {
                    InteractiveInfo.LogoUri = null;
                    logger.Info("初始化下载logo文件失败：url=" + logoUrl);
                }
            }
            else
            {
                InteractiveInfo.LogoUri = null;
            }
            // imgLogo is only ever assigned a new source. When LogoUri ends up null, the image
            // already shown is left in place.
            if (!string.IsNullOrEmpty(InteractiveInfo.LogoUri))
            {
                imgLogo.Source = new BitmapImage(new Uri(InteractiveInfo.LogoUri, UriKind.RelativeOrAbsolute));
            }

            #endregion 更新logo

            #region 水印
            // When the watermark is on but waterMark is empty, both watermark paths keep their
            // previous values and only the screen and camera positions are updated. A failed
            // download falls back to DefaultWatermarkFilePath for both the screen and the camera.
            if (result.data.flagAllowWaterMark > 0)
            {
                if (!string.IsNullOrEmpty(result.data.waterMark))
                {
                    string tempImgFilePath = HttpUploadDown.DownLoadFile(
                        App.serverUrl,
                        App.roomId,
                        result.data.waterMark
                    );
                    if (!string.IsNullOrEmpty(tempImgFilePath))
                    {
                        InteractiveInfo.WatermarkUri = tempImgFilePath;
                        InteractiveInfo.CamWatermarkFilePath = tempImgFilePath;
                    }
                    else
                    {
                        InteractiveInfo.WatermarkUri = InteractiveInfo.DefaultWatermarkFilePath;
                        InteractiveInfo.CamWatermarkFilePath = InteractiveInfo.DefaultWatermarkFilePath;
                    }
                }
                InteractiveInfo.WatermarkScreenPostion = result.data.screenLocation;
                InteractiveInfo.WatermarkCameraPostion = result.data.cameraLocation;
            }
            else
            {
                InteractiveInfo.WatermarkUri = null;
                InteractiveInfo.CamWatermarkFilePath = null;
            }
            #endregion 水印

            // Only the value 1 enables chat at this point. The all-banned check box is then set to
            // the inverse, so chat allowed means not all banned.
            if (result.data.flagAllowChat == 1)
            {
                InteractiveInfo.FlagAllowChat = true;
            }
            else
            {
                InteractiveInfo.FlagAllowChat = false;
            }
            if (InteractiveInfo.FlagAllowChat)
            {
                chatArea.ChatControl.SetAllBannedChecked(false);
            }
            else
            {
                chatArea.ChatControl.SetAllBannedChecked(true);
            }

            // Only the string "1" means the student screen is locked. Each lock state shows one
            // pair of buttons and collapses the other pair (normal and small variants).
            if (result.data.screenLockStatus != null && result.data.screenLockStatus == "1")
            {
                InteractiveInfo.IsStuLockScreen = true;
            }
            else
            {
                InteractiveInfo.IsStuLockScreen = false;
            }
            logger.Info(string.Format("处理{0}锁按钮UI", App.AppParams.StudentName));
            //处理学生锁按钮UI
            if (InteractiveInfo.IsStuLockScreen)
            {
                btnLockSmall.Visibility = Visibility.Collapsed;
                btnOpenStuLocker.Visibility = Visibility.Collapsed;
                btnUnLockSmall.Visibility = Visibility.Visible;
                btnCloseStuLocker.Visibility = Visibility.Visible;
            }
            else
            {
                btnLockSmall.Visibility = Visibility.Visible;
                btnOpenStuLocker.Visibility = Visibility.Visible;
                btnUnLockSmall.Visibility = Visibility.Collapsed;
                btnCloseStuLocker.Visibility = Visibility.Collapsed;
            }
            // flagOpenMicConnect equal to 1 turns HandUpState on. That shows the forbid buttons
            // and hides the allow buttons, and the reverse when it is off.
            if (result.data.flagOpenMicConnect == 1)
            {
                InteractiveInfo.HandUpState = true;
            }
            else
            {
                InteractiveInfo.HandUpState = false;
            }

            if (InteractiveInfo.HandUpState)
            {
                btnAllowHandUp.Visibility = Visibility.Collapsed;
                btnAllowHandUpSmall.Visibility = Visibility.Collapsed;
                btnForbidHandUp.Visibility = Visibility.Visible;
                btnForbidHandUpSmall.Visibility = Visibility.Visible;
            }
            else
            {
                btnAllowHandUp.Visibility = Visibility.Visible;
                btnAllowHandUpSmall.Visibility = Visibility.Visible;
                btnForbidHandUp.Visibility = Visibility.Collapsed;
                btnForbidHandUpSmall.Visibility = Visibility.Collapsed;
            }

            //check course 强制下课
            bool isCheckStopFlag = false;
            // A room status of 20 sets isCheckStopFlag. That flag only stops the push-address
            // refetch below.
            if (result.data.status == 20)
            {
                isCheckStopFlag = true;
            }
            else
            {
                isCheckStopFlag = false;
            }

            // Push addresses are fetched again only when class is running, the status is not 20,
            // and App.screenUrl is empty. A failed fetch is logged and keeps the old CourseUrl and
            // CameraUrl.
            if (InteractiveInfo.IsStartClass && !isCheckStopFlag)
            {
                logger.Info("刷新房间信息: 上课");
                // (真正取回来的推流地址 为空时) 再次获取推流地址
                if (string.IsNullOrEmpty(App.screenUrl))
                {
                    var resultPushFlow = await roomService.GetPushStream();
                    if (resultPushFlow != null && resultPushFlow.success)
                    {
                        logger.Info("刷新房间信息：重新请求推流地址成功");
                        InteractiveInfo.CourseUrl = resultPushFlow.data.screenPushFlowAddress;
                        InteractiveInfo.CameraUrl = resultPushFlow.data.cameraPushFlowAddress;
                    }
                    else
                    {
                        logger.Info("刷新房间信息：重新请求推流地址失败");
                    }
                }
            }
            // Camera state counts as on only for the exact string "1".
            if (result.data.cameraStatus == "1")
            {
                InteractiveInfo.IsStartCam = true;
            }
            else
            {
                InteractiveInfo.IsStartCam = false;
            }
            //更新关闭聊天数据
            if (result.data.flagAllowChat == 0)
            {
                InteractiveInfo.FlagAllowChat = false;
            }
            else
            {
                InteractiveInfo.FlagAllowChat = true;
            }
            // IsBlodLink is true only when flagOpenMicConnect is exactly 0, so it is not simply
            // the inverse of HandUpState. A value such as 2 makes both of them false.
            if (result.data.flagOpenMicConnect == 0)
            {
                InteractiveInfo.IsBlodLink = true;
            }
            else
            {
                InteractiveInfo.IsBlodLink = false;
            }
        }
        /// <summary>
        /// 显示Toast提示
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="toastType"></param>
        public void ShowToast(string msg, string toastType = "information")
        {
            // Returns quietly when toast is null. Otherwise the toast is queued at ApplicationIdle
            // priority, so it appears after pending higher-priority dispatcher work and can be
            // called from any thread.
            if (toast == null) return;
            DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                toast.ShowToast(toastType, msg);
            }), DispatcherPriority.ApplicationIdle);
        }
        #region Busy
        /// <summary>
        /// Creates the busy window only once. Its placement runs in its Loaded handler: it covers
        /// this window except a 50-unit strip at the top, using the size this window has at that
        /// moment, so a later resize does not move it.
        /// </summary>
        private void InitBusyWindow()
        {
            if (busyWindow == null)
            {
                busyWindow = new IsBusyWindow();
                busyWindow.Loaded += (sender, args) =>
                {
                    busyWindow.Left = Left;
                    busyWindow.Top = Top + 50;
                    busyWindow.Width = ActualWidth;
                    busyWindow.Height = ActualHeight - 50;
                };
                // The owner is drawWindow, not this window. Owned windows stay above their owner,
                // which is how the busy overlay stays in front of the drawing layer.
                busyWindow.Owner = drawWindow;
            }
            else
            {
                //如果Owner未被初始化，在此初始化保证忙碌窗口显示在全局的最前端
                if (busyWindow.Owner == null)
                {
                    busyWindow.Owner = drawWindow;
                }
            }
        }
        #endregion

        #region 插件栏相关接口

        /// <summary>
        /// 保留字段
        /// </summary>
        public bool HasCustomFunctionButton
        {
            // CLR wrapper over the HasCustomFunctionButtonProperty dependency property, so
            // bindings and styles see every change.
            get { return (bool)GetValue(HasCustomFunctionButtonProperty); }
            set { SetValue(HasCustomFunctionButtonProperty, value); }
        }

        /// <summary>
        /// A null button is not added, yet the flag is still set to true.
        /// </summary>
        public void AddCustomButton(Button customBtn)
        {
            if (customBtn != null)
            {
                spCustomFunction.Children.Add(customBtn);
            }
            HasCustomFunctionButton = true;
        }

        public void CloseMorePopup()
        {
            popTool.IsOpen = false;
        }
        #endregion 插件栏相关接口

        #region 旧代码-逐帧推流
        /// <summary>
        /// Sets needForeKeyFrame, then calls ShowMessageBox4PushStreamThreadReturnError with three
        /// fixed error codes one after another. Any exception is swallowed.
        /// </summary>
        private void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                needForeKeyFrame = true;

                ShowMessageBox4PushStreamThreadReturnError(-2);
                ShowMessageBox4PushStreamThreadReturnError(-6);
                ShowMessageBox4PushStreamThreadReturnError(-10);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Stops screen pushing before the camera thread starts. It clears isPush, detaches the
        /// Rendering handler and sleeps 100 ms so the screen loop can see the flag.
        /// </summary>
        private void StartCameraFrameHighPush(int cw, int ch)
        {
            try
            {
                isPush = false;
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                Thread.Sleep(100);

                if (bitmapCameraFrame != null)
                {
                    bitmapCameraFrame.Dispose();
                }
                // A new bitmap of cw by ch pixels replaces and disposes the old one. The push
                // thread reads it through a local copy of the reference, so it must be assigned
                // before the thread starts.
                bitmapCameraFrame = new Bitmap(cw, ch, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                // The stream is restarted at the camera frame size with the current course URL and
                // screen watermark. Only then is the flag set and the STA thread started.
                InteractiveInfo.EvnevexCatureApi.StartRecordStream(15, cw, ch, InteractiveInfo.CourseUrl, InteractiveInfo.WatermarkUri, InteractiveInfo.WatermarkScreenPostion);
                isCameraFramePush = true;
                cameraFramePushThread = new Thread(CameraFramPushInvoker);
                cameraFramePushThread.SetApartmentState(ApartmentState.STA);
                cameraFramePushThread.Start();
            }
            catch (Exception ex)
            {
                logger.Error("StartCameraFramePush Error: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Runs on the camera push thread until isCameraFramePush is cleared. It wakes every 10 ms
        /// and pushes a frame whenever at least 60 ms have passed since lastCameraFramePushTime.
        /// </summary>
        private void CameraFramPushInvoker()
        {
            try
            {
                Bitmap bp = bitmapCameraFrame;
                while (isCameraFramePush)
                {

                    if ((DateTime.Now - lastCameraFramePushTime).TotalMilliseconds >= 60)
                    {

                        pushCurrentTime = DateTime.Now;
                        try
                        {
                            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bp.Width, bp.Height);
                            // The bitmap is locked for writing before the copy. Dispatcher.Invoke
                            // is synchronous, so the WriteableBitmap pixels owned by the UI thread
                            // are copied straight into bmpData.Scan0, and the copy finishes before
                            // UnlockBits. The buffer size is Height × Stride, for example 720 ×
                            // 5120 bytes for a 1280-wide 32-bit frame.
                            BitmapData bmpData = bp.LockBits(rect, ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    System.Windows.Int32Rect rcpush = new System.Windows.Int32Rect(0, 0, rect.Width, rect.Height);
                                    camera.writeableBitmap.CopyPixels(rcpush, bmpData.Scan0, bmpData.Height * bmpData.Stride, bmpData.Stride);

                                }
                                catch (Exception ecp)
                                {
                                    logger.Error("摄像头逐帧推流，复制writableBitmap数据错误：" + ecp.Message, ecp);
                                }
                            }));
                            bp.UnlockBits(bmpData);
                            // GetHbitmap creates a new GDI bitmap handle on each call.
                            // DeleteObject frees it right after the push, which stops a GDI handle
                            // from piling up every frame.
                            IntPtr hbitmap = bp.GetHbitmap();
                            EvnevexCaptureApi.PushVideoFrame(hbitmap, -1, -1);
                            EvnevexCaptureApi.DeleteObject(hbitmap);
                        }
                        catch (Exception e2)
                        {
                            logger.Error("摄像头逐帧推流异常：" + e2.Message, e2);
                        }
                    }
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                logger.Error("CameraFramPushInvoker Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Switches back from camera frames to screen pushing, but only if a camera thread was
        /// created. It clears the loop flag and waits 100 ms for the loop to end.
        /// </summary>
        private void StopCameraFramePush()
        {
            try
            {
                if (cameraFramePushThread != null)
                {
                    isCameraFramePush = false;
                    Thread.Sleep(100);
                    // The screen stream size is gdPlay's layout size times App.dpiScale. For
                    // example, 1280×720 at a scale of 1.5 gives 1920×1080 device pixels.
                    int w = Convert.ToInt32(gdPlay.ActualWidth * App.dpiScale);
                    int h = Convert.ToInt32(gdPlay.ActualHeight * App.dpiScale);
                    InteractiveInfo.EvnevexCatureApi.StartRecordStream(15, w, h, InteractiveInfo.CourseUrl, InteractiveInfo.WatermarkUri, InteractiveInfo.WatermarkScreenPostion);
                    isPush = true;
                    playThread = new Thread(PushStreamThread);
                    playThread.SetApartmentState(ApartmentState.STA);
                    playThread.Start();

                    // Detaching before attaching keeps exactly one Rendering subscription, even if
                    // the handler was still attached.
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                }
                cameraFramePushThread = null;
            }
            catch (Exception ex)
            {
                logger.Error("StopCameraFramePush Error:" + ex.Message, ex);
            }
        }
        #endregion
        #region 本地录屏
        /// <summary>
        /// Disables the start button first to block repeated clicks. It is enabled again by the
        /// missing-program branch or by RefreshLocalRecordButtonUI once the recorder reports back
        /// or fails.
        /// </summary>
        public void StartLocalRecorder()
        {
            try
            {
                btnStartLocalRecord.IsEnabled = false;
                logger.Info("StartLocalRecorder Begin...");
                string recordAppPath = AppDomain.CurrentDomain.BaseDirectory + "LiveLocalRecorder.exe";
                if (!File.Exists(recordAppPath))
                {
                    logger.Error("本地录制程序不存在:" + recordAppPath);
                    EvnevexMessageBox.ShowOk("本地录制程序不存在", this, true);
                    btnStartLocalRecord.IsEnabled = true;
                    return;
                }
                // The output directory comes from the local record settings and is created if
                // missing. The file name is the room name with invalid characters dropped, an
                // underscore, a 14-digit timestamp and RECORDER_FILE_EXT.
                string dirpath = jaltatro.CourseSub.DeviceTest.DeviceUserControl.LocalRecordSet.GetRecordFileSaveDir(LorvoTix.CommonInfo.InteractiveInfo.Settings.LocalRecordSettings);
                if (!Directory.Exists(dirpath))
                {
                    Directory.CreateDirectory(dirpath);
                }
                string dstFileName = ReplaceBadCharOfFileName(App.roomName);
                string dtstr = dstFileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                string filepath = dirpath + "\\" + dtstr + RECORDER_FILE_EXT;
                bool isUseGpu = false;
                // The GPU encoder is used only when it is not turned off app-wide, the capture API
                // reports support, and the user setting asks for it. Any other case falls back to
                // false.
                if (!App.IsCloseGpuEncoder)
                {
                    bool isSupportGpuEx = InteractiveInfo.EvnevexCatureApi.IsSupportGpuEncoderEx();

                    if (isSupportGpuEx)
                    {
                        isUseGpu = InteractiveInfo.Settings.OtherSettings.IsUseGpuEncoder;
                    }
                    else
                    {
                        isUseGpu = false;
                    }
                }
                // The recorder captures the whole work area in device pixels: work-area size times
                // App.dpiScale, truncated to int. The window handle is passed so the recorder can
                // send messages back to this window.
                LocalRecordParams param = new LocalRecordParams()
                {
                    Left = 0,
                    Top = 0,
                    Width = (int)(SystemParameters.WorkArea.Width * App.dpiScale),
                    Height = (int)(SystemParameters.WorkArea.Height * App.dpiScale),
                    WinHandle = mHandle.ToInt32(),
                    CurrentMicrophone = InteractiveInfo.CurrentMicrophone,
                    CurrentSpeaker = InteractiveInfo.CurrentSpeaker,
                    OutputFilePath = filepath,
                    IsUseGpuEncoder = isUseGpu,
                };
                string jsonParam = jaltatro.Common.JsonHelper.ToJson(param);

                // Inner quotes are escaped and the whole JSON is wrapped in quotes, so it reaches
                // the recorder as one command-line argument. For example, {"Left":0} is sent as
                // "{\"Left\":0}".
                jsonParam = jsonParam.Replace("\"", "\\\"");

                ProcessStartInfo processStartInfo = new ProcessStartInfo(recordAppPath);
                processStartInfo.UseShellExecute = false;
                processStartInfo.Arguments = "\"" + jsonParam + "\"";
                localRecordProc = new Process();
                // Process raises Exited only when EnableRaisingEvents is true. The handler resets
                // state when the recorder ends.
                localRecordProc.EnableRaisingEvents = true;
                localRecordProc.Exited += LocalRecordProc_Exited;
                localRecordProc.StartInfo = processStartInfo;
                localRecordProc.Start();
                logger.Info("StartLocalRecorder End...");
            }
            catch (Exception ex)
            {
                logger.Error("StartLocalRecorder Error: " + ex.Message, ex);
                // If startup throws, the button UI is reset to the not-recording state and an
                // error dialog is shown over drawWindow.
                OnStopLocalRecorderCompleted();
                EvnevexMessageBox.ShowDialog("启动本地录制程序时发生错误", drawWindow);
            }
        }
        /// <summary>
        /// 过滤文件名中的非法字符
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string ReplaceBadCharOfFileName(string fileName)
        {
            // Drops every character that Path.GetInvalidFileNameChars reports and keeps the rest
            // in order. On Windows, "Math/1:A" becomes "Math1A". An all-invalid name gives an
            // empty string.
            StringBuilder sbOutName = new StringBuilder();
            char[] badchars = System.IO.Path.GetInvalidFileNameChars();
            foreach (var item in fileName)
            {
                if (badchars.Contains(item))
                {
                    sbOutName.Append("");
                    continue;
                }
                sbOutName.Append(item);
            }
            return sbOutName.ToString();
        }

        /// <summary>
        /// Exited is raised on a worker thread, which is why the UI reset goes through
        /// OnStopLocalRecorderCompleted. Clearing the process and handle makes the mic and speaker
        /// notifications stop sending.
        /// </summary>
        private void LocalRecordProc_Exited(object sender, EventArgs e)
        {
            logger.Info("本地录制程序退出");
            localRecordProc = null;
            recorderWinHandle = IntPtr.Zero;

            //如果录制程序异常退出，也触发录制已经停止的事件
            if (InteractiveInfo.IsLocalRecording)
            {
                OnStopLocalRecorderCompleted();
            }
            InteractiveInfo.IsLocalRecording = false;
        }

        /// <summary>
        /// 处理外部录制程序传过来的消息
        /// </summary>
        /// <param name="wndmsg"></param>
        void HandleWndMsg4Recorder(string wndmsg)
        {
            try
            {
                if (string.IsNullOrEmpty(wndmsg))
                {
                    logger.Error("HandleWndMsg4Recorder：收到空消息");
                    return;
                }
                if (wndmsg.StartsWith("handle:"))
                {
                    string handleStr = wndmsg.Replace("handle:", "");
                    if (!string.IsNullOrEmpty(handleStr))
                    {
                        try
                        {
                            recorderWinHandle = new IntPtr(int.Parse(handleStr));

                        }
                        catch (Exception ex)
                        {
                            logger.Error("HandleWndMsg4Recorder: 转换窗口句柄错误，" + ex.Message, ex);
                        }
                    }
                    else
                    {
                        logger.Error("HandleWndMsg4Recorder: 收到句柄为空");
                    }
                }
                else if (wndmsg.StartsWith("startrecord:"))
                {
                    // The recording flag is set only when the recorder confirms the start, not
                    // when the process launches. That is why LocalRecordProc_Exited can tell
                    // whether a stop event is still owed.
                    InteractiveInfo.IsLocalRecording = true;
                    string filepath = wndmsg.Replace("startrecord:", "");
                    if (thisApp != null)
                    {
                        thisApp.BusinessCallbacks.LocalRecordStatusChanged(this, true, filepath, 0);
                    }
                    OnStartLocalRecorderCompleted();
                }
                else if (wndmsg.StartsWith("endrecord:"))
                {
                    InteractiveInfo.IsLocalRecording = false;
                    string newstr = wndmsg.Replace("endrecord:", "");
                    // Splits on "||" and drops empty pieces. "endrecord:D:\rec\a.mp4||3600" gives
                    // path D:\rec\a.mp4 and lvideotime 3600. A single piece gives a time of 0, and
                    // no pieces gives an empty path. A non-numeric second piece throws and is
                    // logged by the outer catch.
                    string[] strArr = newstr.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                    string path = "";
                    long lvideotime = 0;
                    if (strArr.Length == 1)
                    {
                        path = strArr[0];
                    }
                    if (strArr.Length >= 2)
                    {
                        path = strArr[0];
                        lvideotime = Convert.ToInt64(strArr[1]);
                    }
                    if (thisApp != null)
                    {
                        thisApp.BusinessCallbacks.LocalRecordStatusChanged(this, false, path, lvideotime);
                    }
                    // isSaveRecordFileCompleted is what the polling task from
                    // StartWaitRecordFileComplete waits on, so setting it ends that wait early.
                    System.Threading.Thread.Sleep(50);
                    isSaveRecordFileCompleted = true;
                    logger.Info(string.Format("本地录屏结束：{0}, time={1}", path, lvideotime));
                    OnStopLocalRecorderCompleted();
                }
            }
            catch (Exception ex)
            {
                logger.Error("HandleWndMsg4Recorder Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 通知外部程序录制器麦克风改变
        /// </summary>
        /// <param name="isStart"></param>
        /// <param name="micId"></param>
        private void MicCaptureChanged4Recorder(bool isStart, string micId)
        {
            if (localRecordProc == null || recorderWinHandle == IntPtr.Zero)
            {
                return;
            }
            logger.Info(string.Format("MicCaptureChanged4Recorder isStart={0}, micId={1}", isStart, micId));
            string cmd = "mic:";
            if (isStart)
            {
                cmd = "mic:" + micId;
            }
            string wndMsg = Help.WinHelp.CreateWndMsg("Teacher::", cmd);
            Win32API.SendMessage(recorderWinHandle, wndMsg);
        }
        /// <summary>
        /// 通知外部程序录制器扬声器改变
        /// </summary>
        /// <param name="isStart"></param>
        /// <param name="spkId"></param>
        private void SpkCaptureChanged4Recorder(bool isStart, string spkId)
        {
            if (localRecordProc == null || recorderWinHandle == IntPtr.Zero)
            {
                return;
            }
            logger.Info(string.Format("SpkCaptureChanged4Recorder isStart={0}, spkId={1}", isStart, spkId));
            string cmd = "spk:";
            if (isStart)
            {
                cmd = "spk:" + spkId;
            }
            string wndMsg = Help.WinHelp.CreateWndMsg("Teacher::", cmd);
            Win32API.SendMessage(recorderWinHandle, wndMsg);
        }

        /// <summary>
        /// With a known recorder handle, a background task starts the save-wait poll and then sends
        /// "endrecord". The UI is reset later, when the recorder's "endrecord:" reply arrives.
        /// Without a handle, nothing is sent and the stop completes at once.
        /// </summary>
        private void StopLocalRecorder()
        {
            try
            {
                btnStopLocalRecord.IsEnabled = false;
                logger.Info(string.Format("StopLocalRecorder Begin...handle={0}", recorderWinHandle.ToInt32()));
                if (recorderWinHandle != IntPtr.Zero)
                {
                    isSaveRecordFileCompleted = false;
                    Task.Run(() =>
                    {
                        StartWaitRecordFileComplete();
                        string wndMsg = Help.WinHelp.CreateWndMsg("Teacher::", "endrecord");
                        Win32API.SendMessage(recorderWinHandle, wndMsg);
                    });
                }
                else
                {
                    isSaveRecordFileCompleted = true;
                    taskWaitSaveRecordFileEnd = null;
                    OnStopLocalRecorderCompleted();
                }
            }
            catch (Exception ex)
            {
                logger.Error("StopLocalRecorder Error:" + ex.Message, ex);
                OnStopLocalRecorderCompleted();
            }
        }
        
        /// <summary>
        /// Only queues RefreshLocalRecordButtonUI on the Dispatcher, so it can be called from
        /// message handlers, worker tasks or the process Exited event.
        /// </summary>
        private void OnStartLocalRecorderCompleted()
        {
            DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                try
                {
                    RefreshLocalRecordButtonUI(true);
                }
                catch (Exception ex)
                {
                    logger.Error("OnStartLocalRecorderCompleted Error:" + ex.Message, ex);
                }
            }), null);
        }

        private void OnStopLocalRecorderCompleted()
        {
            DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                try
                {
                    RefreshLocalRecordButtonUI(false);
                }
                catch (Exception ex)
                {
                    logger.Error("OnStopLocalRecorderCompleted Error:" + ex.Message, ex);
                }
            }), null);
        }

        /// <summary>
        /// Polls isSaveRecordFileCompleted every 500 ms, up to 30 times, so it waits at most about
        /// 15 seconds. A timeout is only logged. taskWaitSaveRecordFileEnd stays set while the poll
        /// runs and is cleared afterwards in both the success and the timeout case.
        /// </summary>
        private void StartWaitRecordFileComplete()
        {
            taskWaitSaveRecordFileEnd = Task.Run(() =>
            {
                try
                {
                    logger.Info("等待录播文件保存：开始...");
                    int maxRetryCount = 30;
                    int loopCount = 0;

                    for (loopCount = 0; loopCount < maxRetryCount; ++loopCount)
                    {
                        System.Threading.Thread.Sleep(500);
                        if (isSaveRecordFileCompleted)
                        {
                            logger.Info("等待录播文件保存：完成");
                            break;
                        }
                    }
                    if (!isSaveRecordFileCompleted)
                    {
                        logger.Info("等待录播文件保存：超时");
                    }
                }
                catch (Exception ex1)
                {
                    logger.Error("等待录播文件保存Error:" + ex1.Message, ex1);
                }
                taskWaitSaveRecordFileEnd = null;
            });
        }

        /// <summary>
        /// 更新设置中的录播文件保存路径
        /// </summary>
        /// <param name="dirpath"></param>
        public void UpdateLocalRecordSavePath(string dirpath)
        {
            try
            {
                logger.Info("UpdateLocalRecordSavePath dirpath=" + dirpath);
                if(!string.IsNullOrEmpty(dirpath))
                {
                    if (!Directory.Exists(dirpath))
                    {
                        Directory.CreateDirectory(dirpath);
                    }
                    ConfigHelper.SaveAppSettinsItem("LocalRecordPath", dirpath);
                    InteractiveInfo.Settings.LocalRecordSettings.LocalRecordPath = dirpath;
                    SettingsHelper.Save(LorvoTix.CommonInfo.InteractiveInfo.Settings, true);
                }
            }
            catch (Exception ex)
            {
                logger.Error("UpdateLocalRecordSavePath Error:" + ex.Message, ex);
            }
        }
        
        /// <summary>
        /// The click only closes the tool popup and opens popRecordStart. The start itself is not
        /// triggered here.
        /// </summary>
        private void BtnStartLocalRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popTool.IsOpen = false;
                popRecordStart.IsOpen = true;
            }
            catch (Exception ex)
            {
                logger.Error("BtnStartLocalRecord_Click Error:" + ex.Message, ex);
                btnStartLocalRecord.IsEnabled = true;
            }
        }

        /// <summary>
        /// Like the start click, this opens popRecordStop instead of stopping at once.
        /// </summary>
        private void BtnStopLocalRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popTool.IsOpen = false;
                popRecordStop.IsOpen = true;
            }
            catch (Exception ex)
            {
                logger.Error("BtnStopLocalRecord_Click Error:" + ex.Message, ex);
                btnStopLocalRecord.IsEnabled = true;
            }
        }
        /// <summary>
        /// 刷新本地录制按钮UI
        /// </summary>
        /// <param name="isStart"></param>
        private void RefreshLocalRecordButtonUI(bool isStart)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                btnStartLocalRecord.IsEnabled = true;
                btnStopLocalRecord.IsEnabled = true;
                if (isStart)
                {
                    btnStartLocalRecord.Visibility = Visibility.Collapsed;
                    btnStopLocalRecord.Visibility = Visibility.Visible;
                    LimitButtonClick(btnStopLocalRecord);

                }
                else
                {
                    btnStartLocalRecord.Visibility = Visibility.Visible;
                    btnStopLocalRecord.Visibility = Visibility.Collapsed;
                    LimitButtonClick(btnStartLocalRecord);
                }
            }));
        }
        /// <summary>
        /// 切换房间操作
        /// </summary>
        /// <param name="newServerUrl"></param>
        /// <param name="newRoomId"></param>
        private void LiveRoomSwitch(string newServerUrl, string newRoomId)
        {
            try
            {
                logger.Info("SwitchRoom:开始执行切换房间操作...");
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    busyWindow?.ShowBusyIndicator("即将重新进入直播间，请稍后...");
                }));

                Thread.Sleep(1000);

                //停定时器
                DisAllTimer();

                //销毁IM-必须先取消订阅，否则IM会自动重连
                App.ImClient.OnMessage -= ImClient_OnMessage;
                App.ImClient.OnKickedOut -= ImClient_OnKickedOut;
                App.ImClient.Disconnect(true, true);

                //个性化：等待IM退出
                Thread.Sleep(2000);

                // The class-running state is read before the close that ends class.
                // App.NeedStartClassAfterSwitch carries it into the reloaded window.
                bool isStartClass = InteractiveInfo.IsStartClass;
                //修改配置
                App.AppParams.ServerUrl = newServerUrl;
                App.serverUrl = newServerUrl;
                App.AppParams.RoomId = newRoomId;
                App.roomId = newRoomId;
                App.IsSwitchRoom = true;
                App.NeedStartClassAfterSwitch = isStartClass;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    logger.Info("SwitchRoom:开始下课...");
                    // Runs after DoCloseHomePageWindow finishes. It hides the busy indicator, then
                    // sets isDirectClose and isReload before Close so the closing path knows this
                    // is a reload after a room switch.
                    Action endAction = new Action(() =>
                    {
                        busyWindow?.HideBusyIndicator();
                        logger.Info("SwitchRoom:即将关闭窗口...");

                        //重置isDirectClose、isReload
                        isDirectClose = true;
                        isReload = true;
                        this.Close();
                    });
                    DoCloseHomePageWindow(endAction);
                    logger.Info("SwitchRoom:下课结束...");
                }));
            }
            catch (Exception ex)
            {
                logger.Error("LiveRoomSwitch Error:" + ex.Message, ex);
                // Any failure during the switch shows a dialog and then ends the process with
                // Environment.Exit(0), because the connection and settings may already point at
                // the new room.
                DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
                {
                    string msg = "重新进入直播间时发生错误，请尝试重新启动程序后进入！";
                    EvnevexMessageBox.ShowDialog(msg, this);
                    Environment.Exit(0);
                }));
            }
        }
        #endregion 本地录屏
    }
}
