/*
 * Drives the pen list window. On load it registers a search callback with the native controller
 * library, opens its port and starts a search. Each pen the library reports is queued onto the UI
 * thread and appended to baseHypenlist, which the list displays. Clicking a row makes it the only
 * selected entry and, when its name is not plain letters and digits, connects by MAC to read the
 * name again. The set button connects to each selected pen, writes the name from txtName, reads it
 * back, shows it and disconnects, while txtName only keeps letters and digits because invalid
 * edits are rolled back to the text kept in lastValidName.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;

namespace CalviMex
{
    public partial class MainWindow : Window
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForConnectDeviceSuccess(string deviceBleMac, string deviceBleName);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForRealTimePenDatas(int x, int y, int preasure);

        /// <summary>
        /// Signature the native search calls once per found pen, with its MAC, name and signal
        /// strength; the handler below does not use rssi.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForSearchDevice(string deviceBleMac, string deviceBleName, int rssi);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForUploadFilePenData(int x, int y, int preasure);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressCallbackForUploadFileStatus(int speed, int percentage, int totalSize);

        /// <summary>
        /// Held in a static field so the delegate stays reachable for as long as native code keeps
        /// its function pointer; a delegate referenced only by the native side could be garbage
        /// collected, and a later callback would then call into freed code.
        /// </summary>
        private static MainWindow.ProgressCallbackForSearchDevice stProgressCallbackForSearchDevice;

        /// <summary>
        /// Last accepted content of txtName, or null after the box was emptied; txtName_TextChanged
        /// restores it when an edit breaks the pattern.
        /// </summary>
        private string lastValidName;

        [DllImport("DigitNoteController.dll", EntryPoint = "SetCallBackForConnectDeviceSuccess")]
        public static extern void SetCallBackForConnectDeviceSuccess([MarshalAs(UnmanagedType.FunctionPtr)] MainWindow.ProgressCallbackForConnectDeviceSuccess stProgressCallbackForConnectDeviceSuccess);

        [DllImport("DigitNoteController.dll", EntryPoint = "SetCallBackForRealTimePenDatas")]
        public static extern void SetCallBackForRealTimePenDatas([MarshalAs(UnmanagedType.FunctionPtr)] MainWindow.ProgressCallbackForRealTimePenDatas stProgressCallbackForRealTimePenDatas);

        [DllImport("DigitNoteController.dll", EntryPoint = "SetCallBackForUploadFileStatus")]
        public static extern void SetCallBackForUploadFileStatus([MarshalAs(UnmanagedType.FunctionPtr)] MainWindow.ProgressCallbackForUploadFileStatus stProgressCallbackForUploadFileStatus);

        [DllImport("DigitNoteController.dll", EntryPoint = "SetCallBackForUploadFilePenData")]
        public static extern void SetCallBackForUploadFilePenData([MarshalAs(UnmanagedType.FunctionPtr)] MainWindow.ProgressCallbackForUploadFilePenData stProgressCallbackForUploadFilePenData);

        [DllImport("DigitNoteController.dll", EntryPoint = "SetCallBackForSearchDevice")]
        public static extern void SetCallBackForSearchDevice([MarshalAs(UnmanagedType.FunctionPtr)] MainWindow.ProgressCallbackForSearchDevice stProgressCallbackForSearchDevice);

        [DllImport("DigitNoteController.dll", EntryPoint = "openPort")]
        public static extern int openPort();

        [DllImport("DigitNoteController.dll", EntryPoint = "switchToRealTimeMode")]
        public static extern int switchToRealTimeMode();

        [DllImport("DigitNoteController.dll", EntryPoint = "switchToUploadMode")]
        public static extern int switchToUploadMode();

        [DllImport("DigitNoteController.dll", EntryPoint = "transferOldestFile")]
        public static extern int transferOldestFile();

        [DllImport("DigitNoteController.dll", EntryPoint = "queryFileConut")]
        public static extern int queryFileConut(ref int fileConut);

        [DllImport("DigitNoteController.dll", EntryPoint = "transferNewestFile")]
        public static extern int transferNewestFile();

        [DllImport("DigitNoteController.dll", EntryPoint = "getUploadFileInfo")]
        public static extern int getUploadFileInfo(ref int fileSize, ref int fileDateTime);

        [DllImport("DigitNoteController.dll", EntryPoint = "stopTransfer")]
        public static extern int stopTransfer();

        [DllImport("DigitNoteController.dll", EntryPoint = "GetUploadFile")]
        public static extern int GetUploadFile();

        [DllImport("DigitNoteController.dll", EntryPoint = "deleteUploadFile")]
        public static extern int deleteUploadFile();

        [DllImport("DigitNoteController.dll", EntryPoint = "getDGBleInfo")]
        public static extern int getDGBleInfo(ref byte dgBleName, ref byte dgBleMac);

        [DllImport("DigitNoteController.dll", EntryPoint = "getDGVersion")]
        public static extern int getDGVersion(ref byte dgVersion);

        [DllImport("DigitNoteController.dll", EntryPoint = "setDGBleName")]
        public static extern int setDGBleName(ref byte deBleName);

        [DllImport("DigitNoteController.dll", EntryPoint = "connectDevice")]
        public static extern int connectDevice();

        [DllImport("DigitNoteController.dll", EntryPoint = "disconnectDevice")]
        public static extern int disconnectDevice(ref byte deviceBleMac, ref byte deviceBleName);

        [DllImport("DigitNoteController.dll", EntryPoint = "getDeviceBleInfo")]
        public static extern int getDeviceBleInfo(ref byte deviceBleMac, ref byte deviceBleName);

        [DllImport("DigitNoteController.dll", EntryPoint = "getDeviceDataTimeWithSecond")]
        public static extern int getDeviceDataTimeWithSecond(ref int deviceDataTime);

        /// <summary>
        /// The ref byte parameters take the first element of a byte array, so the native side works
        /// on the array's memory directly; callers here pass 50-byte zeroed buffers for names read
        /// back.
        /// </summary>
        [DllImport("DigitNoteController.dll", EntryPoint = "getDeviceName")]
        public static extern int getDeviceName(ref byte deviceName);

        [DllImport("DigitNoteController.dll", EntryPoint = "getDeviceFirmwareVersion")]
        public static extern int getDeviceFirmwareVersion(ref byte bleVersion, ref byte mcuVersion);

        [DllImport("DigitNoteController.dll", EntryPoint = "getDeviceBatteryState")]
        public static extern int getDeviceBatteryState(ref int batteryPercentage, ref int batteryState);

        [DllImport("DigitNoteController.dll", EntryPoint = "setDeviceDateTimeWithSecond")]
        public static extern int setDeviceDateTimeWithSecond(int dataTimeWithSeconde);

        [DllImport("DigitNoteController.dll", EntryPoint = "setDeviceName")]
        public static extern int setDeviceName(ref byte deviceName);

        [DllImport("DigitNoteController.dll", EntryPoint = "hardwareReset")]
        public static extern int hardwareReset();

        [DllImport("DigitNoteController.dll", EntryPoint = "factoryReset")]
        public static extern int factoryReset();

        [DllImport("DigitNoteController.dll", EntryPoint = "openFileEncryptionWithKey")]
        public static extern int openFileEncryptionWithKey(ref byte key);

        [DllImport("DigitNoteController.dll", EntryPoint = "closeFileEncryptionByKey")]
        public static extern int closeFileEncryptionByKey(ref byte key);

        [DllImport("DigitNoteController.dll", EntryPoint = "verifyFileEncryptionByKey")]
        public static extern int verifyFileEncryptionByKey(ref byte key);

        [DllImport("DigitNoteController.dll", EntryPoint = "queryFileEncryptionStatus")]
        public static extern int queryFileEncryptionStatus(ref int FileEncryptStatus);

        [DllImport("DigitNoteController.dll", EntryPoint = "connectDeviceByMac")]
        public static extern int connectDeviceByMac(ref byte macAddr);

        [DllImport("DigitNoteController.dll", EntryPoint = "searchDevice")]
        public static extern int searchDevice();

        [DllImport("DigitNoteController.dll", EntryPoint = "getDeviceSN")]
        public static extern int getDeviceSN(ref byte deviceSN);

        [DllImport("DigitNoteController.dll", EntryPoint = "setDeviceSN")]
        public static extern int setDeviceSN(ref byte deviceSN);

        /// <summary>
        /// Source of itemList; because it is observable, every Add and Clear appears in the window
        /// at once. It is only changed on the UI thread.
        /// </summary>
        private ObservableCollection<PridalinInfoEntity> baseHypenlist = new ObservableCollection<PridalinInfoEntity>();

        /// <summary>
        /// Entry whose MAC and name the two labels show; replaced on each row click and after each
        /// successful rename.
        /// </summary>
        private PridalinInfoEntity currPridaLin = new PridalinInfoEntity();

        private static Regex reUnicode = new Regex("\\\\u([0-9a-fA-F]{4})", RegexOptions.Compiled);

        private log4net.ILog logger = LogManager.GetLogger("MainWindow");

        /// <summary>
        /// Non-empty ASCII letters and digits only: "Pen01" matches, while "Pen 01" and an empty
        /// string do not. Used both to filter typing and to decide when a name must be read again
        /// from the pen.
        /// </summary>
        private string pattern = "^[a-zA-Z0-9]+$";

        public MainWindow()
        {
            this.InitializeComponent();
            base.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            // Subscribing at application level means any exception thrown on the UI thread, from
            // any window, reaches the handler below.
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers the callback and opens the port before the search starts, so results from
            // the first search can reach the list.
            InitPridalin();
            SearcePridalin();
            // Assigning the source after the search starts is harmless, because callback results
            // are queued through the dispatcher and can only run after this handler returns.
            itemList.ItemsSource = baseHypenlist;
        }

        public void InitPridalin()
        {
            stProgressCallbackForSearchDevice = new MainWindow.ProgressCallbackForSearchDevice(ProgressCallbackForSearchDeviceCSharp);
            SetCallBackForSearchDevice(stProgressCallbackForSearchDevice);
            openPort();
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            this.logger.Error("未处理异常", e.Exception);
            // Marking the exception handled stops WPF from shutting the application down, so the
            // app keeps running after logging.
            e.Handled = true;
        }

        private void SearcePridalin()
        {
            // Clearing first means a refresh lists only the pens reported by the new search;
            // tbWarn stays visible until the first result arrives and hides it.
            baseHypenlist.Clear();
            tbWarn.Visibility = Visibility.Visible;
            InitList();
        }

        private void btnSetName_Click(object sender, RoutedEventArgs e)
        {
            string macAddr = "";
            // Selection is checked up front so the warning shows once; the click handler keeps at
            // most one entry selected, so the loop below normally acts on a single pen.
            if (baseHypenlist.Where<PridalinInfoEntity>((PridalinInfoEntity a) => a.IsSelect).Count<PridalinInfoEntity>() == 0)
            {
                MessageBox.Show("请选择一个设置！", "警告", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                foreach (PridalinInfoEntity pridalinInfoEntity in baseHypenlist)
                {
                    if (!pridalinInfoEntity.IsSelect)
                    {
                        continue;
                    }
                    macAddr = pridalinInfoEntity.MacAddr;
                    // Entries without a MAC cannot be connected to and are skipped without a
                    // message.
                    if (string.IsNullOrEmpty(macAddr))
                    {
                        continue;
                    }
                    bool connected = false;
                    try
                    {
                        // The MAC text is encoded and its first byte passed by reference, which
                        // gives the native side a pointer to the bytes; a negative status means
                        // the connection failed, and the pen is skipped without a message.
                        if (connectDeviceByMac(ref Encoding.Default.GetBytes(macAddr + "\0")[0]) < 0)
                        {
                            continue;
                        }
                        connected = true;
                        // An empty name shows a prompt instead of writing anything.
                        if (string.IsNullOrEmpty(txtName.Text))
                        {
                            MessageBox.Show("请输入设备名", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            byte[] bytes = Encoding.Default.GetBytes(txtName.Text + "\0");
                            // The name is written and then read back into a 50-byte buffer, so the
                            // list and labels show what the pen actually stored rather than the
                            // typed text.
                            setDeviceName(ref bytes[0]);
                            byte[] numArray = new byte[50];
                            getDeviceName(ref numArray[0]);
                            // TrimEnd with a one-element char array strips trailing '\0'
                            // characters: a read of "Pen01" decodes to those five letters plus 45
                            // zero characters, which trims to "Pen01".
                            string str = Encoding.Default.GetString(numArray).TrimEnd(new char[1]);
                            pridalinInfoEntity.DeviceName = str;
                            currPridaLin = pridalinInfoEntity;
                            NewPridalinInfo();
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from encoding or the native calls ends up here, once for
                        // each selected entry that fails.
                        MessageBox.Show("设置失败，请重新设置", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    finally
                    {
                        if (connected)
                        {
                            DisConnect();
                        }
                    }
                }
            }
        }

        private void DisConnect()
        {
            byte[] numArray = new byte[50];
            byte[] numArray1 = new byte[50];
            // Both buffers only receive what the native side writes back; the values are never
            // read, so the call serves only to end the connection.
            disconnectDevice(ref numArray[0], ref numArray1[0]);
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The port is opened again before every refresh, then the list is rebuilt by a new
            // search.
            openPort();
            SearcePridalin();
        }

        private void InitList()
        {
            searchDevice();
        }

        public void ProgressCallbackForSearchDeviceCSharp(string deviceBleMac, string deviceBleName, int rssi)
        {
            // Runs later on the UI thread. Every report adds a new entry, so a pen reported twice
            // appears twice, and newlines are removed from the name so each row stays on one line.
            Action method = () => {
                PridalinInfoEntity pridalinInfoEntity = new PridalinInfoEntity()
                {
                    MacAddr = deviceBleMac,
                    DeviceName = deviceBleName.Replace("\n", ""),
                    IsSelect = false
                };
                baseHypenlist.Add(pridalinInfoEntity);
                tbWarn.Visibility = Visibility.Collapsed;
            };
            // BeginInvoke queues the work and returns at once, so the native caller is not
            // blocked, and Background priority lets input and rendering go first. The collection
            // and tbWarn may only be touched on the dispatcher thread.
            base.Dispatcher.BeginInvoke(method, DispatcherPriority.Background, new object[0]);
        }

        private void gridCon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PridalinInfoEntity tag;
            try
            {
                // Tag is bound to the row's own entry, so the clicked item is found by reference,
                // not by MAC or name.
                tag = (sender as Grid).Tag as PridalinInfoEntity;
                foreach (PridalinInfoEntity pridalinInfoEntity in baseHypenlist)
                {
                    if (!object.ReferenceEquals(pridalinInfoEntity, tag))
                    {
                        // Every other entry is cleared, which keeps exactly one selection.
                        pridalinInfoEntity.IsSelect = false;
                    }
                    else
                    {
                        pridalinInfoEntity.IsSelect = true;
                        // Because of &&, the pen is only contacted when the listed name fails the
                        // pattern, such as a name with spaces or non-ASCII characters; a negative
                        // connect status keeps the listed name.
                        if (!Regex.Match(pridalinInfoEntity.DeviceName, this.pattern).Success && connectDeviceByMac(ref Encoding.Default.GetBytes(tag.MacAddr + "\0")[0]) >= 0)
                        {
                           byte[] numArray = new byte[50];
                           getDeviceName(ref numArray[0]);
                           // The zero-padded buffer is trimmed the same way as after a rename.
                           pridalinInfoEntity.DeviceName = Encoding.Default.GetString(numArray).TrimEnd(new char[1]);
                           byte[] numArray1 = new byte[50];
                           byte[] numArray2 = new byte[50];
                           // The returned MAC and name buffers are discarded; only the disconnect
                           // matters.
                           disconnectDevice(ref numArray1[0], ref numArray2[0]);
                        }
                        // The labels are refreshed whether or not the name was read again.
                        currPridaLin = pridalinInfoEntity;
                        NewPridalinInfo();
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures, including native call errors, are logged rather than shown; selection
                // flags set before the failure stay as they are.
                logger.Error("选中某个设备" + exception.Message, exception);
            }
        }

        public string Decode(string s)
        {
            return MainWindow.reUnicode.Replace(s, (Match m) => {
                short num;
                if (short.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out num))
                {
                    return ((char)num).ToString();
                }
                return m.Value;
            });
        }

        private void NewPridalinInfo()
        {
            // The labels are not bound to the entry, so later changes to currPridaLin need another
            // call.
            txtCurrMac.Text = currPridaLin.MacAddr;
            txtCurrName.Text = currPridaLin.DeviceName;
        }

        private void txtName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box is allowed and forgets the last valid text.
            if (string.IsNullOrEmpty(txtName.Text))
            {
                lastValidName = null;
                return;
            }
            // Valid text becomes the new fallback.
            if (Regex.Match(txtName.Text, pattern).Success)
            {
                lastValidName = txtName.Text;
                return;
            }
            // Rolls back an invalid edit: typing "-" after "ab" turns "ab-" back into "ab". This
            // assignment fires TextChanged again, which then matches and keeps lastValidName, and the
            // caret is moved to the end so typing continues after the restored text.
            txtName.Text = lastValidName;
            txtName.SelectionStart = txtName.Text.Length;
        }
    }
}
