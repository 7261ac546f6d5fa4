/*
 * Drives the class window's interactive controls: camera and microphone toggles, roll call, two
 * spreadsheet exports, and the muted and online user lists shown in chatArea. The camera and
 * microphone handlers change local capture and the visible buttons first, then await
 * messageApiHelper to report the new state; a false result is only logged. Both exports show a
 * save dialog, pick a free file name, build a URL signed with an MD5 of App.appKey plus a
 * millisecond timestamp, and download through DownLoadFile. The user-list methods map service
 * responses into OnlineUserEntity lists, which the Init and Check methods push into chatArea while
 * holding ChatAreaTabControl's static lockers.
 */
using jaltatro.ThemeDictionary;
using jaltatro.Common.Md5;
using LorvoTix.Entity;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using log4net;
using System.IO;
using jaltatro;
using System.Threading.Tasks;
using LorvoTix.CommonWindow;
using jaltatro.Entity.Room;
using jaltatro.Common;
using jaltatro.Help;
using System.Windows.Media.Animation;
using LorvoTix.Views;
using jaltatro.Entity;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonControl;
using jaltatro.Entity.CommonParams;
using jaltatro.CourseSub;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using jaltatro.HelpWindows;
using System.Drawing;
using System.Windows.Media.Effects;
using System.Web;
using Brushes = System.Windows.Media.Brushes;
using FontFamily = System.Windows.Media.FontFamily;
using DrawingPoint = System.Windows.Point;
using Size = System.Windows.Size;
using MediaPoint = System.Windows.Point;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using CamHelper = jaltatro.CourseSub.CameraView;

