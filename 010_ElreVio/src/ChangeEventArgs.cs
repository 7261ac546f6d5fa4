/*
 * Routed event arguments for PPTview's PPTChange event; pageid carries the wParam of the
 * slide-change message the host received.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ElreVio
{
  public  class ChangeEventArgs : RoutedEventArgs
    {
      public ChangeEventArgs(RoutedEvent rountedEvent, object source)
          :base(rountedEvent,source)
      {
      }
      public IntPtr pageid
      {
          get;
          set;
      }
    }
}
