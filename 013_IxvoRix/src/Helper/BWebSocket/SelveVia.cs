/*
 * Keeps one websocket-sharp client connected to WS_URL, sends protobuf Message frames, and passes
 * each received frame to MessageDelegate. ConnectWebSocket builds and opens the client. OnOpen
 * starts a heartbeat thread that sends a Ping every five seconds and resets App.CONNECT_COUNT.
 * OnClose raises that count and calls Reconnection, which rebuilds the client while the count is
 * under 20 and App.IS_BREAK is false. The handlers, the heartbeat thread and callers all share
 * wsClient, and WS_URL must be set before ConnectWebSocket runs.
 */
using IxvoRix.Helper.BWebSocket.Entity;
using log4net;
using System;
using System.Text;
using System.Threading;
using WebSocketSharp;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using jaltatro.Common;
namespace IxvoRix.Helper.BWebSocket
{
    /// <summary>
    /// 巡课系统上课webSocket客户端
    /// </summary>
  public  class SelveVia
    {
        ILog logger = LogManager.GetLogger("SelveVia");
        WebSocketSharp.WebSocket wsClient;

        public String WS_URL = "";
        /// <summary>
        /// Time of the last heartbeat check. The loop acts only once five seconds have passed since
        /// this time.
        /// </summary>
        private DateTime currentDateTime = System.DateTime.Now;
        bool IsHeart = true;
        /// <summary>
        /// Subscribers get the raw protobuf frame, not the decoded Message, and must deserialize it
        /// themselves.
        /// </summary>
        public delegate void TMessageDelegate(Byte[] message);

        /// <summary>
        /// 消息返回代理
        /// </summary>
        public event TMessageDelegate MessageDelegate;

        Thread heartThead;

        public SelveVia()
        {
            // Created but not started. OnOpen finds it not alive and starts a fresh thread in its
            // place.
            heartThead = new Thread(new ThreadStart(SendHeartBeat));
        }
       
       
        /// <summary>
        /// 连接ws
        /// </summary>
        public bool ConnectWebSocket()
        {
            try
            {
                // A client is built only when none exists, so calling this again with a live
                // client does nothing and still returns true.
                if (wsClient == null)
                {
                    logger.Info(WS_URL);
                    //建立连接
                    wsClient = new WebSocketSharp.WebSocket(WS_URL);

                    // 添加验证回调函数（可选）

                    // ws:// 地址取 SslConfiguration 会抛异常，只在 wss:// 时设置
                    if (wsClient.IsSecure)
                        wsClient.SslConfiguration.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                    // Handlers are attached before Connect, so the open event that starts the
                    // heartbeat is caught.
                    wsClient.OnMessage += WsClient_OnMessage;
                    wsClient.OnOpen += WsClient_OnOpen;
                    wsClient.OnClose += WsClient_OnClose;
                    wsClient.OnError += WsClient_OnError;
                    wsClient.WaitTime = TimeSpan.FromSeconds(2);
                    wsClient.Log.Level = LogLevel.Warn;
                    wsClient.Connect();
                }
                // True only means no exception escaped, not that the socket is open.
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("连接消息服务异常", ex);
                return false;
            }
        }

        private void WsClient_OnError(object sender, ErrorEventArgs e)
        {
            try
            {
                logger.Info("WsClient_OnError:连接出错了" + e.Message);
                IsHeart = false;
            }
            catch (Exception ex)
            {
                logger.Error("WsClient_OnError:" + ex.Message, ex);
            }
        }

        private void WsClient_OnClose(object sender, CloseEventArgs e)
        {
            try
            {
                logger.Info("WsClient_OnClose:连接已断开" + e.Reason);
                // Counts consecutive closes. In this class only a successful heartbeat send resets
                // it, so after 20 closes with no ping in between, Reconnection stops trying.
                App.CONNECT_COUNT++;
                IsHeart = false;
                Reconnection();
            }
            catch (Exception ex)
            {
                logger.Error("WsClient_OnClose:" + ex.Message, ex);
            }
        }

        private void WsClient_OnOpen(object sender, EventArgs e)
        {
            try
            {
                logger.Info("WsClient_OnOpen:连接已打开");

               
                IsHeart = true;
                // Prevents a second heartbeat loop. If a reconnect raises OnOpen while the old
                // thread still runs, that thread is kept.
                if (!heartThead.IsAlive)
                {
                    heartThead = new Thread(new ThreadStart(SendHeartBeat));
                    heartThead.Start();
                }
            }
            catch (Exception ex)
            {
                logger.Error("WsClient_OnOpen:" + ex.Message, ex);
            }
           
        }

