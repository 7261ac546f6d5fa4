/*
 * Handles page, socket and answer messages from the web socket and runs an answer session around
 * an external AnswerQuestion.exe. An "open" answer message records whether the pen is connected
 * and then launches that process with quoted session arguments on the UI thread. StartAnswer saves
 * the pen assistant's board size, origin, screen size and change type into App. It then switches
 * the assistant to answer mode with the canvas size and origin it is given. EndAnswer writes those
 * saved values back, so the two calls must pair in that order. Both notify page clients through
 * SendWsMessage when any are connected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IxvoRix.BWebSocket;
using IxvoRix.BWebSocket.Behavior;
using HyPenAssis;
using log4net;
using Newtonsoft.Json;
namespace IxvoRix
{
    public partial class MainWindow : Window
    {

        /// <summary>
        ///     处理页面ws
        /// </summary>
        /// <param name="message"></param>
        private void HandlePageWsMessage(dynamic message)
        {
            // 只有生成图片的消息要等图片生成完，截图后或其他状态不再等待，上传板书才能继续
            isWaitCreateImg = message.state == "img" || message.state == "area";
            dynamic data = message.data;
            if (message.state == "img")
            {
                this.logger.Info((object)"base64开始生成图片");
                // isWaitCreateImg stays true after this call; only the area branch clears it in
                // this method.
                this.Base64ToImage(data);
            }
            else
            {
                // Any other state returns here with isWaitCreateImg already false.
                if (!(message.state == "area"))
                    return;
                this.logger.Info((object)"根据area开始生成图片");
                this.GetScreenSnapshot(data);
                isWaitCreateImg = false;
            }
        }
        /// <summary>
        /// 处理SocketWs
        /// </summary>
        /// <param name="message"></param>
        private void HandleSocketWsMessage(dynamic message)
        {
            // Only init messages are acted on; their data is the string handed to the socket
            // client's InitClient.
            if (message.state != "init")
                return;
            string info = (string)message.data;
            try
            {
                // Errors from InitClient are logged, not rethrown.
                this.evnevexWebSockerClient.InitClient(info);
            }
            catch (Exception ex)
            {
                this.logger.Error("连接失败" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 处理答疑相关的数据
        /// </summary>
        /// <param name="message"></param>
        private void HandleAnswerWsMessage(dynamic message)
        {
            // Other answer states are ignored.
            if (message.state == "open")
                this.AnswerBoardStart(message);
        }


        /// <summary>
        /// 获取设备是否连接设备
        /// </summary>
        /// <param name="message"></param>
        private void AnswerBoardStart(dynamic message)
        {
            // The pen state is captured before the process starts because it is passed to that
            // process as an argument.
            if (!hypenAssis.IsPenConnected)
            {
                HyPenAssis.HyPenAssis.IsBeforeAnswerConnected = false;
            }
            else
            {
                HyPenAssis.HyPenAssis.IsBeforeAnswerConnected = true;
            }
            StartAnswerQuestion();
        }

        /// <summary>
        /// 开启答疑
        /// </summary>
        public void StartAnswerQuestion()
        {
            // Dispatcher.Invoke is synchronous, so a caller on another thread waits until the
            // process has started or the error box is dismissed.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // The executable is resolved from the application base directory, and
                    // UseShellExecute false starts it directly with the arguments as given.
                    ProcessStartInfo startInfo = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "AnswerQuestion.exe");
                    startInfo.UseShellExecute = false;
                    Int64 hwnd = LivingWindowHandle.ToInt64();
                    // Twelve positional values, each wrapped by QuoteArgument, so a value
                    // containing spaces or quotes still arrives as one argument in this order.
                    startInfo.Arguments = string.Join(" ", new string[] { QuoteArgument(App.liveCourseCode), QuoteArgument(App.cookieKey), QuoteArgument(App.cookieVal), QuoteArgument(App.BASE_URL), QuoteArgument(App.isFamous), QuoteArgument(App.areaCode), QuoteArgument(App.CITY_HPST_URL), QuoteArgument(hwnd.ToString()), QuoteArgument(HyPenAssis.HyPenAssis.IsBeforeAnswerConnected.ToString()), QuoteArgument(App.cityPath), QuoteArgument(App.loginAccount), QuoteArgument("bjylive") });
                    this.answerProc.StartInfo = startInfo;
                    // A missing executable makes Start throw, which shows the error box and logs
                    // the exception.
                    this.answerProc.Start();
                    this.logger.Debug("打开答疑窗口成功");
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("打开答疑窗口错误,请重试。", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                    this.logger.Error("打开答疑窗口错误" + ex.Message, ex);
                }
                
            }));
            
        }

        /// <summary>
        /// 为命令行参数加引号并转义
        /// </summary>
        /// <param name="value"></param>
        private static string QuoteArgument(object value)
        {
            // Convert.ToString turns null into an empty string, so a null value becomes an empty
            // pair of quotes.
            string text = Convert.ToString(value) ?? string.Empty;
            StringBuilder builder = new StringBuilder("\"");
            // Backslashes are counted, not copied, until the next character shows whether they
            // come before a quote.
            int backslashes = 0;
            foreach (char ch in text)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    // Before a quote, each pending backslash is doubled and one more escapes the
                    // quote; for example, a\"b becomes "a\\\"b".
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes not followed by a quote are literal and are copied unchanged;
                    // for example, C:\dir stays C:\dir.
                    builder.Append('\\', backslashes);
                }
                builder.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they do not escape the closing quote; for
            // example, C:\dir\ becomes "C:\dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// 结束答疑
        /// </summary>
        public void EndAnswerQuestion()
        {
            try
            {
                // Exceptions from restoring state or from notifying clients are logged, so callers
                // of this wrapper never see them.
                this.EndAnswer();
            }
            catch (Exception ex)
            {
                this.logger.Error("结束答疑" + ex.Message, ex);
            }
        }


        /// <summary>
        /// 开始答疑
        /// </summary>
        /// <param name="hand"></param>
        /// <param name="CanvasWidth"></param>
        /// <param name="CanvasHeight"></param>
        /// <param name="p1X"></param>
        /// <param name="p1Y"></param>
        public void StartAnswer(string hand, string CanvasWidth, string CanvasHeight, string p1X, string p1Y)
        {
            try
            {
                // The opened notice is sent only when lstWsBehavior lists at least one page
                // connection.
                if (this.lstWsBehavior.Count > 0)
                {
                    string message = "{\"type\":\"answer\",\"state\":\"opened\"}";
                    this.SendWsMessage(message);
                }
                this.IsAnswer = true;
                this.ChangeAnswerStaus("10");
                // These saved copies are what EndAnswer restores, so a second StartAnswer before
                // EndAnswer would save the answer-mode values instead.
                App.hypenAssiswidth = HyPenAssis.HyPenAssis.width;
                App.hypenAssisheight = HyPenAssis.HyPenAssis.height;
                App.hypenAssisp0 = HyPenAssis.HyPenAssis.p0;
                App.hypenAssisScreenwidth = HyPenAssis.HyPenAssis.Screenwidth;
                App.hypenAssisScreenheight = HyPenAssis.HyPenAssis.Screenheight;
                App.hypenAssisChangeType = HyPenAssis.HyPenAssis.ChangeType;
                // ChangeType is switched only after its previous value has been saved above.
                HyPenAssis.HyPenAssis.ChangeType = "answer";
                try
                {
                    this.logger.Info("答疑窗口句柄" + hand);
                    this.logger.Info("答疑窗口change," + hand + ",0,0," + mainScreenwidth.ToString() + "," + (mainScreenheight - 40).ToString());
                }
                catch (Exception ex)
                {
                    this.logger.Error("切换答疑错误" + ex.Message, ex);
                }
                try
                {
                    // A non-numeric size makes Convert.ToInt32 throw. The inner catch then logs it
                    // and skips the later assignments, including p1, while IsAnswer and ChangeType
                    // keep their new values.
                    HyPenAssis.HyPenAssis.Answerwidth = Convert.ToInt32(CanvasWidth);
                    HyPenAssis.HyPenAssis.Answerheight = Convert.ToInt32(CanvasHeight);
                    // The width runs from the leftmost working-area left to the rightmost
                    // working-area right; for example, two 1920-wide screens side by side give
                    // 3840.
                    HyPenAssis.HyPenAssis.Screenwidth = System.Windows.Forms.Screen.AllScreens.Max(x => x.WorkingArea.Right) - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Left);
                    // The height runs from the topmost working-area top to the lowest full-bounds
                    // bottom. One 1920x1080 screen with a 48-pixel bottom taskbar gives 1080 - 0 =
                    // 1080.
                    HyPenAssis.HyPenAssis.Screenheight = System.Windows.Forms.Screen.AllScreens.Max(x => x.Bounds.Bottom) - System.Windows.Forms.Screen.AllScreens.Min(x => x.WorkingArea.Top);
                    HyPenAssis.HyPenAssis.p1.X = Convert.ToInt32(p1X);
                    HyPenAssis.HyPenAssis.p1.Y = Convert.ToInt32(p1Y);

                }
                catch (Exception ex)
                {
                    this.logger.Error("设置答疑画板位置错误" + ex.Message, ex);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("开始答疑后画板保存状态" + ex.Message, ex);
            }
        }


        /// <summary>
        /// 结束答疑
        /// </summary>
        public void EndAnswer()
        {
            // Restores the values StartAnswer saved in App; if StartAnswer never ran, these are
            // whatever App held before.
            this.IsAnswer = false;
            HyPenAssis.HyPenAssis.width = App.hypenAssiswidth;
            HyPenAssis.HyPenAssis.height = App.hypenAssisheight;
            HyPenAssis.HyPenAssis.p0 = App.hypenAssisp0;
            HyPenAssis.HyPenAssis.Screenwidth = App.hypenAssisScreenwidth;
            HyPenAssis.HyPenAssis.Screenheight = App.hypenAssisScreenheight;
            HyPenAssis.HyPenAssis.ChangeType = App.hypenAssisChangeType;
            ChangeAnswerStaus("20");
            if (this.lstWsBehavior.Count > 0)
            {
                string message = "{\"type\":\"answer\",\"state\":\"closed\"}";
                this.SendWsMessage(message);
            }
            try
            {
                this.logger.Info("LivingWindowHandle" + LivingWindowHandle.ToString());
                // Sends the record window a comma-separated change command with the living window
                // handle and this window's top, left, width and height, in that order.
                SendMessage(MainWindow.RecordWindowHandle, "change," + LivingWindowHandle.ToString() + "," + Top.ToString() + "," + Left.ToString() + "," + (ActualWidth).ToString() + "," + (ActualHeight).ToString());
            }
            catch (Exception e)
            {
                this.logger.Error("切换答疑");
            }
        }
    }
}
