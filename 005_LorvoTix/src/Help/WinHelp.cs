using deviceInvokeLib;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace LorvoTix.Help
{
    public class WinHelp
    {
        public static bool IsWin64(Process process)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                IntPtr handle;
                try
                {
                    handle = Process.GetProcessById(process.Id).Handle;
                }
                catch
                {
                    return false;
                }
                bool retVal;
                return Win32API.IsWow64Process(handle, out retVal) && !retVal;
            }
            return false;
        }
    }
}
