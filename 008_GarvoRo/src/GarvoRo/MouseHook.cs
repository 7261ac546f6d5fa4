/*
 * A mouse hook on one thread (iThread): while it is set, each mouse message of that thread goes to
 * MouseMoveEvent as a MouseButtonEventArgs whose RoutedEvent tells its kind (move, wheel, down, up).
 * A handler that returns false keeps the message from the thread.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace GarvoRo
{
    public class MouseHook
    {
        public delegate bool MouseMoveHandler(object sender, MouseButtonEventArgs e);

        public event MouseMoveHandler MouseMoveEvent;

        public int iThread;

        private IntPtr hHook = IntPtr.Zero;
        private Win32Api.HookProc hookProc;//保持委托不被回收

        public void SetHook()
        {
            if (hHook != IntPtr.Zero)
                return;
            hookProc = MouseHookProc;
            hHook = Win32Api.SetWindowsHookEx(Win32Api.WH_MOUSE, hookProc, IntPtr.Zero, iThread);
        }

        public void UnHook()
        {
            if (hHook == IntPtr.Zero)
                return;
            Win32Api.UnhookWindowsHookEx(hHook);
            hHook = IntPtr.Zero;
        }

        private IntPtr MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            MouseMoveHandler handler = MouseMoveEvent;
            if (nCode >= 0 && handler != null)
            {
                RoutedEvent routedEvent = null;
                MouseButton button = MouseButton.Left;
                switch ((int)wParam)
                {
                    case 0x200: routedEvent = UIElement.MouseMoveEvent; break;//WM_MOUSEMOVE
                    case 0x20A: routedEvent = UIElement.MouseWheelEvent; break;//WM_MOUSEWHEEL
                    case 0x201: routedEvent = UIElement.MouseDownEvent; break;//WM_LBUTTONDOWN
                    case 0x202: routedEvent = UIElement.MouseUpEvent; break;//WM_LBUTTONUP
                    case 0x204: routedEvent = UIElement.MouseDownEvent; button = MouseButton.Right; break;//WM_RBUTTONDOWN
                    case 0x205: routedEvent = UIElement.MouseUpEvent; button = MouseButton.Right; break;//WM_RBUTTONUP
                    case 0x207: routedEvent = UIElement.MouseDownEvent; button = MouseButton.Middle; break;//WM_MBUTTONDOWN
                    case 0x208: routedEvent = UIElement.MouseUpEvent; button = MouseButton.Middle; break;//WM_MBUTTONUP
                }
                if (routedEvent != null && !handler(this, new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, button) { RoutedEvent = routedEvent }))
                {
                    return (IntPtr)1;
                }
            }
            return Win32Api.CallNextHookEx(hHook, nCode, wParam, lParam);
        }
    }
}
