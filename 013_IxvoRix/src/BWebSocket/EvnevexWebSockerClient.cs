/*
 * Client for the classroom message server, built on websocket-sharp. InitClient must be called
 * first: it creates the socket, wires the handlers and connects. When the connection opens, a
 * login message with the current user and course codes is sent, and a timer starts sending a
 * heartbeat every ten seconds. On an error the client waits one second and reconnects, and WsClose
 * closes the socket and disposes the timer. All sends go through SendWsMessage, which logs every
 * outcome and keeps failures from reaching callers.
 */
namespace IxvoRix.BWebSocket
{
    using log4net;
    using Newtonsoft.Json;
    using System;
    using System.Threading;
    using WebSocketSharp;

    public class EvnevexWebSockerClient
    {
        private ILog logger = LogManager.GetLogger("EvnevexWebSockerClient");
        public WebSocket ws;
        private object locker = new object();
        public Timer timer;

        /// <summary>初始化客户端</summary>
        /// <param name="host">服务器地址</param>
        public void InitClient(string host)
        {
            ws = new WebSocket(host);
            // Handlers are attached before Connect so that the open event raised during the
            // connect is not missed.
            ws.OnOpen += Ws_OnOpen;
            ws.OnMessage += Ws_OnMessage;
            ws.OnError += Ws_OnError;
            try
            {
                // Connect blocks until the handshake finishes; if it throws, the error is only
                // logged and ws stays assigned but not open.
                ws.Connect();
            }
            catch (Exception e)
            {
                logger.Error("WebSockerClient连接出错" + e.Message, e);
            }
        }

        private void Ws_OnMessage(object sender, MessageEventArgs e)
        {
            logger.Info("WebSockerClient连接收到" + e.Data);
        }

        /// <summary>Ws错误处理事件</summary>
        /// <param name="sender">发送端</param>
        /// <param name="e">事件参数</param>
        private void Ws_OnError(object sender, ErrorEventArgs e)
        {
            logger.Error($"WebSockerClient连接出错，进行重连");
            // Waits one second on the event thread, then reconnects the same WebSocket instance; a
            // successful reopen runs Ws_OnOpen and sends login again.
            Thread.Sleep(1000);
            ws.Connect();
        }

        /// <summary>Ws打开处理事件</summary>
        /// <param name="sender">发送端</param>
        /// <param name="e">事件参数</param>
        private void Ws_OnOpen(object sender, EventArgs e)
        {
            SocketData socketData = new SocketData()
            {
                userCode = App.useCode,
                userRole = 10,
                courseCode = App.liveCourseCode
            };
            string login = JsonConvert.SerializeObject(new EvnevexWebSocketMessageEntity()
            {
                type = "login",
                state = null,
                data = socketData
            });
            // Login goes out before the heartbeat starts, so the server learns who is connected
            // first.
            SendWsMessage(login);
            StartHeartBeat();
        }

        /// <summary>开始发送心跳消息</summary>
        public void StartHeartBeat()
        {
            if (timer == null)
            {
                // First heartbeat after 100 ms, then every 10 000 ms. The null check means a
                // reopen after a reconnect keeps the running timer instead of adding a second one.
                timer = new Timer(new TimerCallback(ConnectTimerInvoker), null, 100, 10000);
            }
        }

        /// <summary>关闭心跳消息计时器</summary>
        public void DisTimer()
        {
            try
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
            catch (Exception err)
            {
                logger.Error("关闭计时器失败" + err.Message, err);
            }
        }

        /// <summary>发送心跳消息回调函数</summary>
        /// <param name="obj">参数</param>
        public void ConnectTimerInvoker(object obj)
        {
            // Timer callbacks run on pool threads and can overlap when a send is slow. The lock
            // sends heartbeats one at a time, and the null check drops a tick that arrives after
            // DisTimer.
            lock (locker)
            {
                try
                {
                    if (timer == null)
                        return;
                    string heartBeat = "{\"type\":\"heart_beat\"}";
                    SendWsMessage(heartBeat);
                }
                catch (Exception err)
                {
                    logger.Error("计时器错误" + err.Message, err);
                }
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="msg"></param>
        public void SendWsMessage(string msg)
        {
            try
            {
                if (ws != null)
                {
                    ws.Send(msg);
                    logger.Info("WebSockerClient发送成功" + msg);
                }
                else
                {
                    logger.Warn("WebSockerClient 未连接");
                }
            }
            catch (Exception ex)
            {
                // Send failures stop here: they are logged along with the message text and never
                // reach the caller.
                logger.Error("WebSockerClientWS :" + msg + "。消息错误：" + ex.Message, ex);
            }
        }

        /// <summary>关闭WebSocket</summary>
        public void WsClose()
        {
            // Does nothing if InitClient was never called.
            if (ws != null)
            {
                ws.Close();
                DisTimer();
            }
        }
    }
}
