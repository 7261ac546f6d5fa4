/*
 * Manages the home window's capture devices and the pen-assisted smart locate. OpenHypenAiLocate
 * measures the visible course area in physical pixels, fills static HyPenAssis fields with its
 * position, size and visible fraction, then asks HyPenAssis to build locate points and reports how
 * many were found. DeviceCheck subscribes to the capture API's plug, failure and stream events.
 * The event handlers keep SpeakerList, MicrophoneList, CameraList and the current devices in
 * InteractiveInfo up to date as hardware comes and goes, reflect this in the mic and camera
 * buttons, and report mic and camera changes to the server through messageApiHelper.
 */
using jaltatro;
using jaltatro.CommonWindow;
using jaltatro.Common;
using ZaltaVex;
using jaltatro.CourseSub;
using jaltatro.CourseSub.DeviceTest.DeviceUserControl;
using jaltatro.Entity;
using jaltatro.Entity.Com;
using jaltatro.Help;
using jaltatro.HelpWindows;
using ElreVio;
using LorvoTix.CommonControl;
using LorvoTix.CommonInfo;
using LorvoTix.CourseSub;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.HelpWindows;
using SelveVia;
using HyPenAssis;
using log4net;
using Microsoft.Win32;
using MoonPdfLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        //开始智能定位
        public void OpenHypenAiLocate()
        {
            // Smart locate is refused while an image, video or slide whiteboard is shown. It is
            // also refused at PDF size 3, with a prompt asking for 1:1 mode.
            if (ucImg.Visibility == System.Windows.Visibility.Visible || ucVideo.Visibility == System.Windows.Visibility.Visible
                || ucWhiteBoardSl.Visibility == System.Windows.Visibility.Visible)
            {
                jaltatro.CommonWindow.EvnevexMessageBox.ShowOk("目前智能定位仅支持在PPT和文档中使用", this, true);
                return;
            }
            if (App.currentPdfSize == 3)
            {
                jaltatro.CommonWindow.EvnevexMessageBox.ShowOk("请在 1:1 模式下进行智能定位", this, true);
                return;
            }

            // The tool popup is closed and the assist session ended before the AI border is shown;
            // aiSet is moved to Top -5000, far above the visible area.
            popTool.IsOpen = false;
            //智投屏智能定位点
            HyPenAssis.HyPenAssis.OverSetPoint();

            aiSet.Top = -5000;
            aiSet.ShowAiBorder();

            try
            {
                // The PDF is scrolled to the top and ScrollHeightTop reset, so the visible band
                // measured below starts at the page top.
                ucPDF.srcPdf.ScrollToVerticalOffset(0);
                ScrollHeightTop = 0;
                HyPenAssis.HyPenAssis.ChangeType = "wrapai";

                if (ucImg.Visibility == System.Windows.Visibility.Visible)
                {
                    HyPenAssis.HyPenAssis.imgWidth = System.Convert.ToInt32(ucImg.Width * App.dpiScale);
                    HyPenAssis.HyPenAssis.imgHeight = System.Convert.ToInt32(ucImg.Height * App.dpiScale);
                }
                else if (ucPDF.Visibility == System.Windows.Visibility.Visible)
                {

                    // Sizes are WPF device-independent units times App.dpiScale, which gives
                    // physical pixels: 800 units at a scale of 1.25 becomes 1000.
                    HyPenAssis.HyPenAssis.imgWidth = System.Convert.ToInt32(ucPDF.imgPdf.ActualWidth * App.dpiScale);
                    HyPenAssis.HyPenAssis.imgHeight = System.Convert.ToInt32(ucPDF.srcPdf.ActualHeight * App.dpiScale);

                    // View-area values are fractions of the full page image. With a 900-unit
                    // viewport over a 3000-unit image and ScrollHeightTop at 0, top is 0 and
                    // bottom 0.3.
                    HyPenAssis.HyPenAssis.ViewAreaBottom = (ucPDF.srcPdf.ActualHeight + ScrollHeightTop) / ucPDF.imgPdf.Height;
                    HyPenAssis.HyPenAssis.ViewAreaTop = ScrollHeightTop / ucPDF.imgPdf.Height;
                    HyPenAssis.HyPenAssis.SignViewAreaBottom = HyPenAssis.HyPenAssis.ViewAreaBottom;
                    HyPenAssis.HyPenAssis.SignViewAreaTop = HyPenAssis.HyPenAssis.ViewAreaTop;

                    // PDF size 2 selects AiType "one", which later passes the page's own image
                    // file to CreateCanvasPic; every other size uses "two".
                    if (App.currentPdfSize == 2)
                    {
                        HyPenAssis.HyPenAssis.AiType = "one";
                    }
                    else
                    {
                        HyPenAssis.HyPenAssis.AiType = "two";
                    }

                    // The origin takes X from the page image and Y from the scroll viewer, giving
                    // the top-left corner of the part of the page that is visible.
                    Point pp = new Point(0, 0);
                    var pdfScrollWindowPoint = ucPDF.imgPdf.PointToScreen(pp);
                    var pdfImgScrollWindowPoint = ucPDF.srcPdf.PointToScreen(pp);
                    pdfScrollWindowPoint.Y = pdfImgScrollWindowPoint.Y;

                    // Screen positions are shifted by the smallest working-area Left and Top over
                    // all monitors, so they count from the top-left of the combined desktop. With
                    // a monitor at Left -1920, a point at X 100 becomes 2020.
                    HyPenAssis.HyPenAssis.p0 = new System.Drawing.Point()
                    {
                        X = (int)pdfScrollWindowPoint.X - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Left),
                        Y = (int)pdfScrollWindowPoint.Y - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Top)
                    };
                    // The horizontal visible fraction uses ScrollWidthLeft, which, unlike the
                    // vertical offset, is not reset above.
                    HyPenAssis.HyPenAssis.ViewAreaLeftBottom = (ucPDF.srcPdf.ActualWidth + ScrollWidthLeft) / ucPDF.imgPdf.Width;
                    HyPenAssis.HyPenAssis.ViewAreaLeft = ScrollWidthLeft / ucPDF.imgPdf.Width;

                }
                else if (ucVideo.Visibility == System.Windows.Visibility.Visible)
                {
                    HyPenAssis.HyPenAssis.imgWidth = System.Convert.ToInt32(ucVideo.Width * App.dpiScale);
                    HyPenAssis.HyPenAssis.imgHeight = System.Convert.ToInt32(ucVideo.Height * App.dpiScale);
                }
                else if (ucWhiteBoardSl.Visibility == System.Windows.Visibility.Visible)
                {
                    HyPenAssis.HyPenAssis.imgWidth = System.Convert.ToInt32(ucWhiteBoardSl.Width * App.dpiScale);
                    HyPenAssis.HyPenAssis.imgHeight = System.Convert.ToInt32(ucWhiteBoardSl.Height * App.dpiScale);
                }
                else
                {
                    // Fallback when no course control is visible: the whole gdPlay area is the
                    // target and is treated as fully visible, so the view band runs from 0 to 1.
                    ScrollHeightTop = 0;
                    Point pp = new Point(0, 0);
                    var gdPlayWindowPoint = gdPlay.PointToScreen(pp);
                    System.Drawing.Point p = new System.Drawing.Point()
                    {
                        X = (int)gdPlayWindowPoint.X - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Left),
                        Y = (int)gdPlayWindowPoint.Y - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Top)
                    };
                    HyPenAssis.HyPenAssis.width = System.Convert.ToInt32(gdPlay.ActualWidth * App.dpiScale);
                    HyPenAssis.HyPenAssis.height = System.Convert.ToInt32(gdPlay.ActualHeight * App.dpiScale);
                    HyPenAssis.HyPenAssis.p0 = p;
                    HyPenAssis.HyPenAssis.imgWidth = System.Convert.ToInt32(gdPlay.Width * App.dpiScale);
                    HyPenAssis.HyPenAssis.imgHeight = System.Convert.ToInt32(gdPlay.Height * App.dpiScale);
                    HyPenAssis.HyPenAssis.ViewAreaBottom = 1;
                    HyPenAssis.HyPenAssis.ViewAreaTop = 0;
                }

                // The image origin and the Sign view band are copied from whichever branch ran, so
                // they always match the values just computed.
                HyPenAssis.HyPenAssis.imgLeft = HyPenAssis.HyPenAssis.p0.X;
                HyPenAssis.HyPenAssis.imgTop = HyPenAssis.HyPenAssis.p0.Y;
                HyPenAssis.HyPenAssis.SignViewAreaTop = HyPenAssis.HyPenAssis.ViewAreaTop;
                HyPenAssis.HyPenAssis.SignViewAreaBottom = HyPenAssis.HyPenAssis.ViewAreaBottom;

                // The scale is computed after the measurements above and before CreateCanvasPic,
                // so HyPenAssis holds the current page scale when the points are built.
                Create_AiPicSize();
                int iCount = 0;

                // Only AiType "one" with a visible PDF passes the page image path; every other
                // case passes null.
                if (HyPenAssis.HyPenAssis.AiType == "one")
                {
                    if (ucPDF.Visibility == System.Windows.Visibility.Visible)
                    {
                        iCount = HyPenAssis.HyPenAssis.CreateCanvasPic(ucPDF.currentPage.ImagePath);
                    }
                    else
                    {
                        iCount = HyPenAssis.HyPenAssis.CreateCanvasPic(null);
                    }
                }
                else
                {
                    iCount = HyPenAssis.HyPenAssis.CreateCanvasPic(null);
                }
                logger.Info(String.Format("智能定位：AiType={0}, count={1}", HyPenAssis.HyPenAssis.AiType, iCount));
                // Result codes: 0 means no points were found, 1 to 3 gives a warning about too few
                // points, and -2 means a screenshot error. Any other value, four or more or a
                // different negative number, clears HasAILocate without a message.
                if (iCount == 0)
                {
                    string str = "无法找到辅助定位点，请尝切换或滚动课件内容，\n 使较多的文字显示在可视区域内。";
                    jaltatro.CommonWindow.EvnevexMessageBox.ShowDialog(str, "提示", MessageBoxButton.OK, this);
                }
                else if (iCount > 0 && iCount < 4)
                {
                    string str = "目前定位点个数为 " + iCount + " ，定位点偏少。\n如果定位偏差过多，请使较多的文字显示在可视区域内重新定位。";
                    jaltatro.CommonWindow.EvnevexMessageBox.ShowDialog(str, "提示", MessageBoxButton.OK, this);
                }
                else if (iCount == -2)
                {
                    jaltatro.CommonWindow.EvnevexMessageBox.ShowOk("截图时发生错误，无法生成定位点，请稍后重试！", "错误", this, true);
                }
                else
                {
                    HyPenAssis.HyPenAssis.HasAILocate = false;
                }
            }
            catch (Exception e)
            {
                // Any exception during measuring or point creation ends in an error box and a log
                // entry instead of leaving the window mid-locate.
                string str = "智能定位错误，请重试！";
                jaltatro.CommonWindow.EvnevexMessageBox.ShowOk(str, "错误", this, true);
                logger.Error("开始智能定位错误" + e.Message, e);
            }
        }

        /// <summary>
        /// Renders the PDF page image at 96 dpi into canvasImg.png in the TEMP folder;
        /// FileMode.Create overwrites any earlier file.
        /// </summary>
        private void Create_NewPic()
        {
            string strPath = System.Environment.GetEnvironmentVariable("TEMP");
            string filePath = strPath + Path.DirectorySeparatorChar + "canvasImg.png";

            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)ucPDF.imgPdf.Width, (int)ucPDF.imgPdf.Height, 96d, 96d, PixelFormats.Pbgra32);
            bmp.Render(ucPDF.imgPdf);

            PngBitmapEncoder p = new PngBitmapEncoder();
            p.Frames.Add(BitmapFrame.Create(bmp));
            p.Save(fs);
            fs.Close();
            }
        }


        private void Create_AiPicSize()
        {
            // Computes the displayed page width divided by the bitmap width in units. A 2000-pixel
            // image at dpiScale 1.25 is 1600 units, so an 800-wide display gives 0.5. OnLoad
            // caching reads the file fully at EndInit. Nothing changes when no page image is set.
            if (ucPDF.currentPage != null && !string.IsNullOrEmpty(ucPDF.currentPage.ImagePath))
            {
                BitmapImage sourceImage = new BitmapImage();
                sourceImage.BeginInit();
                sourceImage.CacheOption = BitmapCacheOption.OnLoad;
                sourceImage.UriSource = new Uri(ucPDF.currentPage.ImagePath);
                sourceImage.EndInit();
                double imgWidth = sourceImage.PixelWidth;
                App.scalSize = ucPDF.imgPdf.ActualWidth / (imgWidth / App.dpiScale) * (1d);

                HyPenAssis.HyPenAssis.scalSize = App.scalSize;
            }
        }

        //设置摄像头画质
        private void SetCamCap_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only opens the quality popup; the choice is applied in SetCamCapOk_Click.
                popCam.IsOpen = true;
            }
            catch (Exception ex)
            {
                logger.Error("SetCamCap_Click:" + ex.Message, ex);
            }
        }
        private void popCam_Closed(object sender, EventArgs e)
        {
        }

        //设置摄像头画质确认
        private void SetCamCapOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popCam.IsOpen = false;
                Button button = sender as Button;
                // The button Tag selects the capture value: liuchang gives 240, biaoqing 360 and
                // gaoqing 640, and only the matching marker stays visible. An unknown tag leaves
                // CurrentCameraCap unchanged, and that value is still stored below.
                if (button.Tag.ToString().Equals("liuchang"))
                {
                    CurrentCameraCap = 240;
                    liuchang.Visibility = Visibility.Visible;
                    biaoqing.Visibility = Visibility.Collapsed;
                    gaoqing.Visibility = Visibility.Collapsed;
                }
                else if (button.Tag.ToString().Equals("biaoqing"))
                {
                    CurrentCameraCap = 360;
                    liuchang.Visibility = Visibility.Collapsed;
                    biaoqing.Visibility = Visibility.Visible;
                    gaoqing.Visibility = Visibility.Collapsed;
                }
                else if (button.Tag.ToString().Equals("gaoqing"))
                {
                    CurrentCameraCap = 640;
                    liuchang.Visibility = Visibility.Collapsed;
                    biaoqing.Visibility = Visibility.Collapsed;
                    gaoqing.Visibility = Visibility.Visible;
                }
                // The value is stored in InteractiveInfo before the restart below runs.
                InteractiveInfo.CurrentCameraCap = CurrentCameraCap;
                if (!string.IsNullOrEmpty(InteractiveInfo.CurrentCamera))
                {
                    // A camera is restarted only when one is selected, it is open, isRightCamera
                    // holds and the open button is showing. CameraIsOpen is cleared before
                    // StopCamera, and OpenCameraAndPush then starts the camera again.
                    if (InteractiveInfo.CameraIsOpen && isRightCamera && btnCameraOpen.Visibility == System.Windows.Visibility.Visible)
                    {
                        InteractiveInfo.CameraIsOpen = false;
                        InteractiveInfo.EvnevexCatureApi.StopCamera();
                        camera.OpenCameraAndPush(null, InteractiveInfo.CurrentCamera, false, false);
                    }
                }
                LimitButtonClick(biaoqing, liuchang, gaoqing);
            }
            catch (Exception ex)
            {
                logger.Error("SetCamCapOk_Click:" + ex.Message, ex);
            }
        }

        //智能定位指引窗体关闭
        private void SetHypenWindow_Closed(object sender, EventArgs e)
        {
            if (setHypenWindow.isClose && setHypenWindow.errType != -3)
            {
            }
        }

        /// <summary>
        /// 重新获取扬声器设备
        /// </summary>
        private void RefreshDevices4Speaker()
        {
            // Each refresh replaces the whole cached list with a fresh read from the capture API;
            // the three refresh methods differ only in the device kind.
            SpeakerList = InteractiveInfo.EvnevexCatureApi.GetSpeakerList();
        }

        /// <summary>
        /// 重新获取麦克风设备
        /// </summary>
        private void RefreshDevices4Microphone()
        {
            MicrophoneList = InteractiveInfo.EvnevexCatureApi.GetMicrophoneList();
        }

        /// <summary>
        /// 重新获取摄像头设备
        /// </summary>
        private void RefreshDevices4Camera()
        {
            CameraList = InteractiveInfo.EvnevexCatureApi.GetCameraList();
        }

        /// <summary>
        /// 设备检测
        /// </summary>
        private void DeviceCheck()
        {
            try
            {
                // Load runs before any handler is attached. Handlers are added with +=, so a
                // second call to DeviceCheck would attach each one again.
                InteractiveInfo.EvnevexCatureApi.Load();
                InteractiveInfo.EvnevexCatureApi.MicValum
        += new EvnevexCaptureApi.TMicValume(EvnevexCatureApi_MicValum);
                InteractiveInfo.EvnevexCatureApi.IsConnectionCamera
+= new EvnevexCaptureApi.TIsConnectMic(EvnevexCatureApi_IsConnectionCamera);
                InteractiveInfo.EvnevexCatureApi.IsConnectionMic
+= new EvnevexCaptureApi.TIsConnectMic(EvnevexCatureApi_IsConnectionMic);
                InteractiveInfo.EvnevexCatureApi.IsConnectionSpk
+= new EvnevexCaptureApi.TIsConnectMic(EvnevexCatureApi_IsConnectionSpk);
                InteractiveInfo.EvnevexCatureApi.OpenFailCamera
            += new EvnevexCaptureApi.TOpenFailCamera(EvnevexCatureApi_OpenFailCamera);
                InteractiveInfo.EvnevexCatureApi.OnDefaultDeviceChanged
                    += new EvnevexCaptureApi.DefaultDeviceChangedHandler(EvnevexCatureApi_OnDefaultDeviceChanged);
                InteractiveInfo.EvnevexCatureApi.OnPushStreamBreak
                    += new EvnevexCaptureApi.OnPushStreamBreakHandler(EvnevexCatureApi_OnPushStreamBreak);
                InteractiveInfo.EvnevexCatureApi.OnMicCaptureChanged
                += new EvnevexCaptureApi.OnMicCaptureChangedHandler(EvnevexCatureApi_OnMicCaptureChanged);
                InteractiveInfo.EvnevexCatureApi.OnSpkCaptureChanged
                    += new EvnevexCaptureApi.OnSpkCaptureChangedHandler(EvnevexCatureApi_OnSpkCaptureChanged);
                InteractiveInfo.EvnevexCatureApi.OnCameraCaptureErrorReturn
            += new EvnevexCaptureApi.OnCameraCaptureErrorReturnHandler(EvnevexCatureApi_OnCameraCaptureErrorReturn);
                InteractiveInfo.EvnevexCatureApi.OnPushStreamThreadReturnError
 += new EvnevexCaptureApi.OnPushStreamThreadReturnErrorHandler(EvnevexCatureApi_OnPushStreamThreadReturnError);
                // The volume and repair events are reached through the SpeakerSet type itself
                // rather than the capture API instance.
                SpeakerSet.SetSpkV += new SpeakerSet.TSetSpkV(SpeakerSet_SetSpkV);
                SpeakerSet.OnSpeakerRepaired += new SpeakerSet.OnSpeakerRepairedHandler(SpeakerSet_OnSpeakerRepaired);
                // The three lists are filled here, before their counts decide the button states
                // and the values reported below.
                RefreshDevices4Camera();
                RefreshDevices4Microphone();
                RefreshDevices4Speaker();
                // micInt and camInt stay 0 unless a device of that kind is found, and are sent to
                // the server at the end.
                int micInt = 0;
                int camInt = 0;

                bool isAutoCheck = InteractiveInfo.Settings.OtherSettings.IsAutoCheck;
                // A missing mic disables the mic button. The restart prompt is skipped when
                // automatic checking is on, and a missing speaker only prompts, under the same
                // rule.
                if (MicrophoneList == null || MicrophoneList.Count == 0)
                {
                    this.btnMic.IsE = false;
                    if (!isAutoCheck)
                    {
                        DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
                       {
                           EvnevexMessageBox.ShowDialog($"打开麦克风失败，请重启空中课堂{App.AppParams.TeacherName}端", this);
                       }), null);
                    }
                }
                else
                {
                    btnMic.IsE = true;
                    micInt = 1;
                }
                if (SpeakerList == null || SpeakerList.Count == 0)
                {
                    if (!isAutoCheck)
                    {
                        DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
                       {
                           EvnevexMessageBox.ShowDialog($"打开扬声器失败，请重启空中课堂{App.AppParams.TeacherName}端", this);
                       }), null);
                    }
                }
                // With a camera present the close button is shown and enabled, so the camera
                // starts in the off state; without one the close button is shown but disabled.
                if (CameraList == null || CameraList.Count == 0)
                {
                    btnCameraOpen.IsEnabled = false;
                    btnCameraOpen.Visibility = Visibility.Collapsed;
                    btnCameraClose.Visibility = System.Windows.Visibility.Visible;
                    btnCameraClose.IsEnabled = false;
                }
                else
                {
                    camInt = 1;
                    btnCameraOpen.IsEnabled = true;
                    btnCameraOpen.Visibility = Visibility.Collapsed;
                    btnCameraClose.Visibility = Visibility.Visible;
                    btnCameraClose.IsEnabled = true;
                }

                //检测结果发送消息   
                Task.Run(async () =>
                {
                    // Reported on a pool thread without waiting for the result; a failed call is
                    // only logged.
                    var res = await messageApiHelper.DeviceInfo(camInt, micInt);
                    if (!res) { logger.Info("硬件信息消息接口调用失败"); }

                });

            }
            catch (Exception ex)
            {
                logger.Error("DeviceCheck:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 摄像头打开失败处理
        /// </summary>
        private async void EvnevexCatureApi_OpenFailCamera(bool isFail)
        {
            // Acts only while capture was in progress. The warning appears only if cameras are
            // known. The camera is then closed, the open and push flags reset, the server told the
            // camera is off, and the buttons redrawn.
            if (isCameraCapturing)
            {
                try
                {

                    if (CameraList.Count > 0)
                    {
                        EvnevexMessageBox.ShowDialog("打开失败，你的摄像头可能被其他应用程序占用，或不具有摄像头使用权限，请检查", this);
                    }
                    camera.CloseCameraAndPush(true, false);
                    InteractiveInfo.CameraIsOpen = false;
                    isCameraCapturing = false;
                    isCameraPushing = false;

                    var res = await messageApiHelper.UpdateCameraStatus4Msg(false);
                    if (!res) { logger.Info("关闭摄像头：消息接口调用失败"); }
                    InitializationCameraUI();
                }
                catch (Exception e)
                {
                    logger.Error("EvnevexCatureApi_OpenFailCamera" + e.Message, e);
                }

            }
        }

        /// <summary>
        /// 扬声器设备检测
        /// </summary>
        /// <param name="isConnect"></param>
        private void EvnevexCatureApi_IsConnectionSpk(bool isConnect, string spk)
        {
            // On plug-in the list is refreshed. With no current speaker the new device is adopted;
            // otherwise the system default from GetDefaultAudioDeviceSafe(0) is taken if it
            // differs. Output is restarted only during class, and toasts are skipped on the test
            // tab.
            if (isConnect)
            {
                RefreshDevices4Speaker();
                if (string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                {
                    InteractiveInfo.CurrentSpeaker = spk;
                    if (InteractiveInfo.IsStartClass && !string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                        InteractiveInfo.EvnevexCatureApi.StartSpk(InteractiveInfo.CurrentSpeaker);
                    if (!InteractiveInfo.IsTestTab)
                    {
                        ShowToast("扬声器设备插入，已切换到默认设备", "information");
                    }
                }
                else
                {
                    var Dafault = InteractiveInfo.EvnevexCatureApi.GetDefaultAudioDeviceSafe(0);
                    if (!string.IsNullOrEmpty(Dafault) && Dafault != InteractiveInfo.CurrentSpeaker)
                    {
                        InteractiveInfo.CurrentSpeaker = Dafault;
                        if (InteractiveInfo.IsStartClass && !string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                            InteractiveInfo.EvnevexCatureApi.StartSpk(InteractiveInfo.CurrentSpeaker);
                        if (!InteractiveInfo.IsTestTab)
                        {
                            ShowToast("扬声器设备插入，已切换到默认设备", "information");
                        }
                    }

                }
            }
            else
            {
                // On unplug the device is removed from the cached list. An empty list clears the
                // current speaker and stops output in class; otherwise the first remaining speaker
                // replaces the current one only if the current one was removed.
                var item = SpeakerList.FindIndex(m => m.Key == spk);
                if (item >= 0)
                {
                    SpeakerList.RemoveAt(item);
                }
                if (SpeakerList.Count == 0)
                {
                    InteractiveInfo.CurrentSpeaker = null;
                    if (InteractiveInfo.IsStartClass)
                    {
                        //停止扬声器
                        InteractiveInfo.EvnevexCatureApi.StopSpk();
                    }
                    if (!InteractiveInfo.IsTestTab)
                    {
                        ShowToast("扬声器设备已全部拔出", "information");
                    }
                }
                else
                {
                    if (InteractiveInfo.CurrentSpeaker == spk)
                    {
                        InteractiveInfo.CurrentSpeaker = SpeakerList[0].Key;
                        //启动
                        if (InteractiveInfo.IsStartClass && !string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                            InteractiveInfo.EvnevexCatureApi.StartSpk(InteractiveInfo.CurrentSpeaker);
                        if (!InteractiveInfo.IsTestTab)
                        {
                            ShowToast("扬声器设备插入，已切换到默认设备", "information");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 麦克风设备检测
        /// </summary>
        /// <param name="isConnect"></param>
        private async void EvnevexCatureApi_IsConnectionMic(bool isConnect, string mic)
        {
            // Plug-in handling is sent to the dispatcher because InitializationMic changes the mic
            // button. The new mic is adopted only when none is current; otherwise the user is just
            // told a device arrived.
            if (isConnect)
            {
                RefreshDevices4Microphone();

                DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
                {
                    if (string.IsNullOrEmpty(InteractiveInfo.CurrentMicrophone))
                    {
                        InteractiveInfo.CurrentMicrophone = mic;
                        InitializationMic();
                        if (!InteractiveInfo.IsTestTab)
                        {
                            ShowToast("当前麦克风切换到新插入的设备", "information");
                        }
                    }
                    else
                    {
                        if (!InteractiveInfo.IsTestTab)
                        {
                            ShowToast("插入新的麦克风设备", "information");
                        }
                    }
                }), null);
            }
            else
            {
                // Unplugging a mic that is not current only drops it from the list. For the
                // current mic, an empty list clears it and, in class, tells the server the mic is
                // off; otherwise the first remaining mic takes over. The button state is then
                // rebuilt on the dispatcher.
                var item = MicrophoneList.FindIndex(m => m.Key == mic);
                if (item >= 0)
                {
                    MicrophoneList.RemoveAt(item);
                }
                if (mic.Equals(InteractiveInfo.CurrentMicrophone))
                {
                    if (MicrophoneList == null || MicrophoneList.Count == 0)
                    {
                        InteractiveInfo.CurrentMicrophone = null;

                        if (!InteractiveInfo.IsTestTab)
                        {
                            ShowToast("麦克风设备拔出", "information");
                        }
                        if (InteractiveInfo.IsStartClass)
                        {// 上课，麦克风拔出
                            var res = await messageApiHelper.UpdateMicStatus4Msg(false);
                            if (!res) { logger.Info("关闭麦克风：接口调用失败"); }
                        }
                    }
                    else
                    {
                        if (!InteractiveInfo.IsTestTab)
                        {
                            ShowToast("麦克风设备拔出，已切换到默认设备", "information");
                        }
                        InteractiveInfo.CurrentMicrophone = MicrophoneList[0].Key;
                    }
                    DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
                    {
                        InitializationMic();
                    }), null);
                }
            }
        }

        /// <summary>
        /// 麦克风初始化
        /// </summary>
        private async void InitializationMic()
        {
            // With no mic the button is shown closed and disabled, and no server call is made.
            if (MicrophoneList == null || MicrophoneList.Count == 0)
            {
                logger.Info("麦克风为空 btnMic.IsClose = true; btnMic.IsE = false;");
                btnMic.IsClose = true;
                btnMic.IsE = false;

            }
            else
            {
                logger.Info("麦克风不为空 btnMic.IsE = true;");
                btnMic.IsE = true;
                // In class the mic is opened: the server is told first, StartMic runs after that
                // call returns, and MicrophoneIsOpen is then set.
                if (InteractiveInfo.IsStartClass)
                {
                    logger.Info("麦克风不为空 btnMic.IsE = true;  btnMic.IsClose = false;");
                    btnMic.IsClose = false;
                    var res = await messageApiHelper.UpdateMicStatus4Msg(true);
                    if (!res) { logger.Info("打开麦克风调用消息接口失败"); }
                    InteractiveInfo.EvnevexCatureApi.StartMic(InteractiveInfo.CurrentMicrophone);
                    InteractiveInfo.MicrophoneIsOpen = true;
                }
                else
                {
                    // Outside class the mic stays closed, and the server is told so before StopMic
                    // runs.
                    logger.Info("麦克风不为空 btnMic.IsE = true;   btnMic.IsClose = true;");
                    btnMic.IsClose = true;    //关闭

                    var res = await messageApiHelper.UpdateMicStatus4Msg(false);
                    if (!res) { logger.Info("关闭麦克风调用消息接口失败"); }

                    InteractiveInfo.EvnevexCatureApi.StopMic();


                }
            }
        }

        private void InitializationCameraUI()
        {
            // With no camera the close button is shown disabled, together with the not-installed
            // tip.
            if (CameraList == null || CameraList.Count == 0)
            {
                btnCameraOpen.Visibility = Visibility.Collapsed;
                btnCameraClose.IsEnabled = false;
                btnCameraClose.Visibility = System.Windows.Visibility.Visible;
                camera.gdCameraTips.Visibility = Visibility.Visible;
                camera.lblTips.Text = "未安装摄像头";
                camera.imgTip.Visibility = Visibility.Collapsed;
            }
            else
            {
                // When isRightCamera is false the buttons are left as they are. Otherwise the open
                // button shows while capturing, which is also the condition SetCamCapOk_Click
                // checks before restarting. When not capturing, the closed tip and the close
                // button are shown.
                if (isRightCamera)
                {
                    if (isCameraCapturing)
                    {
                        camera.gdCameraTips.Visibility = System.Windows.Visibility.Collapsed;
                        btnCameraClose.Visibility = System.Windows.Visibility.Collapsed;
                        btnCameraOpen.IsEnabled = true;
                        btnCameraOpen.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        camera.gdCameraTips.Visibility = System.Windows.Visibility.Visible;
                        camera.imgTip.Visibility = System.Windows.Visibility.Visible;
                        camera.lblTips.Text = "已关闭摄像头";
                        btnCameraClose.Visibility = Visibility.Visible;
                        btnCameraClose.IsEnabled = true;
                        btnCameraOpen.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