namespace LorvoTix 
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        /// <summary>
        /// Toggles the teacher camera. The clicked button's Tag picks the branch: "open" closes the
        /// camera and shows btnCameraClose, any other Tag reopens it and shows btnCameraOpen.
        /// isRightCamera picks between two strategies. The right-camera path stops and restarts the
        /// push and shows or hides cameraPanelWindow in split-two mode. The other path only toggles
        /// CloseCamWhenPushStaticBmp and sets isSwitchLeftClose. Each branch ends by passing the
        /// newly visible button to LimitButtonClick.
        /// </summary>
        private async void btnCamera_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast result is dereferenced through Tag without a check, so the handler
                // needs an EvnevexToolCommonButton sender with a non-null Tag; anything else
                // throws and ends up in the catch below.
                EvnevexToolCommonButton controlButton = sender as EvnevexToolCommonButton;

                // No camera change is made before class starts; the user gets a toast and nothing
                // else happens.
                if (!LorvoTix.CommonInfo.InteractiveInfo.IsStartClass)
                {
                    ShowToast("请先点击上课按钮", "information");
                    return;
                }

                if (isRightCamera)
                {
                    logger.Info("btnCamera_Click: isRightCamera=true, " + controlButton.Tag.ToString());
                    if (controlButton.Tag.ToString().Equals("open"))
                    {
                        // 学生看到的视频流是关闭的 再点击复位视频流大小
                        if (LorvoTix.CommonInfo.InteractiveInfo.IsStartClass && isScreenModeSplitTwo)
                        {
                            cameraPanelWindow.HideWindow();
                        }
                        // The right-camera close clears isSwitchLeftClose, so a later reopen
                        // through SwitchCameraPush4Stream passes false for that flag.
                        camera.CloseCameraAndPush(true, false);
                        isSwitchLeftClose = false;
                        logger.Info("CloseCameraAndPush End");
                        // In all four branches, the argument to CloseCamWhenPushStaticBmp matches
                        // the camera's new state: false after a close and true after an open.
                        camera.CloseCamWhenPushStaticBmp(false);
                        btnCameraOpen.Visibility = Visibility.Hidden;
                        btnCameraClose.Visibility = Visibility.Visible;

                        // The await runs after the local camera and buttons have already switched.
                        // If the message call reports failure, the local state is kept and only a
                        // log line records the mismatch.
                        bool ret = await messageApiHelper.UpdateCameraStatus4Msg(false);
                        if(!ret)
                        {
                            logger.Info("关闭摄像头：消息接口调用失败");
                        }

                        LimitButtonClick(btnCameraClose);
                    }
                    else
                    {
                        // 学生看到是视频流是打开的 再点击调整视频流大小
                        if (LorvoTix.CommonInfo.InteractiveInfo.IsStartClass && isScreenModeSplitTwo)
                        {
                            cameraPanelWindow.ShowWindow();
                        }
                        // Reopening on this path goes through SwitchCameraPush4Stream. That method
                        // restarts the push only when CameraIsPush is set; otherwise it just shows
                        // the local camera control.
                        SwitchCameraPush4Stream();
                        logger.Info("SwitchCameraPush4Stream End");
                        camera.CloseCamWhenPushStaticBmp(true);
                        btnCameraClose.Visibility = Visibility.Hidden;
                        btnCameraOpen.Visibility = Visibility.Visible;

                        bool ret = await messageApiHelper.UpdateCameraStatus4Msg(true);
                        if (!ret)
                        {
                            logger.Info("打开摄像头：消息接口调用失败");
                        }

                        LimitButtonClick(btnCameraOpen);
                    }
                }
                else
                {
                    // On this path, closing does not call CloseCameraAndPush. It only switches the
                    // static-bitmap flag and sets isSwitchLeftClose, which the next
                    // SwitchCameraPush4Stream call forwards to OpenCameraAndPush.
                    if (controlButton.Tag.ToString().Equals("open"))
                    {
                        camera.CloseCamWhenPushStaticBmp(false);
                        isSwitchLeftClose = true;
                        btnCameraOpen.Visibility = Visibility.Hidden;
                        btnCameraClose.Visibility = Visibility.Visible;

                        bool ret = await messageApiHelper.UpdateCameraStatus4Msg(false);
                        if (!ret)
                        {
                            logger.Info("关闭摄像头：消息接口调用失败");
                        }

                        LimitButtonClick(btnCameraClose);
                    }
                    else
                    {

                        // Reopens with a null URL and both flags false, unlike
                        // SwitchCameraPush4Stream, which passes CameraUrl and isSwitchLeftClose.
                        camera.OpenCameraAndPush(null, LorvoTix.CommonInfo.InteractiveInfo.CurrentCamera, false, false);
                        camera.CloseCamWhenPushStaticBmp(true);
                        btnCameraClose.Visibility = Visibility.Hidden;
                        btnCameraOpen.Visibility = Visibility.Visible;

                        bool ret = await messageApiHelper.UpdateCameraStatus4Msg(true);
                        if (!ret)
                        {
                            logger.Info("打开摄像头：消息接口调用失败");
                        }

                        LimitButtonClick(btnCameraOpen);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("btnCamera_Click:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Restarts the camera push after a right-camera reopen. When CameraIsPush is false it
        /// shows the local camera control through ShowUcCamera and returns before any push is
        /// attempted. Exceptions from reopening are logged and not rethrown, so the caller goes on
        /// to update its buttons and report the camera as open.
        /// </summary>
        private void SwitchCameraPush4Stream()
        {
            if (!LorvoTix.CommonInfo.InteractiveInfo.CameraIsPush)
            {
                ShowUcCamera();
                return;
            }
            try
            {
                jaltatro.Entity.CommonParams.StartCameraParams param = new StartCameraParams
                {
                    Watermark = CommonInfo.InteractiveInfo.CamWatermarkFilePath,
                    CamHor = CommonInfo.InteractiveInfo.CamHor,
                    CamVer = CommonInfo.InteractiveInfo.CamVer,
                    WatermarkCameraPostion = CommonInfo.InteractiveInfo.WatermarkCameraPostion
                };
                // The last argument is the current isSwitchLeftClose: true after a close on the
                // non-right path, false after a close on the right path.
                bool isOpenCamera = camera.OpenCameraAndPush(LorvoTix.CommonInfo.InteractiveInfo.CameraUrl, LorvoTix.CommonInfo.InteractiveInfo.CurrentCamera, true, isSwitchLeftClose);
            }
            catch (Exception ex)
            {
                logger.Error("重新启动摄像头Error" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Unchecks the course toggle however the popup closes, so the button never stays pressed
        /// with its popup gone.
        /// </summary>
        private void popCourse_Closed(object sender, EventArgs e)
        {
            this.btnCourse.IsChecked = false;
        }

        private void rbtnShape_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Marking the event handled keeps the MouseDown from bubbling to ancestor elements'
        /// handlers.
        /// </summary>
        private void ucCourse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 阻止事件冒泡
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Popup关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Expects the sender to be the Popup's direct Child, since a Popup is the logical
            // parent of its Child. Any other placement makes popu null, and the next line throws.
            FrameworkElement startElement = sender as FrameworkElement;
            Popup popu = startElement.Parent as Popup;
            popu.IsOpen = false;
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the screen-share toggle in step with its popup when the popup closes.
        /// </summary>
        private void popScreenShare_Closed(object sender, EventArgs e)
        {
            this.btnShareScreen.IsChecked = false;
        }

        /// <summary>
        /// Static change callback for a dependency property on HomePageWindow. The window is
        /// recovered from sender, and the new value is forwarded to the scroll viewer in
        /// drawWindow. A failure is logged through that window's logger.
        /// </summary>
        private static void SrcHorizontalOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            HomePageWindow homeWin = sender as HomePageWindow;
            try
            {
                homeWin.drawWindow.srcCav.ScrollToHorizontalOffset((double)e.NewValue);
            }
            catch (Exception ex)
            {
                homeWin.logger.Error("SrcHorizontalOffsetChanged:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Same forwarding as the horizontal callback, but the vertical offset is also passed to
        /// BoardScrLocaionChange, so board position logic follows every vertical scroll.
        /// </summary>
        private static void SrcVerticalOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            HomePageWindow homeWin = sender as HomePageWindow;
            try
            {
                homeWin.drawWindow.srcCav.ScrollToVerticalOffset((double)e.NewValue);
                homeWin.BoardScrLocaionChange((double)e.NewValue);
            }
            catch (Exception ex)
            {
                homeWin.logger.Error("SrcVerticalOffsetChanged:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Toggles the microphone. The device check runs before the class check, so a missing
        /// microphone is reported even before class starts. IsClose true means the microphone is
        /// currently off, so the click starts capture on CurrentMicrophone. After either branch,
        /// MicrophoneIsOpen and the status message both reflect the new state.
        /// </summary>
        private async void btnMic_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                LorvoTix.CommonControl.MicrophoneUserControl mic = sender as LorvoTix.CommonControl.MicrophoneUserControl;
                //没有可用麦克风
                if (!mic.IsE)
                {
                    ShowToast("没有可用麦克风！", "information");
                    return;
                }

                if (!LorvoTix.CommonInfo.InteractiveInfo.IsStartClass)
                {
                    ShowToast("请先点击上课按钮！", "information");
                    return;
                }

                if (mic.IsClose)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.EvnevexCatureApi.StartMic(LorvoTix.CommonInfo.InteractiveInfo.CurrentMicrophone);
                    LorvoTix.CommonInfo.InteractiveInfo.MicrophoneIsOpen = true;

                    bool ret = await messageApiHelper.UpdateMicStatus4Msg(true);
                    if (!ret)
                    {
                        logger.Info("打开麦克风调用消息接口失败");
                    }
                }
                else
                {
                    LorvoTix.CommonInfo.InteractiveInfo.EvnevexCatureApi.StopMic();
                    LorvoTix.CommonInfo.InteractiveInfo.MicrophoneIsOpen = false;

                    bool ret = await messageApiHelper.UpdateMicStatus4Msg(false);
                    if (!ret)
                    {
                        logger.Info("关闭麦克风调用消息接口失败");
                    }
                }
                // The control's state is flipped only after capture changes and the status await
                // returns. If StartMic or StopMic throws, the catch skips this line and IsClose
                // keeps its old value.
                mic.IsClose = !mic.IsClose;

                LimitButtonClick(mic);
            }
            catch (Exception ex)
            {
                logger.Error("btnMic_MouseLeftButtonUp:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Unchecks the course and screen-share toggles before opening the tool popup, so only one
        /// of the three toolbar toggles stays checked.
        /// </summary>
        private void btnTool_Click(object sender, RoutedEventArgs e)
        {
            this.btnShareScreen.IsChecked = false;
            this.btnCourse.IsChecked = false;
            this.btnTool.IsChecked = true;
            this.popTool.IsOpen = true;
        }

        /// <summary>
        /// Resyncs the tool toggle when its popup closes, including when a tool button closes it.
        /// </summary>
        private void popTool_Closed(object sender, EventArgs e)
        {
            this.btnTool.IsChecked = false;
        }

        /// <summary>
        /// Starts a roll call and shows its countdown window. A new roll call is requested only
        /// when checkTimeWindow is not showing its tip and isOne is still true. The window is shown
        /// on every click after class starts, even when the request fails or none is sent.
        /// </summary>
        private async void btnCheckStudent_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("点击点名按钮");
            this.popTool.IsOpen = false;
            if (!LorvoTix.CommonInfo.InteractiveInfo.IsStartClass)
            {
                ShowToast("请先点击上课", "information");
                return;
            }
            if (!checkTimeWindow.tipShow && checkTimeWindow.isOne)
            {
                // RollCall returns the roll-call id, and a negative value means the call failed.
                // The id is stored in App.checkInId, which BtnExportCheck_Click later puts in its
                // export URL. isOne is cleared so repeated clicks reopen the window instead of
                // starting another roll call.
                int n = await messageApiHelper.RollCall(true, App.userCode);
                if (n >= 0)
                {
                    App.checkInId = n;
                    checkTimeWindow.isOne = false;
                    checkTimeWindow.StartTime(10);
                }
                else
                {
                    logger.Info("点名调用消息接口失败");
                }
            }
            if (drawWindow != null && drawWindow.IsVisible)
            {
                // Making drawWindow the owner keeps the countdown window above the drawing window
                // while that window is visible.
                checkTimeWindow.Owner = drawWindow;
            }
            checkTimeWindow.Show();
        }

        /// <summary>
        /// Exports sign-in details for the last roll call. The server is asked first whether anyone
        /// signed in. With code 1 and data true, the user picks a file and the report for
        /// App.checkInId is downloaded. With data false, a toast says nobody signed in. Any other
        /// code, and any exception, is only logged.
        /// </summary>
        private async void BtnExportCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckCallEntity resCheck = await roomService.CheckCallInfo();
                logger.Info(JsonHelper.ToJson(resCheck));
                if (resCheck.code == 1)
                {
                    if (resCheck.data)
                    {
                        //导出
                        string localFilePath = "";
                        string fileNameExt = "";
                        string fileNameOnly = "";
                        string fileExt = "";
                        string path = "";
                        Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                        saveFileDialog.Title = "保存为";
                        saveFileDialog.Filter = "XLS,XLSX|*.xls;*.xlsx";
                        saveFileDialog.DefaultExt = "xls";
                        saveFileDialog.InitialDirectory = App.COURSEWARE_PATH;
                        if (!Directory.Exists(App.COURSEWARE_PATH))
                        {
                            Directory.CreateDirectory(App.COURSEWARE_PATH);
                        }
                        // The default name is the room name with ASCII and full-width question
                        // marks removed, then a label, then the current time to the minute.
                        saveFileDialog.FileName = App.roomName.Replace("?", "").Replace("？", "") + "签到明细" + DateTime.Now.ToString("yyyyMMddHHmm");
                        saveFileDialog.DefaultExt = "xls";
                        saveFileDialog.RestoreDirectory = true;
                        // Overwrite prompting is off because collisions are resolved below by
                        // numbering the file name.
                        saveFileDialog.OverwritePrompt = false;
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            localFilePath = saveFileDialog.FileName.ToString();
                            // fileNameOnly is the text before the first dot, and
                            // fileNameExt.Substring(fileNameOnly.Length) is everything from that
                            // dot on. Split('.')[1] needs at least one dot in the chosen name.
                            fileNameExt = localFilePath.Substring(localFilePath.LastIndexOf("\\") + 1);
                            fileNameOnly = fileNameExt.Split('.')[0];
                            fileExt = fileNameExt.Split('.')[1];
                            path = localFilePath.Substring(0, localFilePath.LastIndexOf("\\"));
                            //判断文件是否存在
                            int fileCount = 1;
                            // Appends (1), (2) and so on before the first dot until the name is
                            // free. For example, if "a.xls" exists it becomes "a(1).xls", and then
                            // "a(2).xls" if that exists too; "a.b.xls" would become "a(1).b.xls".
                            while (File.Exists(localFilePath))
                            {
                                localFilePath = path + "\\" + fileNameOnly + "(" + fileCount + ")" + fileNameExt.Substring(fileNameOnly.Length);
                                fileCount++;
                            }

                            #region  调用后台接口导出

                            #region  生成签名
                            // The timestamp is milliseconds since the Unix epoch in UTC. The sign
                            // is the MD5 of App.appKey followed by that number in decimal, and the
                            // same timestamp is sent in the query next to the sign.
                            System.DateTime startTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                            long timestamp = (long)(DateTime.UtcNow - startTime).TotalMilliseconds;
                            string plainText = App.appKey + timestamp;
                            string md5plainText = MD5.GetMd5String(plainText);
                            #endregion
                            // checkInId is a number and goes in unencoded; the other values are
                            // URL-encoded. joinCode is added only when it is set.
                            string url = App.serverUrl +
                                "/evnevex/live/api/room/report/export/checkIn?checkInId="
      + App.checkInId
      + "&sign="
      + HttpUtility.UrlEncode(md5plainText)
      + "&partnerId=" + HttpUtility.UrlEncode(App.partnerId)
      + "&timestamp=" + HttpUtility.UrlEncode(timestamp.ToString());

                            if(!string.IsNullOrEmpty(App.joinCode))
                            {
                                url += "&joinCode=" + HttpUtility.UrlEncode(App.joinCode);
                            }

                            // The download result is only logged. The logged URL is cut at '?', so
                            // the sign, partnerId and timestamp stay out of the log.
                            var isSusess = await DownLoadFile(url, localFilePath);
                            logger.Info($"导出点名下载结果：{isSusess}, url={url.Split('?')[0]}, filePath={localFilePath}");
                            #endregion
                        }
                    }
                    else//无人签到
                    {
                        // The toast is posted through the window's Dispatcher, and the
                        // DispatcherOperation is awaited before the handler returns.
                        await this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            toast.ShowToast("information", "无人签到");
                        }));
                    }
                }
                else
                {
                    logger.Error("查询签到返回false");
                }
            }
            catch(Exception ex)
            {
                logger.Error("查询签到:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Exports the attendance list for App.roomId using the same dialog, free-name numbering
        /// and signing as BtnExportCheck_Click. It does not check class state or ask the server
        /// first, and it closes the tool popup before the dialog opens.
        /// </summary>
        private async void btnCheckStudentExp_Click1(object sender, RoutedEventArgs e)
        {
            this.popTool.IsOpen = false;

            #region 调用后台接口导出

            //导出
            string localFilePath = "";
            string fileNameExt = "";
            string fileNameOnly = "";
            string fileExt = "";
            string path = "";
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = "保存为";
            saveFileDialog.Filter = "XLS,XLSX|*.xls;*.xlsx";
            saveFileDialog.DefaultExt = "xls";
            saveFileDialog.InitialDirectory = App.COURSEWARE_PATH;
            if (!Directory.Exists(App.COURSEWARE_PATH))
            {
                Directory.CreateDirectory(App.COURSEWARE_PATH);
            }
            // Same naming rule as the sign-in export, with a different label between room name and
            // time.
            saveFileDialog.FileName = App.roomName.Replace("?", "").Replace("？", "") + "到课名单" + DateTime.Now.ToString("yyyyMMddHHmm");
            saveFileDialog.DefaultExt = "xls";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.OverwritePrompt = false;
            if (saveFileDialog.ShowDialog() == true)
            {
                localFilePath = saveFileDialog.FileName.ToString();
                fileNameExt = localFilePath.Substring(localFilePath.LastIndexOf("\\") + 1);
                fileNameOnly = fileNameExt.Split('.')[0];
                fileExt = fileNameExt.Split('.')[1];
                path = localFilePath.Substring(0, localFilePath.LastIndexOf("\\"));
                //判断文件是否存在
                int fileCount = 1;
                while (File.Exists(localFilePath))
                {
                    localFilePath = path + "\\" + fileNameOnly + "(" + fileCount + ")" + fileNameExt.Substring(fileNameOnly.Length);
                    fileCount++;
                }

                #region  生成签名
                System.DateTime startTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long timestamp = (long)(DateTime.UtcNow - startTime).TotalMilliseconds;
                string plainText = App.appKey + timestamp;
                string md5plainText = MD5.GetMd5String(plainText);
                #endregion
                // Unlike the sign-in export, the room id is a string and is URL-encoded; joinCode
                // is still optional.
                string url = App.serverUrl + 
                    "/evnevex/live/api/room/export/turnover?roomId="
                    + HttpUtility.UrlEncode(App.roomId)
                    + "&sign="
                    + HttpUtility.UrlEncode(md5plainText)
                    + "&partnerId=" + HttpUtility.UrlEncode(App.partnerId)
                    + "&timestamp=" + HttpUtility.UrlEncode(timestamp.ToString());

                if (!string.IsNullOrEmpty(App.joinCode))
                {
                    url += "&joinCode=" + HttpUtility.UrlEncode(App.joinCode);
                }
                
                var isSusess = await DownLoadFile(url, localFilePath);
                logger.Info($"到课名单下载结果：{isSusess},url={url.Split('?')[0]}, filePath={localFilePath}");
            }
            #endregion

        }


        //获取已经禁言的学生
        private async Task<List<OnlineUserEntity>> GetBlackUserList()
        {
            try
            {
                BlackRoomOnlineUser bRoomOnlineUser = await roomService.GetBlackUserList();
                if (bRoomOnlineUser != null && bRoomOnlineUser.code == 1)
                {
                    if (bRoomOnlineUser.data != null)
                    {
                        List<OnlineUserEntity> lstUserOrderNew = new List<OnlineUserEntity>();
                        foreach (BlackUserOnline bRoomOline in bRoomOnlineUser.data)
                        {
                            OnlineUserEntity userNew = new OnlineUserEntity
                            {
                                userCode = bRoomOline.userCode,
                                userName = bRoomOline.userName,
                                userRole = Convert.ToInt32(bRoomOline.role),
                                deviceType = Convert.ToInt32(bRoomOline.endType),
                                isBlackUser = true,
                                isOnline = false,
                            };
                            string avatar = bRoomOline.avatar;
                            // The avatar is resolved by CommonHelper.GetAvatar from the raw avatar
                            // value together with the userCode.
                            userNew.avatar = CommonHelper.GetAvatar(avatar, userNew.userCode);
                            lstUserOrderNew.Add(userNew);
                        }
                        return lstUserOrderNew;
                    }
                    else
                    {
                        logger.Info("GetBlakUserList data is null");
                    }
                }
                else
                {
                    logger.Error("GetBlakUserList 失败");
                }

            }
            catch (Exception ex)
            {
                logger.Error("GetBlakUserList Error:" + ex.Message, ex);
            }
            return null;
        }

        /// <summary>
        /// Replaces chatArea's muted list while holding BlackUserListLocker, the same lock
        /// CheckGetOnlineUser takes while it walks that list.
        /// </summary>
        private void InitBlackUserList(List<OnlineUserEntity> lstBlackUser)
        {
            lock (ChatAreaTabControl.BlackUserListLocker)
            {
                chatArea.InitBlackUser(lstBlackUser);
            }
        }

        /// <summary>
        /// 检查刷新的禁言用户列表
        /// </summary>
        /// <param name="lstBlackUserNew"></param>
        private void CheckGetBlakUserList(List<OnlineUserEntity> lstBlackUserNew)
        {
            try
            {
                lock (ChatAreaTabControl.BlackUserListLocker)
                {
                    chatArea.InitBlackUser(lstBlackUserNew);
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetBlakUserList" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 获取在线学生
        /// </summary>
        /// <returns></returns>
        private async Task<List<OnlineUserEntity>> GetOnlineUserList()
        {
            try
            {
                RoomOnlineUser roomOnlineUser = await roomService.GetOnlineUser();
                if (roomOnlineUser == null)
                {
                    return null;
                }
                logger.Info("GetOnlineUser:" + JsonHelper.ToJson(roomOnlineUser));
                if (roomOnlineUser.code == 1)
                {
                    if (roomOnlineUser.data != null)
                    {
                        List<OnlineUserEntity> lstUserOrderNew = new List<OnlineUserEntity>();
                        foreach (UserOnline roomOline in roomOnlineUser.data)
                        {
                            OnlineUserEntity userNew = new OnlineUserEntity
                            {
                                userCode = roomOline.userCode,
                                userName = roomOline.userName,
                                userRole = Convert.ToInt32(roomOline.userRole),
                                deviceType = Convert.ToInt32(roomOline.deviceType),
                                isOnline = true
                            };
                            string avatar = roomOline.avatar;
                            userNew.avatar = CommonHelper.GetAvatar(avatar, userNew.userCode);
                            lstUserOrderNew.Add(userNew);
                        }
                        return lstUserOrderNew;
                    }
                    else
                    {
                        logger.Info("GetOnlineUser data is null");
                    }
                }
                else
                {
                    logger.Error("GetOnlineUser失败!" + roomOnlineUser.bizCode);
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetOnlineUser Error: " + ex.Message, ex);
            }
            return null;
        }

        /// <summary>
        /// 获取在线用户列表
        /// </summary>
        /// <returns></returns>
        private async Task<OnlineUserDataV2> GetOnlineUserListV2()
        {
            try
            {
                var searchName = chatArea.OnlineUserControl.SearchNameText;

                chatArea.OnlineUserControl.IsSeaching = true;

                RoomOnlineUserV2 roomOnlineUser = await roomService.GetOnlineUserV2(App.partnerId, App.roomId, searchName);
                // Reset right after the await so the searching state clears even when the response
                // is null; the catch resets it when the request throws.
                chatArea.OnlineUserControl.IsSeaching = false;
                if (roomOnlineUser == null)
                {
                    return null;
                }
                if (roomOnlineUser.code == 1)
                {
                    if (roomOnlineUser.data != null)
                    {
                        List<OnlineUserEntity> lstUserOrderNew = new List<OnlineUserEntity>();
                        if (roomOnlineUser.data.userList !=null)
                        {
                            foreach (UserOnline roomOline in roomOnlineUser.data.userList)
                            {
                                OnlineUserEntity user = new OnlineUserEntity
                                {
                                    userCode = roomOline.userCode,
                                    userName = roomOline.userName,
                                    userRole = Convert.ToInt32(roomOline.userRole),
                                    deviceType = Convert.ToInt32(roomOline.deviceType),
                                    isOnline = true
                                };
                                string avatar = roomOline.avatar;
                                user.avatar = CommonHelper.GetAvatar(avatar, user.userCode);
                                user.isChatBannd = false;
                                if(roomOline.flagForbidSpeak == 1)
                                {
                                    // A forbid-speak flag of 1 marks a user as banned only when
                                    // the raw role string is "20"; other roles with the flag stay
                                    // unbanned.
                                    if (roomOline.userRole == "20")
                                    {
                                        user.isChatBannd = true;
                                    }
                                }
                                // A user is marked as speaking when their userCode matches the
                                // speaking control's current user, so a refresh keeps that marker.
                                if ((chatArea.SpeakingControl.CurrentSpeakingUser != null) && (user.userCode == chatArea.SpeakingControl.CurrentSpeakingUser.userCode))
                                {
                                    user.isSpeaking = true;
                                }
                                lstUserOrderNew.Add(user);
                            }
                        }
                        else
                        {
                            logger.Info("GetOnlineUserListV2 data.userList is null");
                        }
                       
                        OnlineUserDataV2 userData = new OnlineUserDataV2
                        {
                            OnlineUserList = lstUserOrderNew,
                            UserCount = roomOnlineUser.data.userCount
                        };
                        return userData;
                    }
                    else
                    {
                        logger.Info("GetOnlineUserListV2 data is null");
                    }
                }
                else
                {
                    logger.Error("GetOnlineUserListV2失败: " + roomOnlineUser.bizCode);
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetOnlineUserListV2 Error:" + ex.Message, ex);
                chatArea.OnlineUserControl.IsSeaching = false;
            }
            return null;
        }

        /// <summary>
        /// Replaces chatArea's online list under OnlineUserListLocker. A null list is ignored and
        /// leaves the current list as it is, whereas CheckGetOnlineUser clears it on null.
        /// </summary>
        private void InitOnlineUserList(List<OnlineUserEntity> lstUser)
        {
            if (lstUser == null)
            {
                return;
            }
            lock (ChatAreaTabControl.OnlineUserListLocker)
            {
                chatArea.InitOnlineUser(lstUser, App.userCode);
            }
        }

        /// <summary>
        /// 检查刷新的在线列表
        /// </summary>
        /// <param name="lstUserNew"></param>
        private void CheckGetOnlineUser(List<OnlineUserEntity> lstUserNew, int userCount = -1)
        {
            try
            {
                if (lstUserNew == null || lstUserNew.Count == 0)
                {
                    lock (ChatAreaTabControl.OnlineUserListLocker)
                    {
                        //清空在线学生
                        chatArea.InitOnlineUser(null, "");
                    }
                }
                else
                {
                    lock (ChatAreaTabControl.OnlineUserListLocker)
                    {
                        //更新在线学生
                        foreach (OnlineUserEntity userNew in lstUserNew)
                        {
                            // Existing entries are matched by userCode and updated in place, so
                            // the UI objects are kept. isSpeaking is not copied from the new
                            // entry.
                            OnlineUserEntity user = chatArea.FindOnlineUserByCode(userNew.userCode);
                            if (user == null)
                            {
                                //新添加的
                                chatArea.AddOnlineUser(userNew, App.userCode);
                            }
                            else
                            {
                                //存在的刷新数据
                                user.userName = userNew.userName;
                                user.userRole = userNew.userRole;
                                user.deviceType = userNew.deviceType;
                                user.avatar = userNew.avatar;
                                user.isOnline = true;
                                user.isChatBannd = userNew.isChatBannd;
                            }
                        }
                        //删除离线的学生
                        List<string> lstNeedRemoveCode = new List<string>();
                        // Codes are collected first, so RemoveOnlineUser never runs while
                        // OnlineUserList is being enumerated.
                        foreach (OnlineUserEntity userOld in chatArea.OnlineUserList)
                        {
                            if (!userOld.isOnline)
                            {
                                //禁言用户退出，不需要更新
                                continue;
                            }
                            //如果老学生在新的列表中不存在就删除
                            int index = lstUserNew.FindIndex(u => u.userCode == userOld.userCode);
                            if (index < 0)
                            {
                                lstNeedRemoveCode.Add(userOld.userCode);
                            }
                        }
                        if (lstNeedRemoveCode.Count > 0)
                        {
                            foreach (string userCode in lstNeedRemoveCode)
                            {
                                chatArea.RemoveOnlineUser(userCode);
                            }

                        }
                        //更新在线列表
                        chatArea.RefreshOnlineUserListUI();
                    }
                    //刷新黑名单用户列表UI
                    lock (ChatAreaTabControl.BlackUserListLocker)
                    {
                        // The muted list is handled under its own lock, taken after the
                        // online-list lock has been released.
                        List<OnlineUserEntity> lstBlackUser = chatArea.BlackUserList;
                        foreach (OnlineUserEntity blackUser in lstBlackUser)
                        {
                            int index = lstUserNew.FindIndex(u => u.userCode == blackUser.userCode);
                            if (index >= 0)
                            {
                                //用户登录到教室，不应该再出现在黑名单列表中
                                chatArea.RemoveBlackUser(blackUser.userCode);
                            }
                        }
                    }
                }

                // Runs for both the empty and non-empty cases, so an empty result can still set
                // the count to 0.
                if (userCount >= 0)
                {
                    chatArea.SetOnlineUserCount(userCount);
                }
            }
            catch (Exception ex)
            {
                logger.Error("CheckGetOnlineUser Error: " + ex.Message, ex);
            }
        }
    }
}
