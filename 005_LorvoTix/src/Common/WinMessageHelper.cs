/*
 * Sends a WM_COPYDATA message to the main window's own handle, carrying the text "OPEN" with
 * dwData 120, and returns SendMessage's result.
 */
using LorvoTix.Help;
using System;
using System.Windows;
using System.Windows.Interop;

namespace LorvoTix.Common
{
    public class WinMessageHelper
    {
        public static int SendMessage()
        {

            IntPtr IntPur = new WindowInteropHelper(App.Current.MainWindow).Handle;
            int hwnd = (int)IntPur;
            Win32API.CopyDataStruct cds;
            cds.dwData = new IntPtr(120);
            cds.lpData = "OPEN";
            // Counts the bytes of "OPEN" in the system default encoding, plus one for a
            // terminating null.
            cds.cbData = System.Text.Encoding.Default.GetBytes(cds.lpData).Length + 1;

            return Win32API.SendMessage(hwnd, Win32API.WM_COPYDATA, 0, ref cds);
        }
    }
}
