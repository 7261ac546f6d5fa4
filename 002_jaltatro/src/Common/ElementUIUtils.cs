/*
 * UI helpers for WPF. One collects every descendant of a given type by walking the visual tree.
 * The other stops repeated clicks by disabling elements for Const.CLICK_LIMIT_TIME. Re-enabling
 * happens through Application.Current.Dispatcher using BeginInvokeLogged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace jaltatro.Common
{
    public class ElementUIUtils
    {
        /// <summary>
        /// This is a depth-first, pre-order walk. A child that matches is added and then still
        /// searched, so matches nested inside other matches are included. Any exception makes that
        /// level return null instead of a partial list. Callers inside the recursion skip a null
        /// result.
        /// </summary>
        public static List<T> FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            try
            {
                List<T> lst = new List<T>();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child is T)
                    {
                        lst.Add((T)child);
                        List<T> chList = FindVisualChild<T>(child);
                        if (chList != null)
                        {
                            lst.AddRange(chList);
                        }
                    }
                    else
                    {
                        List<T> childOfChildren = FindVisualChild<T>(child);
                        if (childOfChildren != null)
                        {
                            lst.AddRange(childOfChildren);
                        }
                    }
                }
                return lst;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This must be called on the UI thread, because IsEnabled is set here directly. A
        /// thread-pool thread sleeps for 3000 ms and then queues the re-enable on the application
        /// dispatcher. Calling it again during the wait starts a second, independent timer.
        /// </summary>
        public static void LimitButtonClick(params FrameworkElement[] elements)
        {
            foreach (FrameworkElement fe in elements)
            {
                fe.IsEnabled = false;
            }
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(Const.CLICK_LIMIT_TIME);
                Application.Current.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    foreach (FrameworkElement fe in elements)
                    {
                        fe.IsEnabled = true;
                    }

                }));
            });
        }
    }
}
