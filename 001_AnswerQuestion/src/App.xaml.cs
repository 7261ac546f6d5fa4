  /*
   * Starts the helper by copying its launch arguments into static fields that the rest of the
   * program reads, then allows only one running copy. The constructor fills the course, cookie,
   * server and window-handle fields from fixed argument positions. OnStartup then reads the
   * IsGreen setting and asks RuningInstance whether the named mutex already existed. If it did and
   * the handle file holds text, the new launch sends its live window the text "haveanswer" through
   * WM_COPYDATA and exits the process.
   */
  using log4net;
  using System;
  using System.Configuration;
  using System.Diagnostics;
  using System.IO;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Threading;
  using System.Web;
  using System.Windows;

  namespace AnswerQuestion
  {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
      public const string URL_SAVEBLOCKLOG = "/apps/check/content/saveBlockLog";
      /// <summary>
      /// Holds the named mutex that RuningInstance creates, for the life of the App object.
      /// </summary>
      private Mutex mutex;
      /// <summary>
      /// Windows message number that SendMessage uses to pass a string to another window.
      /// </summary>
      public const int WM_COPYDATA = 0x004A;
      //IsGreen配置,0-不是 1-是
      public static string IS_GREEN = "";
      public static string BaseUrl = null;
      public static string CityHost = null;
      public static string CityPath = null;
      //临时目录
      public static string BASE_ANSWER_PATH = Environment.GetEnvironmentVariable("TEMP") + "\\answer";
      /// <summary>
      /// Sits next to the executable; OnStartup reads it as the decimal handle of an earlier copy.
      /// </summary>
      public static string AnswerHandle_PATH = System.AppDomain.CurrentDomain.BaseDirectory + "answerhandle.dat";
      public static readonly string LIVE_TYPE_CITY = "40";
      public static string CITY_TOKEN = "/authorization/token";
      public static string CITY_TOKEN_SESSIONID4CITY = null;
      public static string URL_NEWUPLOAD = "/dataDepot/chunkedDiskUpload.shtml";
      public static string URL_GETQUESTION_IMG = "/dataDepot/see.html";
      public static string URL_PATH_LOGIN = "/public/login";
      public static string URL_QUESTION_LIST = "/live/public/course/doubt/teacher/list";
      public static string URL_QUESTION_ANSWER = "/live/doubt/answer/batch/save";
      public static string URL_QUESTION_DELETE = "/live/course/doubt/delete";
      public static string URL_QUESTION_LIST_LIVE4CITY = "/live4city/public/course/doubt/teacher/list";
      public static string URL_QUESTION_ANSWER_LIVE4CITY = "/live4city/doubt/answer/batch/save";
      public static string URL_QUESTION_DELETE_LIVE4CITY = "/live4city/course/doubt/delete";
      public static string IsFamous = null;
      public static string LiveCourseCode = null;
      public static string AreaCode = null;
      public static string loginAccount = null;
      public static string CookieKey = null;
      public static string CookieVal = null;
      /// <summary>
      /// Kept as text: it stays "false" until argument 9 replaces it.
      /// </summary>
      public static string IsBeforeAnswerConnected = "false";
      public static string TokenKey = "tokenKey";
      public static string liveType = "bjylive";

      /// <summary>
      /// Parsed from argument 8. While it stays IntPtr.Zero, SendMessage sends nothing.
      /// </summary>
      public static IntPtr LivingWindowHandle = IntPtr.Zero;
      ILog logger = LogManager.GetLogger("Application");

      public App()
      {
        try
        {
          // GetCommandLineArgs puts the program path at index 0, so the course code is at index 1.
          string[] arrayS = System.Environment.GetCommandLineArgs();
          if (arrayS.Length > 1)
          {
            // The assignments run in order, so a short list fails part way. With 5 entries,
            // indexes 1 to 4 are filled, arrayS[5] throws, the error is logged and the later
            // fields keep their defaults.
            try
            {
              LiveCourseCode = arrayS[1];
              CookieKey = arrayS[2];
              CookieVal = arrayS[3];
              BaseUrl = arrayS[4];
              IsFamous = arrayS[5];
              AreaCode = arrayS[6];
              CityHost = arrayS[7];
              // long.Parse needs a decimal number. Other text throws here, and arguments 9 to 12
              // are then left unread.
              LivingWindowHandle = new IntPtr(long.Parse(arrayS[8]));
              IsBeforeAnswerConnected = arrayS[9];
              CityPath = arrayS[10];
              loginAccount = arrayS[11];
              liveType = arrayS[12];
            }
            catch (Exception ex)
            {
              logger.Error("传值错误" + ex.Message, ex);
            }
          }
        }
        catch (Exception ex)
        {
          logger.Error("获取BaseUrl失败", ex);
        }
      }
      protected override void OnStartup(StartupEventArgs e)
      {
        base.OnStartup(e);
        // AppSettings returns null when the config file has no IsGreen key.
        IS_GREEN = ConfigurationManager.AppSettings["IsGreen"];
        //已有实例运行时通知直播窗口并退出当前程序
        if (RuningInstance() != null)
        {
          // If the handle file is missing, the second launch sends nothing and just exits.
          if (File.Exists(AnswerHandle_PATH))
          {
            logger.Info("已有启动程序");
            //读取已开启标记文件
            string p = File.ReadAllText(AnswerHandle_PATH);

            if (!string.IsNullOrEmpty(p))
            {
              //获取之前的程序句柄
              IntPtr ptr = new IntPtr(long.Parse(p));
              // 获取新的启动参数
              string baseConfig = GetBaseConfig();
              logger.Info("第二次启动参数已接收");


              // The live window learns that a helper is already open only if it handles
              // WM_COPYDATA.
              SendMessage(LivingWindowHandle, "haveanswer");
            }
            else
            {
              logger.Error("读取程序句柄错误");
            }
          }

          // Ends the process at once, so the second copy never opens its main window.
          Environment.Exit(0);
        }

      }
      // Send a string to the given window
      // ... Handle WM_COPYDATA in the target's WndProc
      public static void SendMessage(IntPtr hwnd, string strMsg)
      {
        if (strMsg == null)
          return;

        if (hwnd != IntPtr.Zero)
        {
          CopyDataStruct cdata;
          cdata.dwData = IntPtr.Zero;
          cdata.lpData = strMsg;
          // Counts the string's bytes in the system default code page, plus one for the
          // terminating zero that LPStr marshalling adds. For "haveanswer" that is 10 bytes, so
          // cbData is 11.
          cdata.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;
          int iSentData = 0;
          // SendMessage returns only after the target window has handled the message, so the
          // marshalled string stays valid while the target copies it.
          SendMessage(hwnd, WM_COPYDATA, iSentData, ref cdata);
        }


      }
      /// <summary>
      /// Field order and types follow the Win32 COPYDATASTRUCT layout, and lpData is marshalled as
      /// an ANSI string pointer.
      /// </summary>
      public struct CopyDataStruct
      {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
      }
      [DllImport("User32.dll", EntryPoint = "ShowWindow")]
      private static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

      [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]

      private static extern bool SetForegroundWindow(IntPtr hWnd);

      [DllImport("user32.dll", EntryPoint = "IsIconic")]

      private static extern bool IsIconic(IntPtr hWnd);

      [DllImport("User32.dll", EntryPoint = "FindWindow")]

      public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

      [DllImport("User32.dll", EntryPoint = "SendMessage")]
      private static extern int SendMessage(IntPtr hWnd, // handle to destination window

          int Msg, // message

          int wParam, // first message parameter

          ref CopyDataStruct lParam // second message parameter

          );
      /// <summary>
      /// If the instance's main window is minimised, calls ShowWindow with command 9 on it, then
      /// brings that window to the foreground.
      /// </summary>
      private static void HandleRunningInstance(Process instance)
      {
        if (IsIconic(instance.MainWindowHandle))
        {
          ShowWindow(instance.MainWindowHandle, 9);
        }

        SetForegroundWindow(instance.MainWindowHandle);
      }

      /// <summary>
      /// Creating the mutex with initial ownership shows whether another copy created it first.
      /// When createdNew is true, this is the first copy and the method returns null. Otherwise it
      /// returns the first same-named process that has a different Id and passes the path test. If
      /// none matches, it returns null and OnStartup carries on as if this were the first copy.
      /// </summary>
      private Process RuningInstance()
      {
        bool createdNew;
        // The mutex name comes from the entry assembly name, so all copies with that name share
        // one mutex.
        string entryFileName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);

        mutex = new Mutex(true, entryFileName + "_Mutex", out createdNew);
        if (createdNew)
        {
          //第一次启动检查进行即返回空
          return null;
        }

        Process currentExecuting = Process.GetCurrentProcess();
        foreach (Process process in Process.GetProcessesByName(currentExecuting.ProcessName))
        {
          if (process.Id != currentExecuting.Id && currentExecuting.MainModule.FileName == process.MainModule.FileName)
          {
            return process;
          }
        }

        return null;
      }

      private string GetBaseConfig()
      {
        try
        {
          string[] arrayS = System.Environment.GetCommandLineArgs();
          // "null" is the result when there are no arguments or a step throws.
          string data = "null";
          if (arrayS.Length > 1)
          {

            // Parsed outside the inner try, so a missing or non-numeric argument 8 reaches the
            // outer catch and returns "null" without a message box.
            LivingWindowHandle = new IntPtr(long.Parse(arrayS[8]));
            try
            {
              // Arguments 0 to 8 are URL-decoded, 9 and 10 are used as given, and 11 and 12 are
              // left out. If argument 9 or 10 is missing, the message box appears and data stays
              // "null".
              data = "showmore://bjyParam=" + HttpUtility.UrlDecode(arrayS[0])
                     + "&liveCourseCode=" + HttpUtility.UrlDecode(arrayS[1])
                     + "&cookieKey=" + HttpUtility.UrlDecode(arrayS[2])
                     + "&cookieVal=" + HttpUtility.UrlDecode(arrayS[3])
                     + "&baseUrl=" + HttpUtility.UrlDecode(arrayS[4])
                     + "&isFamous=" + HttpUtility.UrlDecode(arrayS[5])
                     + "&areaCode=" + HttpUtility.UrlDecode(arrayS[6])
                     + "&cityHost=" + HttpUtility.UrlDecode(arrayS[7])
                     + "&LivingWindowHandle=" + HttpUtility.UrlDecode(arrayS[8])
                     + "&IsBeforeAnswerConnected=" + arrayS[9]
                     + "&CityPath=" + arrayS[10];
            }
            catch (Exception)
            {
              MessageBox.Show("接收参数错误", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return data;

          }
          else
          {
            return "null";
          }
        }
        catch
        {
          return "null";
        }
      }
    }
  }
