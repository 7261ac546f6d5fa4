/*
 * Positions and connects the handwriting pen board and reports its state to the page over the
 * WebSocket. BoardSizeLocaionChange converts the board rectangle reported by the page into
 * coordinates relative to the top-left of the whole multi-monitor desktop and stores them in
 * static HyPenAssis fields. HypenConnect retries the first connection, starts the assistant's
 * timer and hands over to OnBoardStart. OnBoardStart connects if needed and, when a page is
 * registered, sends either a disconnect code (-3 or -1) or the sequence desktopconnected (answer
 * mode only), connected, set_area, open. IsShowNotice decides the seven-day notice from the
 * last-login date kept in the settings file.
 */
using IxvoRix.BWebSocket.Behavior;
using IxvoRix.HelpWindows;
using HyPenAssis;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Point = System.Drawing.Point;
using Screen = System.Windows.Forms.Screen;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private void BoardSizeLocaionChange(dynamic message)
        {
            //定位手写板   ，手写板 校准
            messageLeft = Convert.ToInt32(message.data.left);
            messageTop = Convert.ToInt32(message.data.top);

            // PointToScreen turns the page's client coordinates into screen coordinates.
            Point sizelocaion = bjyHost._form.PointToScreen(new Point(Convert.ToInt32(message.data.left), Convert.ToInt32(message.data.top)));
            // Subtracting the smallest working-area Left and Top across all screens makes the
            // origin the desktop's top-left corner. For example, with a monitor whose Left is
            // -1920, screen X 100 becomes 2020.
            sizelocaion.X -= Screen.AllScreens.Min(x=>x.WorkingArea.Left);
            sizelocaion.Y -= Screen.AllScreens.Min(x=>x.WorkingArea.Top);
            HyPenAssis.HyPenAssis.width = Convert.ToInt32(message.data.width);
            HyPenAssis.HyPenAssis.height = Convert.ToInt32(message.data.height);
            HyPenAssis.HyPenAssis.p0 = sizelocaion;
            // The width spans from the leftmost working-area Left to the rightmost working-area
            // Right.
            HyPenAssis.HyPenAssis.Screenwidth = Screen.AllScreens.Select(x => x.WorkingArea.Right).Max() - Screen.AllScreens.Select(x => x.WorkingArea.Left).Min();
            // The height runs from the topmost working-area Top down to the lowest screen-bounds
            // Bottom.
            HyPenAssis.HyPenAssis.Screenheight = Screen.AllScreens.Select(x => x.Bounds.Bottom).Max() - Screen.AllScreens.Select(x => x.WorkingArea.Top).Min();
        }

        private void SetHypenWindow_Closed(object sender, EventArgs e)
        {
            // Messages go out only when the window closed with isClose set; errType -3 and -1 map
            // to the matching disconnect code, and any other value sends nothing.
            if (setHypenWindow.isClose)
            {
                if (setHypenWindow.errType == -3)
                {
                    string connor = "{\"type\":\"board\",\"state\":\"disconnect\",\"data\":{\"msg\":-3}}";
                    SendWsMessage(connor);
                }
                else if (setHypenWindow.errType == -1)
                {
                    string connor = "{\"type\":\"board\",\"state\":\"disconnect\",\"data\":{\"msg\":-1}}";
                    SendWsMessage(connor);
                }
            }
        }

        /// <summary>
        /// 连接手写板（7860），连接后显示手写板，设置手写板区域，打开手写板
        /// </summary>
        public void HypenConnect()
        {
            try
            {
                int i = 0;
                bool isSuccess = hypenAssis.FirstConnectHyPen();
                // The loop always runs four times with i going 1 to 4. It sleeps and retries only
                // while the connection has failed, so there are at most five connection attempts
                // in total.
                while (i <= 3) {
                    i++;
                    logger.Debug("第" + i + "次尝试连接手写板结果：" + isSuccess.ToString());
                        if (isSuccess==false)
                        {
                        Thread.Sleep(1000 );
                        isSuccess = hypenAssis.FirstConnectHyPen();
                    }
                }
                // After the loop i is always 4, so this line logs the final result, not the
                // attempt count.
                logger.Debug("第" + i + "次尝试连接手写板结果：" + isSuccess.ToString());

                // The code goes on even when every attempt failed; OnBoardStart makes its own
                // Connect call and reports the failure to the page.
                hypenAssis.StartTimer();
                // "answer" is kept because OnBoardStart sends desktopconnected only in that mode;
                // any other value is replaced by "wrap".
                if (HyPenAssis.HyPenAssis.ChangeType != "answer")
                {
                    HyPenAssis.HyPenAssis.ChangeType = "wrap";
                }
                OnBoardStart();
            }
            catch (Exception ex)
            {
                logger.Error("HyPenstart" + ex.Message, ex);
            }
        }

        public void CancelConnect()
        {
            try
            {
                // The answer window is told to cancel through a string message to its handle.
                SendMessage(AnswerQuestionHandle, "cancelhypen");
            }
            catch (Exception ex)
            {
                logger.Error("取消连接错误" + ex.Message, ex);
            }
        }

        private void OnBoardStart()
        {
            // Connect is attempted only when the pen is not yet connected; the else branch repeats
            // the success messages without reconnecting.
            if (hypenAssis.IsPenConnected == false)
            {
                int isconnent = hypenAssis.Connect();
                logger.Debug("isConnect:" + isconnent);
                // Only a return of 1 counts as connected. -3 is reported as is, and every other
                // value is reported as -1.
                if (isconnent != 1) //没连接成功
                {
                    // With no registered page behavior, the result is dropped silently.
                    if (lstWsBehavior.Count > 0)
                    {
                        if (isconnent == -3)
                        {
                            string connor = "{\"type\":\"board\",\"state\":\"disconnect\",\"data\":{\"msg\":-3}}";
                            SendWsMessage(connor);
                        }
                        else
                        {
                            string connor = "{\"type\":\"board\",\"state\":\"disconnect\",\"data\":{\"msg\":-1}}";
                            SendWsMessage(connor);
                        }
                            
                    }
                }
                else //连接成功
                {
                    // IsClose is cleared before messages go out so the assistant treats the board
                    // as open.
                    hypenAssis.IsClose = false;
                    //send connected info 
                    if (lstWsBehavior.Count > 0)
                    {
                        if (HyPenAssis.HyPenAssis.ChangeType == "answer")
                        {
                            string board = "{\"type\":\"board\",\"state\":\"desktopconnected\"}";
                            SendWsMessage(board);
                        } 

                        // The order connected, set_area, open is kept in both branches; set_area
                        // carries the pen canvas width and height.
                        string boarded = "{\"type\":\"board\",\"state\":\"connected\"}";
                        SendWsMessage(boarded);
                        //PEN_CANVAS_WIDTH
                        //send the width and heigth  
                        string area = "{\"type\":\"board\",\"state\":\"set_area\",\"data\":{\"width\":"+ HyPenAssis.HyPenAssis.PEN_CANVAS_WIDTH  + ",\"height\": " + HyPenAssis.HyPenAssis.PEN_CANVAS_HEIGHT  + "}}";
                        SendWsMessage(area);
                        //open handpen
                        string open = "{\"type\":\"board\",\"state\":\"open\"}";
                        SendWsMessage(open);
                        // In answer mode the answer window also learns that the pen opened.
                        if (IsAnswer)
                        {
                            SendMessage(AnswerQuestionHandle, "openedhypen");
                        }
                    }
                }
            }
            else
            {
                hypenAssis.IsClose = false;

                if (lstWsBehavior.Count > 0)
                {
                    if (HyPenAssis.HyPenAssis.ChangeType == "answer")
                    {
                        string board = "{\"type\":\"board\",\"state\":\"desktopconnected\"}";
                        SendWsMessage(board);
                    }
                    //send connected info 
                    string boarded = "{\"type\":\"board\",\"state\":\"connected\"}";
                    SendWsMessage(boarded);
                    //send the width and heigth  
                    string area = "{\"type\":\"board\",\"state\":\"set_area\",\"data\":{\"width\":" + HyPenAssis.HyPenAssis.PEN_CANVAS_WIDTH + ",\"height\": " + HyPenAssis.HyPenAssis.PEN_CANVAS_HEIGHT + "}}";
                    SendWsMessage(area);
                    //open handpen
                    string open = "{\"type\":\"board\",\"state\":\"open\"}";
                    SendWsMessage(open);
                    if (IsAnswer)
                    {
                        SendMessage(AnswerQuestionHandle, "openedhypen");
                    }
                
                }
            }
        }

        //初始化七天提醒 返回true代表超过7天没有登录
        private bool IsShowNotice()
        {
            try
            {
                // Starting at 8 makes a missing settings file count as more than seven days since
                // login.
                int nextdate = 8;
                //返回最新登陆时间天数
                string path = App.SETTING_PATH;
                if (File.Exists(path))
                {
                    // The first line of the file must parse as a date. Its whole-day difference
                    // from today decides the result, so a login 10 days ago gives 10, which is at
                    // least 7 and returns true.
                    string lastlogintime = System.IO.File.ReadAllLines(path)[0];
                    DateTime nextTime = Convert.ToDateTime(lastlogintime);
                    nextdate = (DateTime.Today - nextTime).Days;
                }
                if (nextdate >= 7)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // An empty file or an unparsable date returns false, so no notice is shown.
                logger.Error("7天提示错误", ex);
                return false;
            }
        }

    }
}
