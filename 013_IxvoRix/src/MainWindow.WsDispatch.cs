/*
 * Routes each websocket message to a handler chosen by its JSON type field, using exact,
 * case-sensitive string matches; a message whose type matches no branch is dropped without any
 * action.
 */
using IxvoRix.BWebSocket;
using System.Windows;
using WebSocketSharp.Server;
using log4net;
using Process = System.Diagnostics.Process;
using System.Timers;
using Point = System.Windows.Point;
using Newtonsoft.Json;
using Directory = System.IO.Directory;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;



namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Parses the raw text into a dynamic object; if the type field is missing, obj.type is
        /// null and no branch runs. Invalid JSON makes DeserializeObject throw, and nothing here
        /// catches it. "answer" and "tutor" carry the same label but go to different handlers.
        /// </summary>
        private void Behavior_OnWsMessage(WsMessageEventArgs args)
        {
            logger.Debug("Main收到WS消息:" + args.Args.Data);
            dynamic obj = JsonConvert.DeserializeObject(args.Args.Data);
            //如果是class
            if (obj.type == "class")
            {
                HandleClassWsMessage(obj);
            }
            //如果是白板
            else if (obj.type == "board")
            {
                HandleBoardWsMessage(obj);
            }
            //同屏
            else if (obj.type == "record")
            {
                HandleRecordWsMessage(obj);
            }
            //问答
            else if (obj.type == "answer")
            {
                HandleAnswerWsMessage(obj);
            }
            //截屏
            else if (obj.type == "screenshot")
            {
                HandleScreenShotWsMessage(obj);
            }
            //翻页
            else if (obj.type == "page")
            {
                HandlePageWsMessage(obj);
            }
            //设备
            else if (obj.type == "device")
            {
                HandleDeviceWsMessage(obj);
            }
            //问答
            else if (obj.type == "tutor")
            {
                HandleTutorWsMessage(obj);
            }
            //异步操作
            else if (obj.type == "ajax")
            {
                HandleAjaxWsMessage(obj);
            }
            //切换课程类型
            else if (obj.type == "liveCourseType")
            {
                HandleChangeTypeWsMessage(obj);
            }
            else if (obj.type == "login")
            {
                HandleLoginWsMessage(obj);
            }
            else if (obj.type == "socket")
            {
                HandleSocketWsMessage(obj);
            }
        }
    }
}
