/*
 * Manages the course-resource list shown in a popup: the shared InteractiveInfo.CourseList, its
 * first entry acting as an add button, and each resource's download, upload, selection and
 * deletion. GetLoadCourse fills the list from the room service and starts background downloads. If
 * no course arrives, it creates a default whiteboard. btnAddCourse_Click adds local files or
 * whiteboards and registers them remotely through the two SaveRemote methods, which swap the
 * temporary LocalId for the server id. Selection and deletion always pass through
 * SelectCourseRes4UI and DoDeleteCourseRes, which keep the single IsSelect flag and CurrentCourse
 * in step and raise OnSelectCourseRes and OnDeleteCourseRes for the host window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using jaltatro;
using System.IO;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using jaltatro.ThemeDictionary;
using LorvoTix.Common;
using LorvoTix.CommonWindow;
using LorvoTix.Entity.Room;
using LorvoTix.Service;
using LorvoTix.CommonInfo;
using jaltatro.CommonWindow;
using jaltatro.Help;
using jaltatro.Common;
using jaltatro.Help.Upload;
using System.Collections.Generic;
using System.Threading;
using jaltatro.Entity.Com;
using jaltatro.Entity;
using System.Windows.Media;

namespace LorvoTix.CourseSub
{
    /// <summary>
    /// AddPopupControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddPopupControl : UserControl
    {
        /// <summary>
        /// Logger shared by every method here; failures in background tasks and event handlers are
        /// logged rather than rethrown.
        /// </summary>
        private ILog logger = LogManager.GetLogger("AddPopupControl");

        /// <summary>
        /// Used only to show the duplicate-file notice when the user adds a file that is already in
        /// the list.
        /// </summary>
        ToastHelp toast = new ToastHelp();

        /// <summary>
        /// Raised by SelectCourseRes4UI with the new selection, the previously selected entry (null
        /// if none) and whether the entry was just created.
        /// </summary>
        public event SelectCourseResHandler OnSelectCourseRes;

        /// <summary>
        /// Raised by DeleteCourseRes4UI before the entry leaves the list, so handlers can still see
        /// it.
        /// </summary>
        public event DeleteCourseResHandler OnDeleteCourseRes;

        /// <summary>
        /// Raised with a server id after a remote add or delete succeeds, so listeners can react to
        /// the change by id.
        /// </summary>
        public event ChangeCourseByIdHandler ChangeCourseById;

        public delegate void ChangeCourseByIdHandler(int courseId);

        /// <summary>
        /// Service used for listing, adding and deleting course resources on the server.
        /// </summary>
        private RoomService service = new RoomService(null);

        public delegate void UpdateCourse(int operation);

        public delegate void SelectCourseResHandler(CourseRes currRes, CourseRes prevRes, bool isNew);

        public delegate void DeleteCourseResHandler(CourseRes delRes, CourseRes currRes);

        /// <summary>
        /// Resets the shared list on every construction, so any entries left from an earlier
        /// instance are dropped.
        /// </summary>
        public AddPopupControl()
        {
            InitializeComponent();
            // The wheel handler is attached in Loaded rather than here, because the list's visual
            // tree is only available once the control is loaded.
            Loaded += AddPopup_Loaded;
            if (InteractiveInfo.CourseList == null) InteractiveInfo.CourseList = new ObservableCollection<CourseRes>();
            InteractiveInfo.CourseList.Clear();
            // The ListBox binds directly to the shared collection, so every Add or Remove below
            // updates the UI at once. The collection must therefore be changed on the UI thread.
            lstCourse.ItemsSource = InteractiveInfo.CourseList;

            // Placeholder entry with LocalId "0" that renders as the add button. The click, load
            // and delete code skips it by that id, and it is counted in the list's Count.
            CourseRes res = new CourseRes();
            res.LocalId = "0";
            res.fileName = "新增";
            res.resType = null;
            InteractiveInfo.CourseList.Add(res);
        }

        

        void AddPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered with handledEventsToo true, so the handler still runs after the inner
            // ScrollViewer has marked the wheel event handled.
            lstCourse.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(list_MouseWheel), true);
        }

        /// <summary>
        /// Merges the server's course list into the shared list, skipping entries already present,
        /// then selects the first real course. isSelectFirst is not read by this method.
        /// </summary>
        public async void GetLoadCourse(bool isSelectFirst=true)
        {
            try
            {
                Boolean isHave = false;
                // Awaited on the calling thread's context, so the collection changes after this
                // point happen on the UI thread when the call starts there.
                var data = await service.GetCourseResList();
                if (data != null && data.code == 1)
                {
                    if (data.data != null && data.data.Count > 0)
                    {
                        isHave = true;
                        foreach (var res in data.data)
                        {
                            // An entry counts as present when its server id matches, or when its
                            // LocalId equals that id as text. This catches entries whose LocalId
                            // was already replaced by the server id after a remote save.
                            var count = InteractiveInfo.CourseList.Count(c => res.id == c.id || res.id.ToString() == c.LocalId);
                            if (count == 0)
                            {
                                res.LocalId = res.id.ToString();
                                res.IsSelect = false;
                                res.IsDelete = false;
                                InteractiveInfo.CourseList.Add(res);
                                // Any type other than whiteboard has a file on the server and
                                // starts as Downloading. A whiteboard needs no file, and its
                                // address is set to its name.
                                if (!"Whiteboard".Equals(res.resType))
                                {
                                    res.Handle = (int)CourseResHandleType.Downloading;
                                    if (!string.IsNullOrEmpty(res.path))
                                    {
                                        // Example: the list holds only the add button, and this
                                        // course has just been added, so Count is 2. That course
                                        // is then auto-selected once its download finishes.
                                        var needSelect = InteractiveInfo.CourseList.Count == 2; //第一个是增加按钮，加两个说明只有一个课件
                                        DownloadCourseResFile(res, needSelect);
                                    }
                                }
                                else//不需下载
                                {
                                    res.Handle = (int)CourseResHandleType.NotNeedHandle;
                                    res.address = res.fileName;
                                }
                            }
                        }
                        // Recomputed after the merge, so new default whiteboards get names
                        // numbered after the ones already loaded.
                        App.WhiteBoardCount = InteractiveInfo.CourseList.Count(q => q.resType == "Whiteboard");
                        //默认显示第一个课件
                        var first = InteractiveInfo.CourseList.First(r => r.LocalId != "0");
                        if (first != null && first.Handle != (int)CourseResHandleType.Downloading)
                            SelectCourseRes4UI(first, false);
                    }
                }
                
                // Falls back to a default whiteboard when the server returned nothing usable, or
                // when only the add button remains in the list.
                if (!isHave || InteractiveInfo.CourseList.Count <=1) LoadDefaultWhiteboard();
            }
            catch (Exception ex)
            {
                logger.Error("GetLoadCourse:" + ex.Message, ex);
                // A failed load also ends with a default whiteboard, so the list never stays empty
                // apart from the add button.
                LoadDefaultWhiteboard();
            }
        }
        //辅导老师刷新加载会议室信息相应中
        public async void TeacherGetAssisLoadCourse(int courseId)
        {
            try
            {
                var data = await service.GetCourseResList();
                if (data != null && data.code == 1)
                {
                    if (data.data != null && data.data.Count > 0)
                    {
                        foreach (var res in data.data)
                        {
                            if (res.id == courseId)
                            {
                                CourseRes resTemp = new CourseRes();
                                resTemp = res;
                                resTemp.LocalId = res.id.ToString();
                                resTemp.resType = res.resType;
                                resTemp.IsSelect = false;
                                resTemp.IsDelete = false;
                                InteractiveInfo.CourseList.Add(resTemp);
                                if (!"Whiteboard".Equals(resTemp.resType))
                                {
                                    resTemp.Handle = (int)CourseResHandleType.Downloading;
                                    if (!string.IsNullOrEmpty(resTemp.path))
                                    {
                                        DownloadCourseResFile(resTemp, false);
                                    }
                                }
                                else//不需下载
                                {
                                    resTemp.Handle = (int)CourseResHandleType.NotNeedHandle;
                                    resTemp.address = resTemp.fileName;
                                }
                            }
                        }
                        // Same whiteboard count as in GetLoadCourse, kept in step after the new
                        // entry is added.
                        App.WhiteBoardCount = InteractiveInfo.CourseList.Where(q => q.resType == "Whiteboard").ToList().Count;
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error("GetLoadCourse:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 开启线程下载文件
        /// </summary>
        /// <param name="res">要下载的课件</param>
        /// <param name="needSelect"></param>
        private void DownloadCourseResFile(CourseRes res, bool needSelect)
        {
            // Runs on a thread-pool thread. All changes to the resource's bound properties are
            // sent back to the UI dispatcher.
            Task task = Task.Run(() =>
            {
                try
                {
                    string result = null;
                    int count = 0;
                    // Synchronous Invoke, so the uploading flag is visible in the UI before the
                    // first download attempt starts.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        res.isUploading = true;
                    }));
                    // count runs 0, 1, 2, so there are at most three attempts. After each failure
                    // the thread waits one second before trying again.
                    while (count <= 2)
                    {
                        result = HttpUploadDown.DownLoadFile(App.serverUrl, App.roomId, res.path);
                        if (!string.IsNullOrEmpty(result)) { break; }

                        count += 1;
                        logger.Error(string.Format("下载课件({0})失败:count={1}",res.path,count));
                        Thread.Sleep(1000);
                    }
                    if (!string.IsNullOrEmpty(result))
                    {
                        // On success, the local path becomes the address and Handle is cleared. An
                        // image also uses its downloaded file as its cover.
                        Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            try
                            {
                                res.Handle = (int)CourseResHandleType.NotNeedHandle;
                                res.address = result;
                                res.isUploading = false;//doc ppt下载完成后kissService不知道大小设置手动设置成显示no
                                if ("Image" == res.resType) res.cover = (res.address);
                                // Selection is done here on the UI thread, after the address is
                                // known, which is why GetLoadCourse skips entries that are still
                                // downloading.
                                if (needSelect) SelectCourseRes4UI(res, false);
                            }
                            catch (Exception se)
                            {
                                logger.Error("DownCourse after download Error:" + se.Message, se);
                            }
                        }), "下载课件完成");
                    }
                    else
                    {
                        logger.Error("多次下载课件(" + res.path + ")失败");
                        Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            try
                            {
                                // After three failed attempts the entry is marked Error and has no
                                // address, so it stays in the list but cannot be shown.
                                res.Handle = (int)CourseResHandleType.Error;
                                res.address = null;
                                res.isUploading = false;//doc ppt下载完成后kissService不知道大小设置手动设置成显示no
                            }
                            catch (Exception se)
                            {
                                logger.Error("DownCourse after download Error:" + se.Message, se);
                            }
                        }), null);
                    }
                    // Cleared inside the task when the work ends; the outer method stores the task
                    // once Task.Run returns.
                    res.DownloadTask = null;
                }
                catch (Exception e)
                {
                    logger.Error("下载课件失败, ptah=" + res.path + "," + e.Message, e);
                }
            });
            res.DownloadTask = task;
        }

        /// <summary>
        /// 保存课件信息至远端
        /// 用本地ID关联，已防网络延时造成多个相同课件添加
        /// resType=Whiteboard时用
        /// </summary>
        /// <param name="res"></param>
        private void SaveRemoteCourseRes(CourseRes res)
        {
            var task = Task.Run(async () =>
            {
                // A whiteboard has no file, so an empty path is sent. The name falls back to
                // address when fileName is empty.
                res.path = "";
                var fileName = string.IsNullOrEmpty(res.fileName) ? res.address : res.fileName;
                var data = await service.AddCourseRes(res.resType, fileName, res.path, null, 0);
                //创建线程，在远端创建课件成功后修改本地ID和各个事件
                if (data != null)
                {
                    if (data.code == 1)
                    {
                        // The server returns the new id in data; LocalId is then set to the same
                        // text, which is what GetLoadCourse's duplicate check matches against.
                        res.id = Convert.ToInt32(data.data);
                        res.LocalId = res.id.ToString();
                        App.Current.Dispatcher.BeginInvokeLogged(new Action(() =>
                        {
                            res.Handle = (int)CourseResHandleType.NotNeedHandle;
                            ChangeCourseById?.Invoke(res.id);
                        }), null);
                    }
                }
                else
                {
                    // Logged only when no response arrives; a response with a code other than 1
                    // leaves the entry in WaitingUpload with no log.
                    logger.Error("SaveRemoteCourseRes:" + res.LocalId + "," + res.fileName + "绑定失败");
                }

                res.UploadTask = null;
            });
            res.UploadTask = task;
        }
        /// <summary>
        /// Uploads the local copy at changeAddress, then registers the uploaded path with the
        /// server. On success it takes the server id the same way SaveRemoteCourseRes does.
        /// </summary>
        private void SaveRemoteCourseResWithUploadFile(CourseRes res)
        {
            var task = Task.Run(async () =>
            {
                int count = 0;
                UploadFileEntity uploadData=null;
                // At most two upload attempts, with no wait between them, and a retry only when
                // the result is null.
                while (count<2)
                {
                    uploadData = HttpUploadDown.UploadFile(App.serverUrl, App.appKey, App.partnerId, res.changeAddress, App.roomId, App.AppParams.JoinCode);
                    if (uploadData != null) { break; }
                    count++;
                }
                
                if (uploadData != null && uploadData.code==1)
                {
                    res.path = uploadData.data;
                    // Example: address "C:\docs\a.pdf" gives fileName "a.pdf" and fileType ".pdf".
                    // The size is taken from the copy, not from the original file.
                    var fileName = res.address.Substring(res.address.LastIndexOf("\\") + 1, res.address.Length - res.address.LastIndexOf("\\") - 1);//截取最后斜杠到末尾部分
                    var fileType = res.address.Substring(res.address.LastIndexOf("."));
                    var fileSize = new FileInfo(res.changeAddress).Length;
                    var data = await service.AddCourseRes( res.resType, fileName, res.path, fileType, fileSize);
                    //创建线程，在远端创建课件成功后修改本地ID和各个事件
                    if (data != null)
                    {
                        if (data.code == 1)
                        {
                            res.id = Convert.ToInt32(data.data);
                            res.LocalId = res.id.ToString();
                            App.Current.Dispatcher.BeginInvokeLogged(new Action(() =>
                            {
                                res.Handle = (int)CourseResHandleType.NotNeedHandle;
                                ChangeCourseById?.Invoke(res.id);
                            }), null);
                        }
                    }
                    else
                    {
                        logger.Error("SaveRemoteCourseResWithUploadFile:" + res.LocalId + "," + res.fileName + "绑定失败");
                    }
                }
                else
                {
                    logger.Error("上传课件文件失败");
                }
                
                res.UploadTask = null;
            });
            res.UploadTask = task;
        }

        /// <summary>
        /// Deletes by server id and returns whether the server reported success. Handle is reset
        /// either way, and ChangeCourseById fires only on success.
        /// </summary>
        private async Task<bool> DeleteRemoteCourseRes(CourseRes res)
        {
            bool isDel = true;
            int delId = res.id;
            var data = await service.DeleteCourseRes(delId);
            if (data == null || data.code != 1)
            {
                logger.Error("DeleteCourseRes:" + res.LocalId + "," + res.fileName + "删除失败！");
                isDel = false;
            }
            else {
                logger.Info("删除课件成功发消息id:" + delId);
                ChangeCourseById?.Invoke(delId);
            }
            res.Handle = (int)CourseResHandleType.NotNeedHandle;

            return isDel;
        }

        /// <summary>
        /// Adds a whiteboard with temporary LocalId "1", registers it remotely and selects it as
        /// new.
        /// </summary>
        private void LoadDefaultWhiteboard()
        {
            try
            {
                CourseRes res = new CourseRes();
                res.LocalId = "1";
                // Incremented before naming, so with two whiteboards already counted the name ends
                // in 3. The address keeps only that suffix, "3".
                App.WhiteBoardCount++;
                res.resType = "Whiteboard";
                res.fileName = "白板" +App.WhiteBoardCount;
                res.address = res.fileName.Replace("白板","");
                res.Handle = (int)CourseResHandleType.WaitingUpload;
                InteractiveInfo.CourseList.Add(res);

                SaveRemoteCourseRes(res);

                SelectCourseRes4UI(res, true);
            }
            catch (Exception ex)
            {
                logger.Error("LoadDefaultWhiteboard Error:" + ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Clicks on the add-button entry are ignored. Clicking the current course does nothing,
        /// except for audio, which is selected again and so raises OnSelectCourseRes again.
        /// </summary>
        private void bdCourse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border currBorder = sender as Border;
                CourseRes res = currBorder.Tag as CourseRes;
                if (!res.LocalId.Equals("0"))
                {
                    if (InteractiveInfo.CurrentCourse == null || !res.LocalId.Equals(InteractiveInfo.CurrentCourse.LocalId) || res.resType.Equals("Audio"))
                        SelectCourseRes4UI(res, false);
                }
            }
            catch (Exception ex)
            {
                logger.Error("bdCourse_MouseLeftButtonUp:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 点击➕号后添加课件弹出框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddCourse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first argument tells the dialog whether the current user is an assistant.
                AddWindow add = new AddWindow(App.userRole==(int)UserRole.Assistant, false);
                add.Owner = App.Current.MainWindow;
                var result = add.ShowDialog();
                if (!result.HasValue || result.Value != true)
                {
                    return;
                }
                string filePath = add.FilePath;
                string resType = add.ResType;
                logger.Info("打开课件文件：" + filePath + ", resType=" + resType);

                CRC crc = new CRC();
                // Finds an existing entry with the same content by comparing CRC32 checksums. Only
                // entries whose address is a file that exists on disk are compared.
                var exist = InteractiveInfo.CourseList.ToList().Find(
                    cc => !string.IsNullOrEmpty(cc.address) && File.Exists(cc.address) && File.Exists(filePath)  && crc.getCRC32(cc.address) == crc.getCRC32(filePath));
                if (exist!=null && !string.IsNullOrEmpty(exist.LocalId))
                {
                    Action show = () =>
                    {
                        toast.ShowToast("information", "已有相同的课件！");
                    };
                    Dispatcher.BeginInvokeLogged(show, "showToast");
                    // A duplicate is not added again; it is only selected, if not already
                    // selected.
                    if (!exist.IsSelect) SelectCourseRes4UI(exist, false);
                }
                else
                {
                    // Count includes the add button, so 10 real courses plus the button make 11
                    // and block the add. With 9 real courses the add goes ahead, giving 10.
                    if (InteractiveInfo.CourseList.Count > 10)
                    {
                        EvnevexMessageBox.ShowOk("最多只能添加10个课件！", Window.GetWindow(this), true);
                        return;
                    }
                    CourseRes res = new CourseRes();
                    res.resType = resType;
                    res.address = filePath;
                    // Temporary LocalId made from the type and a GUID. A successful remote save
                    // replaces it with the server id.
                    res.LocalId = resType + Guid.NewGuid().ToString();
                    res.id = 0;
                    // Destination for a private copy of the file: the room's folder under
                    // SAVE_PATH, a GUID as the name and the original extension. That copy is what
                    // gets uploaded.
                    res.changeAddress = TeacherConst.SAVE_PATH+ App.roomId+ "/"+Guid.NewGuid()+ System.IO.Path.GetExtension(filePath);;
                    if (resType.Equals("Whiteboard"))
                    {
                        // For a whiteboard the dialog's FilePath holds the display name, not a
                        // path. The address keeps that name without the whiteboard prefix, as
                        // LoadDefaultWhiteboard does.
                        res.fileName = filePath;
                        res.address= filePath.Replace("白板", "");
                    }
                    else
                    {
                        res.fileName = System.IO.Path.GetFileName(filePath);
                    }
                    if (resType == "Image")
                    {
                        res.cover = (filePath);
                    }
                    // Video and audio are neither copied nor uploaded, so they count as handled at
                    // once.
                    if ("Video".Equals(resType) || "Audio".Equals(resType)) res.Handle = (int)CourseResHandleType.NotNeedHandle;
                    else
                    {
                        res.Handle = (int)CourseResHandleType.WaitingUpload;
                        if (!"Whiteboard".Equals(res.resType))
                        {
                            // The copy is made before the upload task starts, because
                            // SaveRemoteCourseResWithUploadFile reads changeAddress.
                            HttpUploadDown.CopyFile(res.address, res.changeAddress);
                        }
                        if ("Whiteboard" == res.resType)
                        {
                            SaveRemoteCourseRes(res);
                        }
                        else if (res.resType == "Image" || res.resType == "PDF" || res.resType == "PPT")
                        {
                            SaveRemoteCourseResWithUploadFile(res);
                        }
                    }
                    // Added and selected right away while the remote save runs in the background.
                    // The entry keeps WaitingUpload until that save succeeds.
                    InteractiveInfo.CourseList.Add(res);
                    SelectCourseRes4UI(res,true);
                }
                
            }
            catch (Exception ex)
            {
                logger.Error("btnAddCourse_Click:" + ex.Message,ex);
            }
        }

        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The two branches differ only in the host window type that owns the popup.
                if (App.Current.MainWindow is HomePageWindow)
                {
                    var currWindow = App.Current.MainWindow as HomePageWindow;

                    // Keeps the popup open while the modal confirmation has focus, then restores
                    // normal closing.
                    currWindow.popCourse.StaysOpen = true;
                    var result = EvnevexMessageBox.ShowDialog("确定要删除该课件吗？", "提示", MessageBoxButton.OKCancel, Window.GetWindow(this));
                    currWindow.popCourse.StaysOpen = false;

                    if (result == MessageBoxResult.OK)
                    {
                        var delRes = (sender as EvnevexToolCommonButton).Tag as CourseRes;
                        if ("Whiteboard" == delRes.resType)
                        {
                            // The first whiteboard in the list is the default one, and it can
                            // never be deleted. It is matched by LocalId or by server id.
                            var defWhite = InteractiveInfo.CourseList.First(q => q.resType == "Whiteboard");
                            if ((defWhite != null && defWhite.LocalId == delRes.LocalId) || defWhite.id == delRes.id )
                            {
                                EvnevexMessageBox.ShowOk("不能删除默认白板！", Window.GetWindow(this), true);
                                return;
                            }
                        }
                        //不是视频或音频，删除云端数据，防止删除时长
                        if (delRes.resType != "Audio" && delRes.resType != "Video")
                        {
                            // Removal from the list happens only after the server confirms the
                            // delete; on failure the user is asked to try again and the entry
                            // stays.
                            var isDel = await DeleteRemoteCourseRes(delRes);
                            if (!isDel)
                            {
                                EvnevexMessageBox.ShowOk("删除云端课件失败，请重试", Window.GetWindow(this), true);
                                return;
                            }
                        }
                        DoDeleteCourseRes(delRes);
                    }
                }
                else
                {
                    // Any main window that is not the home page is taken to be the assistant
                    // window.
                    var currWindow = App.Current.MainWindow as AssistantWindow;

                    currWindow.popCourse.StaysOpen = true;
                    var result = EvnevexMessageBox.ShowDialog("确定要删除该课件吗？", "提示", MessageBoxButton.OKCancel, Window.GetWindow(this));
                    currWindow.popCourse.StaysOpen = false;

                    if (result == MessageBoxResult.OK)
                    {
                        var delRes = (sender as EvnevexToolCommonButton).Tag as CourseRes;
                        if ("Whiteboard" == delRes.resType)
                        {
                            var defWhite = InteractiveInfo.CourseList.First(q => q.resType == "Whiteboard");
                            if ((defWhite != null && defWhite.LocalId == delRes.LocalId)||defWhite.id == delRes.id)
                            {
                                EvnevexMessageBox.ShowOk("不能删除默认白板！", Window.GetWindow(this), true);
                                return;
                            }

                        }
                        //不是视频或音频，删除云端数据，防止删除时长
                        if (delRes.resType != "Audio" && delRes.resType != "Video")
                        {
                            var isDel = await DeleteRemoteCourseRes(delRes);
                            if (!isDel)
                            {
                                EvnevexMessageBox.ShowOk("删除云端课件失败，请重试", Window.GetWindow(this), true);
                                return;
                            }
                        }
                        DoDeleteCourseRes(delRes);
                    }
                }

                
            }
            catch (Exception ex)
            {
                logger.Error("btnAddCourse_Click:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Turns vertical wheel input into horizontal scrolling of the list.
        /// </summary>
        private void list_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ItemsControl scrollViewer = (ItemsControl)sender;
            var scroll = FindVisualChild<ScrollViewer>(scrollViewer);

            if (scroll != null)
            {
                int offset = e.Delta;
                // Wheel down (negative delta) scrolls one line right; wheel up scrolls one line
                // left.
                if (offset < 0)
                {
                    scroll.LineRight();
                }
                if (offset > 0)
                {
                    scroll.LineLeft();
                }
                // Keeps the vertical offset at the top, so the wheel only ever moves the list
                // sideways.
                scroll.ScrollToTop();
            }
        }

        //这是为了取到ScrollViewer 
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth-first search that checks each child before going into it, returning the first
            // match or null when none is found.
            if (obj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                    if (child != null && child is T)
                        return (T)child;

                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }
        /// <summary>
        /// 删除课件
        /// </summary>
        /// <param name="delRes"></param>
        public void DoDeleteCourseRes(CourseRes delRes)
        {
            // The selected entry is found before removal; the last match is taken, though
            // selection keeps at most one flag set.
            var prevRes = InteractiveInfo.CourseList.ToList().FindLast(w => w.IsSelect==true);
            bool isDelCurr = prevRes != null && prevRes.LocalId == delRes.LocalId;

            // The delete notice goes out while the entry is still in the list, with the entry that
            // was selected.
            DeleteCourseRes4UI(delRes, prevRes);
            InteractiveInfo.CourseList.Remove(delRes);

            if (isDelCurr)
            {
                InteractiveInfo.CurrentCourse = null;
            }

            //删除默认选择一个课件
            if (isDelCurr)
            {
                // After the current course is deleted, the first whiteboard is selected. When none
                // is left, nothing is selected and CurrentCourse stays null.
                var firstRes = InteractiveInfo.CourseList.FirstOrDefault(q => q.resType=="Whiteboard");
                if (firstRes != null && !String.IsNullOrEmpty(firstRes.LocalId))
                    SelectCourseRes4UI(firstRes, false);
            }
        }
        //删除课件通知在列表界面中也被调用，所以重新写一个方法
        public async void DoDeleteCourseResAndOnline(CourseRes delRes)
        {
            //不是视频或音频，删除云端数据，防止删除时长
            if (delRes.resType != "Audio" && delRes.resType != "Video")
            {
                var isDel = await DeleteRemoteCourseRes(delRes);
                if (!isDel)
                {
                    EvnevexMessageBox.ShowOk("删除云端课件失败，请重试", Window.GetWindow(this), true);
                    return;
                }
            }
            DoDeleteCourseRes(delRes);
        }

        /// <summary>
        /// 选中课件通知相应
        /// </summary>
        /// <param name="res"></param>
        /// <param name="isNew"></param>
        private void SelectCourseRes4UI(CourseRes res, bool isNew)
        {
            // The previous selection is read before the flags are cleared, so handlers get both
            // the old and new entries.
            var prevRes = InteractiveInfo.CourseList.ToList().Find(w => w.IsSelect == true);
            // Clears every flag so that at most one entry is selected; ToList gives a copy that
            // ForEach can walk.
            InteractiveInfo.CourseList.ToList().ForEach(w => { w.IsSelect = false; });
            res.IsSelect = true;
            // CurrentCourse is set before the event fires, so handlers already see the new course.
            InteractiveInfo.CurrentCourse = res;

            OnSelectCourseRes?.Invoke(res, prevRes, isNew);
        }

        /// <summary>
        /// 删除课件通知相应
        /// </summary>
        /// <param name="delRes"></param>
        /// <param name="currRes"></param>
        private void DeleteCourseRes4UI(CourseRes delRes, CourseRes currRes)
        {
            // Only raises the event; removing the entry from the list is left to
            // DoDeleteCourseRes.
            OnDeleteCourseRes?.Invoke(delRes, currRes);
        }
    }
}
