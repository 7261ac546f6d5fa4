/*
 * Builds a list of other processes' top-level windows that the user can pick to share, each row
 * showing an icon and a name. When the user confirms, it stores the chosen process in
 * InteractiveInfo.process. It then brings that window to the front and saves its rectangle in
 * App.programRECT. The list is built on the dispatcher after Loaded, using the folder paths that
 * GetSysPath fills in the constructor. Each process is filtered by title, handle, priority and a
 * Windows-folder test. Its executable path is then found through WMI, a cmd wmic query, or a
 * second WMI lookup, in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorvoTix.CommonInfo;
using LorvoTix.Help;
using jaltatro.Common;
using log4net;
using static LorvoTix.Help.Win32API;

namespace LorvoTix.CommonWindow
{
	/// <summary>
	/// ProgramWindow.xaml 的交互逻辑
	/// </summary>
	public partial class ProgramWindow : Window
	{
		private static ILog logger = LogManager.GetLogger("ProgramWindow");
		/// <summary>
		/// Process names kept in the list even when their executable lies under the Windows or
		/// WindowsApps folders.
		/// </summary>
		List<string> SystemProgramWhite = new List<string>() { "mspaint", "Video.UI" };
		/// <summary>
		/// Holds the last loaded list; btnSure_Click looks here for the checked entry.
		/// </summary>
		List<Program> list = new List<Program>();

		public ProgramWindow()
		{
			InitializeComponent();
			this.Loaded += ProgramWindow_Loaded;
			GetSysPath();
		}

		string winPath;
		string sysAppsPath;
		string system32Path;
		/// <summary>
		/// 获取系统目录
		/// </summary>
		private void GetSysPath()
		{
			//winPath:   c:\\windows\\
			//sysAppsPath:c:\\Program Files\\WindowsApps  如果系统盘符不是C  这里根据盘符修复
			//system32Path:   c:\\windows\\\System32\\
			winPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows).ToLower();
			// The first three characters are the drive root, for example "c:\" from "c:\windows",
			// so the WindowsApps path follows the system drive.
			var pan = winPath.Substring(0, 3);
			sysAppsPath = pan + "Program Files\\WindowsApps\\";
			sysAppsPath = sysAppsPath.ToLower();
			// Gives the folder that GetPath uses to launch cmd.exe.
			system32Path = winPath + "\\System32\\";
		}


		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// A left press anywhere on the grid drags the window, except a press on the close
			// button.
			if (e.LeftButton == MouseButtonState.Pressed && e.Source != this.btnClose)
			{
				DragMove();
			}
		}

		private void ProgramWindow_Loaded(object sender, RoutedEventArgs e)
		{
			txtLoading.Visibility = Visibility.Visible;
			//延后执行防止窗口打开卡住，需要等待进程
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Runs through the dispatcher queue so the loading text can show first; the
				// process scan and WMI queries still run on the UI thread.
				GetProgramList();
			}), null);
		}

		/// <summary>
		/// 按条件获得可分享窗口
		/// </summary>
		private void GetProgramList()
		{
			try
			{
				list = LoadProgramList();
				txtLoading.Visibility = Visibility.Collapsed;
				// Clearing ItemsSource first makes the control drop its old rows before it binds
				// the new list.
				iclProgram.ItemsSource = null;
				iclProgram.ItemsSource = list;
				logger.Info("程序分享列表：" + list.Count);
			}
			catch (Exception ex)
			{
				// If loading throws, the loading text stays visible and the error is only logged.
				logger.Error("GetProgramList:" + ex.Message, ex);
			}
		}
		/// <summary>
		/// 过滤进程
		/// </summary>
		/// <returns></returns>
		private List<Program> LoadProgramList()
		{
			List<Program> programlist = new List<Program>();
			Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
			//获取进程信息
			var processes = System.Diagnostics.Process.GetProcesses();
			logger.Info("拿到进程列表:" + processes.Length);
			// This local list hides the field of the same name; the field is assigned only in
			// GetProgramList.
			List<Process> list = processes.ToList();
			//筛选进程
			list = list.FindAll((p) => !string.IsNullOrWhiteSpace(p.MainWindowTitle));
			foreach (Process p in list)
			{
				//进程ID,->排除自身
				//ApplicationFrameHost -> uwp中用来占据窗口进程，
				//explorer桌面进程
				//进程句柄，能显示出来的最顶层窗口
				//优先级一般
				if (p.Id != currentProcess.Id &&
					!p.ProcessName.Equals("ApplicationFrameHost") &&
					!p.ProcessName.Equals("explorer") &&
					p.MainWindowHandle != IntPtr.Zero)
				{
					try
					{
						// Processes whose priority is not Normal are skipped, and so are processes
						// whose PriorityClass cannot be read, for example because access is
						// denied.
						if (p.PriorityClass != ProcessPriorityClass.Normal)
						{
							continue;
						}
					}
					catch (Exception)
					{
						continue;
					}

					//过滤按照windows文件描述
					string path = null;
					// Returns true for executables under the Windows or WindowsApps folder, and in
					// that case path comes back empty.
					var isSys = IsSystemProgram(p.Id, out path);

					// Whitelisted system processes get through with an empty path, so the
					// fallbacks below must find their path.
					if (!isSys || SystemProgramWhite.Contains(p.ProcessName))//过滤掉系统的软件
					{
						Program pt = new Program();
						pt.ProgramHandle = p.MainWindowHandle;
						pt.IsChecked = false;
						//这里获取不到就使用系统命令获取路径
						if (string.IsNullOrEmpty(path))
						{
							// The first fallback queries by image name through cmd and wmic; the
							// second queries WMI by process id.
							path = this.GetPath(p.ProcessName + ".exe");
							if (string.IsNullOrEmpty(path))
							{
								path = GetProcessExecutablePath(p.Id);
							}
						}
						//显示出来准备
						if (!string.IsNullOrEmpty(path))
						{
							// A missing icon still keeps the entry, but a missing path drops it.
							ImageSource img = GetIcon(path);
							//图标特殊情况，进程获取不到图标
							if (img != null)
							{
								pt.ProgramIcon = img;
							}
							pt.process = p;
							// For example "[notepad.exe]:Untitled - Notepad".
							pt.ProgramName = "[" + p.ProcessName + ".exe]:" + p.MainWindowTitle;
							programlist.Add(pt);
						}
						else
						{
							logger.Info("无法获得" + p.ProcessName + "进程的路径");
						}
					}
				}
			}
			if (programlist != null && programlist.Count > 0)
			{
				// The first entry is checked in advance, so pressing OK without choosing picks it.
				programlist[0].IsChecked = true;
			}
			return programlist;
		}

		private void btnSure_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				//遍历对应所有窗体
				var curProgram = list.ToList().FindLast((p) => p.IsChecked);///选中的程序
				if (curProgram != null)
				{
					InteractiveInfo.process = curProgram.process;
					//拿到进程中某个窗口的句柄
					IntPtr hWnd = curProgram.ProgramHandle;
					//通过句柄得到窗体大小显示大小
					if (IsIconic(hWnd))//如果最小化
					{
						// A minimized window is restored before it is brought to the front.
						ShowWindowAsync(hWnd, WinAPIFlg.SW_RESTORE);//还原窗口
					}
					SetForegroundWindow(hWnd);//顶置窗口
					App.programRECT = new RECT();
					// The window rectangle is written into the shared App.programRECT.
					GetWindowRect(hWnd, ref App.programRECT);
					// Setting DialogResult closes the dialog and returns true to the caller.
					this.DialogResult = true;

				}
			}
			catch (Exception ex)
			{
				logger.Error("btnSure_Click:" + ex.Message, ex);
				this.DialogResult = false;
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// One row of the list; IsChecked raises PropertyChanged so the bound selection control
		/// stays in step.
		/// </summary>
		private class Program : INotifyPropertyChanged
		{
			/// <summary>
			/// 程序窗口句柄
			/// </summary>
			public IntPtr ProgramHandle { get; set; }
			/// <summary>
			/// 程序图标
			/// </summary>
			public ImageSource ProgramIcon { get; set; }
			/// <summary>
			/// 程序名称
			/// </summary>
			public string ProgramName { get; set; }

			public Process process { get; set; }
			private bool _isChecked;
			/// <summary>
			/// 是否选中
			/// </summary>
			public bool IsChecked
			{
				get
				{
					return _isChecked;
				}
				set
				{
					_isChecked = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;
		}
		/// <summary>
		/// 获取进程图标
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static ImageSource GetIcon(string fileName)
		{
			try
			{
				if (string.IsNullOrEmpty(fileName)) return null;

				// Any exception, such as an unreadable file, makes this return null, and the
				// caller keeps the entry without an icon.
				using (var image = System.Drawing.Icon.ExtractAssociatedIcon(fileName))
				{
					return Imaging.CreateBitmapSourceFromHIcon(
						image.Handle, new Int32Rect(0, 0, image.Width, image.Height),
						BitmapSizeOptions.FromEmptyOptions());
				}
			}
			catch (Exception ex)
			{
				logger.Error("GetIcon:" + ex.Message, ex);
				return null;
			}
		}

		#region 获取进程执行路径、判断是否系统进程
		/// 通过命令获取指定进程名的执行路径
		/// 若为系统进程或由系统进程创建的进程的执行路径，将无法获取到，得到的字符串为空
		/// 若为用户进程，则可获取到执行路径，得到的字符串类似于："   D:\Program Files\QQ\Bin\QQ.exe"
		public string GetPath(string processName)
		{
			try
			{
				//进程名含命令行特殊字符时不执行命令
				if (processName.IndexOfAny(new char[] { '\'', '"', '&', '|', '<', '>', '^', '%' }) >= 0)
				{
					return "";
				}
				string str = "";
				Process p = new Process();
				p.StartInfo.FileName = system32Path + "cmd.exe";
				p.StartInfo.UseShellExecute = false;    //关闭Shell的使用
				p.StartInfo.RedirectStandardInput = true;   //重定向标准输入
				p.StartInfo.RedirectStandardOutput = true;  //重定向标准输出
				p.StartInfo.RedirectStandardError = true;
				p.StartInfo.CreateNoWindow = true;//这里设置DOS窗口不显示，经实践可行
				p.Start();

				// Both commands go to cmd's standard input; the exit line ends cmd, so ReadToEnd
				// can finish.
				p.StandardInput.WriteLine("wmic process where name='" + processName + "' get executablepath");
				p.StandardInput.WriteLine("exit");

				str = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				p.Close();

				string[] strarr = str.Split(new char[] { '\r', '\n' });
				// Keeps lines that contain the name after their first character and are not the
				// header line, then returns the first one trimmed, for example "   D:\App\app.exe"
				// becomes "D:\App\app.exe".
				var list = strarr.Where((item) => item.IndexOf(processName) > 0 && item.IndexOf("executablepath") < 0);
				foreach (var item in list)
				{
					return item.Trim();
				}
				return "";
			}
			catch (Exception ex)
			{
				logger.Error("GetPath Error:" + ex.Message, ex);
				return "";
			}
		}

		//通过WMI获取进程执行路径
		private string GetProcessExecutablePath(int proId)
		{
			try
			{
				//后面的子句是WHERE语句，过滤符合ProcessId等于指定值的进程
				string queryString = "SELECT *  FROM Win32_Process WHERE ProcessId=" + proId;
				//创建一个ManagementObjectSearcher对象，查询符合WHERE子句中指定条件的进程
				using (ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(queryString))
				//查询得到的符合查询条件的结果集
				using (ManagementObjectCollection moCollection = moSearcher.Get())
				{
					//如果查询到结果，则输出进程的路径信息
					//公共对象 ExecutablePath ，这里mo可理解为具体的进程对象
					if (moCollection.Count > 0)
					{
						foreach (ManagementObject mo in moCollection)
						{
							// Only the first result is used, and it is returned in lower case,
							// unlike the result of GetPath.
							string processPath = (string)mo["ExecutablePath"];
							processPath = processPath.ToLower();
							return processPath;
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error("GetProcessExecutablePath Error:" + ex.Message, ex);
			}

			// An empty query result or any exception, including a null ExecutablePath, ends here
			// with an empty string.
			return "";
		}

		//判断是否系统进程
		private bool IsSystemProgram(int proId, out string proPath)
		{
			//后面的子句是WHERE语句，过滤符合ProcessId等于指定值的进程
			string queryString = "SELECT *  FROM Win32_Process WHERE ProcessId=" + proId;
			//创建一个ManagementObjectSearcher对象，查询符合WHERE子句中指定条件的进程
			using (ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(queryString))
			//查询得到的符合查询条件的结果集
			using (ManagementObjectCollection moCollection = moSearcher.Get())
			{
				string processPath = "";
				//如果查询到结果，则输出进程的路径信息
				//公共对象 ExecutablePath ，这里mo可理解为具体的进程对象
				if (moCollection.Count > 0)
				{
					foreach (ManagementObject mo in moCollection)
					{
						// The first path under winPath or sysAppsPath returns true with an empty
						// path; otherwise proPath is the last path seen, in its original case, or
						// empty if the query found nothing.
						processPath = (string)mo["ExecutablePath"];
						var proPath1 = processPath.ToLower();
						if (proPath1.StartsWith(winPath) || proPath1.StartsWith(sysAppsPath))
						{
							proPath = "";
							return true;
						}
					}
				}
				proPath = processPath;
				return false;
			}
		}
		#endregion
	}

}
