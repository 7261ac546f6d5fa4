/*
 * Wraps Dispatcher.BeginInvoke so that each queued delegate writes a debug log line when it is
 * queued and another when it completes. Each line records the calling method and the time in
 * milliseconds from queuing to completion. The two overloads differ only in whether a
 * DispatcherPriority is passed on.
 */
using log4net;
using System;
using System.Windows.Threading;

namespace jaltatro.Common
{
    public static class DispatcherExtension
    {
        private static ILog logger = LogManager.GetLogger("DispatcherExtension");

        /// <summary>
        /// Frame 1 of the stack trace is the method that called this one, and its name goes into
        /// the log. The start timestamp is taken before queuing, so "elapsed" covers both the wait
        /// in the queue and the run. A null text shows up as empty in the log.
        /// </summary>
        public static DispatcherOperation BeginInvokeLogged(this Dispatcher dispatcher, Delegate action, string text = null)
        {
            var method = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod();
            string methodName = method.Name;
            string className = method.ReflectedType.FullName;
            var now = DateTime.Now;
            long timestamp = now.GetTimestamp();
            var msg = $"BeginInvokeLogged {text} begin caller={className}.{methodName}, timestamp={timestamp}";
            var endMsg = $"BeginInvokeLogged {text} end caller={className}.{methodName}, timestamp={timestamp}";

            logger.Debug(msg);
            DispatcherOperation task = dispatcher.BeginInvoke(action, null);
            // Completed fires after the delegate has run. The handler measures elapsed time from
            // the timestamp taken before queuing.
            task.Completed += (sender, e) =>
            {
                long timestamp2 = DateTime.Now.GetTimestamp();
                logger.Debug($"{endMsg}, elapsed={timestamp2 - timestamp}");
            };
            return task;
        }

        /// <summary>
        /// This overload is the same as the one above, except that it passes the priority to
        /// BeginInvoke.
        /// </summary>
        public static DispatcherOperation BeginInvokeLogged(this Dispatcher dispatcher, Delegate action, DispatcherPriority priority, string text = null)
        {
            var method = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod();
            string methodName = method.Name;
            string className = method.ReflectedType.FullName;
            var now = DateTime.Now;
            long timestamp = now.GetTimestamp();
            var msg = $"BeginInvokeLogged {text} begin caller={className}.{methodName}, timestamp={timestamp}";
            var endMsg = $"BeginInvokeLogged {text} end caller={className}.{methodName}, timestamp={timestamp}";

            logger.Debug(msg);
            DispatcherOperation task = dispatcher.BeginInvoke(action, priority, null);
            task.Completed += (sender, e) =>
            {
                long timestamp2 = DateTime.Now.GetTimestamp();
                logger.Debug($"{endMsg}, elapsed={timestamp2 - timestamp}");
            };
            return task;
        }
    }
}