        private void WsClient_OnMessage(object sender, MessageEventArgs e)
        {
            try
            {
                var start = MessageHelp.DeSerialize(e.RawData);
                // Decoded only to log the body as UTF-8 text; without a body, an empty string is
                // logged.
                var body = start?.body != null ? Encoding.UTF8.GetString(start.body) : "";
                logger.Info("msg:" + body);
                if (MessageDelegate != null)
                {
                    // Passes on the original bytes. A decode failure above skips this call,
                    // because both sit in the same try.
                    MessageDelegate(e.RawData);
                }
            }
            catch (Exception ex)
            {
                logger.Error("WsClient_OnMessage:" + ex.Message, ex);
            }

        }

        /// <summary>
        ///发送消息
        /// </summary>
        /// <param name="body">消息体</param>
        public void SendMessage(BodyBaseEntity body)
        {
            try
            {
                HeadersEntity headers = new HeadersEntity();
                headers.uid = App.sessionid4web;
                headers.bizGroupId = App.liveCourseCode;
                var bodyData = Encoding.UTF8.GetBytes(JsonHelper.ToJson(body));

                // The JSON round trip maps MsgEntity onto Message by member name. type keeps the
                // Dedicated default, and id stays 0 because MsgEntity has no id.
                var msg = JsonHelper.ToObject<Message>(JsonHelper.ToJson(new MsgEntity
                {
                    req = true,
                    headers = headers,
                    body = bodyData
                }));
          
                var msgData = MessageHelp.Serialize(msg);
                // With no client, the message is dropped without an error.
                if (wsClient != null)
                    wsClient.Send(msgData);
            }
            catch (Exception ex)
            {
                logger.Error("SendMessage:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="msg"></param>
        public void SendMessage(byte[] msg)
        {
            try
            {
                if (wsClient != null)
                    wsClient.Send(msg);
            }
            catch (Exception ex)
            {
                logger.Error("SendMessage:" + ex.Message, ex);
            }

        }
        /// <summary>
        /// 断开webSocket
        /// </summary>
        public void StopWebSocket()
        {
           

            // Does not stop the heartbeat thread. That loop ends only when App.IsStopHeart is set,
            // and it skips sending while wsClient is null.
            IsHeart = false;
            if (wsClient != null)
            {
                if (wsClient.IsAlive)
                {
                    wsClient.Close();
                }
                wsClient = null;
            }
         
        }
        /// <summary>
        /// 发送心跳
        /// </summary>
        private void SendHeartBeat()
        {
                // The thread is a foreground thread, so the process keeps running until
                // App.IsStopHeart is set.
                while (!App.IsStopHeart)
                {
            try
            {
                    // Wakes every second but acts only every 5 s. For example, a check at 4.9 s
                    // does nothing, and the next one, near 5.9 s, sends.
                    if ((System.DateTime.Now - currentDateTime).TotalSeconds >= 5)
                    {
                        // Local copy, so another thread that nulls wsClient cannot do so between
                        // the null check and Send.
                        var client = wsClient;
                        if (client != null)
                        {
                            logger.Info("SendHeartBeat:" + client.ReadyState.ToString());
                        }
                       

                        if (client != null && client.ReadyState == WebSocketState.Open)
                        {
                            //发送心跳
                            HeadersEntity headers = new HeadersEntity();
                            headers.uid = App.sessionid4web;
                            headers.bizGroupId = App.liveCourseCode;
                            var msg = JsonHelper.ToObject<Message>(JsonHelper.ToJson(new MsgEntity
                            {
                                req = true,
                                headers = headers,
                                body = null,
                                type = new System.Collections.Generic.List<Message.MessageType> { Message.MessageType.Ping }
                            }));
                           
                            var msgData = MessageHelp.Serialize(msg);
                            client.Send(msgData);
                            // A ping that went out marks the link as healthy and restores the full
                            // reconnection budget.
                            App.CONNECT_COUNT = 0;
                        }
                        // Updated even when nothing was sent, so a socket that is not open is
                        // checked again only after another 5 s.
                        currentDateTime = System.DateTime.Now;

                    }
            }
            catch (Exception ex)
            {
                logger.Error("SendHeartBeat:" + ex.Message, ex);
            }
                    // Errors are logged and the loop keeps going. This one-second sleep follows
                    // every pass.
                    Thread.Sleep(1000);
                }
        }
        /// <summary>
        /// 重连
        /// </summary>
        private void Reconnection()
        {
            try
            {
                if (!App.IS_BREAK)
                {
                    // OnClose has already raised the count, so the 20th consecutive close (count
                    // 20) is the first that does not reconnect.
                    if (App.CONNECT_COUNT < 20)
                    {
                        logger.Info("重连");
                        // The old client is closed and cleared first, because ConnectWebSocket
                        // builds a client only when the field is null.
                        wsClient?.Close();
                        wsClient = null;
                        ConnectWebSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Reconnection:" + ex.Message, ex);
            }
        }

    }

}
