/*
 * Settings panel for local recording that shows the folder recordings are saved to and whether
 * recording starts automatically when class begins. Each change is written both to the app config
 * through ConfigHelper and to the LocalRecordSettings object passed in through InitParams.
 * InitParams must run before the control loads, because Loaded fills the UI from that object.
 * Loaded returns early when the object is missing or when TestTabWindow.IsMainTeacher is false.
 * The save folder comes from the static GetRecordFileSaveDir, which tries the settings object,
 * then config, then a drive search in FindRecordFileSaveDir, and creates the folder. The
 * open-folder button checks the displayed path and hands it to Explorer.
 */
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Help;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CourseSub.DeviceTest.DeviceUserControl
{
    /// <summary>
    /// LocalRecordSet.xaml 的交互逻辑
    /// </summary>
    public partial class LocalRecordSet : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger("LocalRecordSet");
        /// <summary>
        /// 录播文件的保存文件夹名
        /// </summary>
        public const string LOCAL_RECORD_DIR_NAME = "LiveRecordVideos";
        /// <summary>
        /// Settings object supplied by InitParams. The button and radio handlers update it in place
        /// alongside the config file, and each checks for null in case InitParams was never called.
        /// </summary>
        private LocalRecordSettings recordSettings;

        public LocalRecordSet()
        {
            this.InitializeComponent();

            // Filling the UI is deferred to Loaded, by which point InitParams is expected to have
            // supplied recordSettings.
            this.Loaded += LocalRecordSet_Loaded;
        }

        /// <summary>
        /// Shell interop used by ExplorerFile: ILCreateFromPathW builds an item ID list for a path,
        /// SHOpenFolderAndSelectItems opens its folder with the item selected, and ILFree releases
        /// the list.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern IntPtr ILCreateFromPathW(string pszPath);

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        static extern int SHOpenFolderAndSelectItems(IntPtr pidlList, uint cild, IntPtr children, uint dwFlags);

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        static extern void ILFree(IntPtr pidlList);


        /// <summary>
        /// 界面传入的初始化参数
        /// </summary>
        /// <param name="recordSettings"></param>
        public void InitParams(LocalRecordSettings recordSettings)
        {
            this.recordSettings = recordSettings;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LocalRecordSet_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the main teacher gets values filled in; for anyone else the path box and
                // radio buttons keep their XAML defaults.
                if (!TestTabWindow.IsMainTeacher)
                {
                    logger.Info($"LocalRecordSet_Loaded：TestTabWindow.IsMainTeacher=false");
                    return;
                }

                if (this.recordSettings == null)
                {
                    logger.Info($"LocalRecordSet_Loaded：this.recordSettings = null");
                    return;
                }

                // This call may create the folder, or save a discovered path to config, as a side
                // effect.
                string path = GetRecordFileSaveDir(this.recordSettings);
                this.txtPath.Text = path;

                bool isAutoRecord = this.recordSettings.IsLocalRecordAuto;
                if (isAutoRecord)
                {
                    //上课时自动开启录制
                    this.rbtnAutoRecordYes.IsChecked = true;
                }
                else
                {
                    //上课时不自动开启录制
                    this.rbtnAutoRecordNo.IsChecked = true;
                }
            }
            catch(Exception ex)
            {
                logger.Error($"LocalRecordSet_Loaded Error:" + ex.Message, ex);
            }
        }

        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fbd = new System.Windows.Forms.FolderBrowserDialog();
                fbd.Description = "选择录制文件存放文件夹";
                string path = this.txtPath.Text;
                // Preselects the displayed path only if it still exists, so the dialog opens
                // there.
                if (!String.IsNullOrEmpty(path) && System.IO.Directory.Exists(path))
                {
                    fbd.SelectedPath = path;
                }

                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string dir = fbd.SelectedPath;
                    // A valid choice is saved to config first, then shown and copied into
                    // recordSettings; a folder that no longer exists only produces a message.
                    if (System.IO.Directory.Exists(dir))
                    {
                        ConfigHelper.SaveAppSettinsItem("LocalRecordPath", dir);
                        this.txtPath.Text = dir;
                        if (this.recordSettings != null)
                        {
                            this.recordSettings.LocalRecordPath = dir;
                        }
                    }
                    else
                    {
                        EvnevexMessageBox.ShowOk("所选文件夹不存在", Window.GetWindow(this), true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Error($"BtnModify_Click Error:" + ex.Message, ex);
            }
        }

        private void BtnOpenDir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the text box rather than recordSettings, so it opens whatever path is
                // currently displayed.
                string path = txtPath.Text;
                if (string.IsNullOrEmpty(path))
                {
                    EvnevexMessageBox.ShowOk("保存路径不能为空", Window.GetWindow(this), true);
                    return;
                }
                if (!System.IO.Directory.Exists(path))
                {
                    EvnevexMessageBox.ShowOk("保存路径文件夹不存在", Window.GetWindow(this), true);
                    return;
                }
                this.ExplorerFile(path);
            }
            catch (System.Exception ex)
            {
                logger.Error($"BtnOpenDir_Click Error:" + ex.Message, ex);
            }
        }

        private void RbtnAutoRecordYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each radio button writes its own fixed string to config and mirrors it on
                // recordSettings; the two handlers are exact opposites.
                ConfigHelper.SaveAppSettinsItem("IsLocalRecordAuto", "true");
                if(this.recordSettings != null)
                {
                    this.recordSettings.IsLocalRecordAuto = true;
                }
            }
            catch (System.Exception ex)
            {
                logger.Error($"RbtnAutoRecordYes_Click Error:" + ex.Message, ex);
            }
        }

        private void RbtnAutoRecordNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigHelper.SaveAppSettinsItem("IsLocalRecordAuto", "false");
                if(this.recordSettings != null)
                {
                    this.recordSettings.IsLocalRecordAuto = false;
                }
            }
            catch (System.Exception ex)
            {
                logger.Error($"RbtnAutoRecordNo_Click Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 按以下顺序获取录制视频的保存文件夹路径 <br />
        /// 1.从配置文件中读取 <br />
        /// 2.查找最佳的文件夹并保存在配置文件中，当前盘空间最大
        /// </summary>
        /// <returns></returns>
        public static string GetRecordFileSaveDir(LocalRecordSettings recordSettings)
        {
            try
            {
                // Priority order: a non-empty path on the settings object, then the
                // LocalRecordPath config value, then a drive search whose result is saved to
                // config. For example, with settings and config both empty and D: the roomiest
                // non-system fixed drive, the result is D:\LiveRecordVideos, created if absent.
                string recordPath = null;
                if(recordSettings != null && !string.IsNullOrEmpty(recordSettings.LocalRecordPath))
                {
                    recordPath = recordSettings.LocalRecordPath;
                }
                else
                {
                    // The config value is copied onto the settings object even when empty; the
                    // next step overwrites it in that case.
                    recordPath = ConfigHelper.GetAppSettings4String("LocalRecordPath");
                    recordSettings.LocalRecordPath = recordPath;
                }

                if (String.IsNullOrEmpty(recordPath))
                {
                    //查找最佳录播保存盘符
                    recordPath = FindRecordFileSaveDir();
                    ConfigHelper.SaveAppSettinsItem("LocalRecordPath", recordPath);
                    recordSettings.LocalRecordPath = recordPath;
                }

                // The folder is created whenever it is missing, so callers can write into it
                // straight away.
                if (!System.IO.Directory.Exists(recordPath))
                {
                    System.IO.Directory.CreateDirectory(recordPath);
                }
                return recordPath;
            }
            catch (Exception ex)
            {
                // Any failure, including failure to create the folder, falls back to
                // LiveRecordVideos under the application base directory. That fallback is neither
                // created here nor saved.
                logger.Error("GetRecordFileSaveDir Error: " + ex.Message, ex);
                return AppDomain.CurrentDomain.BaseDirectory + LOCAL_RECORD_DIR_NAME;
            }
        }

        /// <summary>
        /// Picks the fixed, ready drive with the most free space and returns its root plus
        /// LOCAL_RECORD_DIR_NAME; the system drive is used only as a fallback. Example: with C: as
        /// the system drive, D: having 50 GB free and E: having 200 GB free, the result is
        /// E:\LiveRecordVideos.
        /// </summary>
        private static string FindRecordFileSaveDir()
        {
            string recordPath = null;

            try
            {
                System.IO.DriveInfo maxDrive = null;
                System.IO.DriveInfo sysDrive = null;
                System.IO.DriveInfo[] alldriveInfo = System.IO.DriveInfo.GetDrives();
                int sysLen = Environment.SystemDirectory.Length;
                // Keeps the first three characters of the system directory, so C:\Windows\system32
                // becomes C:\, which matches the form of DriveInfo.Name.
                string sysPath = Environment.SystemDirectory.Remove(3, sysLen - 3);
                if (alldriveInfo.Length == 0)
                {
                    //驱动器列表为空，取程序运行目录为保存文件夹
                    recordPath = AppDomain.CurrentDomain.BaseDirectory + LOCAL_RECORD_DIR_NAME;
                }
                else
                {
                    if (alldriveInfo.Length == 1)
                    {
                        // A single drive is used as is, without checking its type, its readiness
                        // or whether it is the system drive.
                        maxDrive = alldriveInfo[0];
                    }
                    else if (alldriveInfo.Length > 1)
                    {
                        foreach (System.IO.DriveInfo info in alldriveInfo)
                        {
                            // The system drive is remembered but never competes on free space.
                            if (info.Name == sysPath)
                            {
                                sysDrive = info;
                                continue;
                            }

                            // Only fixed drives that report ready are considered, and
                            // TotalFreeSpace is read only after IsReady has passed.
                            if (info.DriveType == System.IO.DriveType.Fixed && info.IsReady)
                            {
                                if (maxDrive == null)
                                {
                                    maxDrive = info;
                                }
                                else
                                {
                                    // The strict comparison keeps the earlier drive when two
                                    // drives tie on free space.
                                    if (info.TotalFreeSpace > maxDrive.TotalFreeSpace)
                                    {
                                        maxDrive = info;
                                    }
                                }
                            }
                        }
                    }
                    // With no qualifying non-system drive, the system drive is used. Only when
                    // that was not found either does the path fall back to the base directory.
                    if (maxDrive == null)
                    {
                        maxDrive = sysDrive;
                    }
                    // DriveInfo.ToString returns the drive name such as D:\, so the folder sits at
                    // the drive root.
                    recordPath = maxDrive == null ? AppDomain.CurrentDomain.BaseDirectory + LOCAL_RECORD_DIR_NAME : maxDrive.ToString() + LOCAL_RECORD_DIR_NAME;
                }
                logger.Info("查找所得的录播保存路径:" + recordPath);
                return recordPath;
            }
            catch (Exception ex)
            {
                logger.Error("FindRecordFileSaveDir Error:" + ex.Message, ex);
                recordPath = AppDomain.CurrentDomain.BaseDirectory + LOCAL_RECORD_DIR_NAME;
                logger.Info("查找录播保存路径时发生错误，取默认路径:" + recordPath);
                return recordPath;
            }
        }

        private void ExplorerFile(string filePath)
        {
            // Returns silently when the path is neither an existing file nor an existing
            // directory.
            if (!System.IO.File.Exists(filePath) && !System.IO.Directory.Exists(filePath))
            {
                return;
            }

            if (System.IO.Directory.Exists(filePath))
            {
                // For a directory, Explorer's /select switch opens the parent folder with this
                // directory highlighted rather than opening it. The path is quoted so that spaces
                // survive.
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
                return;
            }

            // Files go through the shell API instead, and the ID list is freed in finally even if
            // the HRESULT check throws.
            IntPtr pidlList = ILCreateFromPathW(filePath);
            if (pidlList != IntPtr.Zero)
            {
                try
                {
                    // A failing HRESULT becomes an exception that propagates to the caller.
                    System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(SHOpenFolderAndSelectItems(pidlList, 0, IntPtr.Zero, 0));
                }
                finally
                {
                    ILFree(pidlList);

                }
            }
        }
    }
}
