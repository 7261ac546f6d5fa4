/*
 * Reacts to drawing-board websocket messages by switching on their state field. Size and direction
 * changes go to BoardSizeLocaionChange and reopen the pen assistant. start and end open or tear
 * down the annotation window, and setType switches between manual and automatic coordinate setting
 * or resets the offsets. Window work runs through Dispatcher.Invoke so it happens on the UI
 * thread, while the static HyPenAssis settings are changed directly.
 */
using IxvoRix.HelpWindows;
using HyPenAssis;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 处理画板的websocket消息
        /// </summary>
        private void HandleBoardWsMessage(dynamic message) 
        {
           
            // Each branch compares the dynamic state to a string; states not listed, and
            // changeType, do nothing.
            if (message.state == "change")
            {
               
                var data = message.data;
                BoardSizeLocaionChange(message);

                hypenAssis.IsClose = false;
            }
            else if (message.state == "changeDirection")
            {
                var data = message.data;
                BoardSizeLocaionChange(message);
                hypenAssis.IsClose = false;
                // Any direction other than horizontal is stored as vertical.
                if (data.direction== "horizontal")
                {
                    HyPenAssis.HyPenAssis.Direction = "horizontal";
                }
                else
                {
                    HyPenAssis.HyPenAssis.Direction = "vertical";
                }
            }
            else if (message.state == "start")//点击开始批注
            {
                // Invoke blocks the caller until the window exists on the UI thread; the Closed
                // handler is attached before the window is shown.
                Dispatcher.Invoke(delegate {
                    setHypenWindow =new SetHypenWindow();
                    setHypenWindow.Closed += SetHypenWindow_Closed;
                    setHypenWindow.ShowWindow(this);
                });
            }
            else if (message.state == "end")//结束批注
            {
                // The assistant's timer is stopped and the assistant is marked closed before
                // Dispose; the board window is then hidden and the annotation window closed on the
                // UI thread.
                hypenAssis.DisTimer();
                hypenAssis.IsClose = true;
                hypenAssis.Dispose();
                Dispatcher.Invoke(delegate
                {
                    setBoardWindow?.Hide();
                    HyPenAssis.HyPenAssis.isSetting = false;
                    setHypenWindow.Close();
                });
            }
            else if (message.state == "changeType")
            {
            }
            else if (message.state == "setViewArea")//设置画板可视范围
            {
                var data = message.data;
                // Top and bottom are converted to doubles and kept as static view bounds.
                HyPenAssis.HyPenAssis.ViewAreaTop = Convert.ToDouble(data.top);
                HyPenAssis.HyPenAssis.ViewAreaBottom = Convert.ToDouble(data.bottom);
            }
            else if (message.state == "scrollEnd")//滚动到底部标记为底部已到达
            {
                hypenAssis.ScrollEnd = true;
            }
            else if (message.state == "setType")//设置发射激光类型
            {
                var data = message.data;
                // Manual mode first ends an active wrapai point setting; the board window is
                // created on first use and reused afterwards.
                if (data == "hand")//手动设置坐标
                {
                    Dispatcher.Invoke(delegate {
                        if (HyPenAssis.HyPenAssis.ChangeType == "wrapai")
                        {
                            HyPenAssis.HyPenAssis.OverSetPoint();
                        }
                        if (setBoardWindow == null)
                        {
                            setBoardWindow = new SetBoardWindow();
                        }
                        setBoardWindow.ShowWindow("hand");
                    });
                }
                else if (data == "ai")//自动算法设置坐标
                {
                    Dispatcher.Invoke(delegate {
                        if (setBoardWindow == null)
                        {
                            setBoardWindow = new SetBoardWindow();
                        }
                        // Automatic mode always ends the current point setting before showing the
                        // window.
                        HyPenAssis.HyPenAssis.OverSetPoint();
                        setBoardWindow.ShowWindow("ai");
                    });
                }
                else if (data == "rest")//消除算法计算坐标，回到初始位置
                {
                    if (setBoardWindow != null)
                    {
                        Dispatcher.Invoke(delegate {
                            setBoardWindow.txtSetX.Text = "0";
                            setBoardWindow.txtSetY.Text = "0";
                            setBoardWindow.OverSet();
                        });
                    }
                    // The static type and offsets are reset even when no board window exists, so
                    // the pen returns to 0,0.
                    HyPenAssis.HyPenAssis.ChangeType = "wrap";
                    HyPenAssis.HyPenAssis.OffsetX = 0;
                    HyPenAssis.HyPenAssis.OffsetY = 0;
                }
            }
        }
    }
}
