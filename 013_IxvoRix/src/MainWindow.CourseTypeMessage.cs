/*
 * Handles a course-switch socket message by showing a notice on the UI thread, then ending the
 * whole process.
 */
using log4net;
using System.Windows;
using System;

namespace IxvoRix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 切换直播课程WS消息
        /// </summary>
        /// <param name="message"></param>
        private void HandleChangeTypeWsMessage(object message)
        {
            try
            {
                // BeginInvoke only queues the work, so the catch below sees scheduling failures,
                // not errors from the dialog or shutdown.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MessageBox.Show($"直播课已切换，请重新进入");
                    this.Close();
                    Environment.Exit(0);
                }));
            }
            catch (Exception ex)
            {
                logger.Error($"直播课已切换{ex.Message}", ex);
            }
        }
    }
}
