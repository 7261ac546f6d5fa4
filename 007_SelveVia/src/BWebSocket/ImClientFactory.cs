/*
 * Maps an ImClientType value to a new client object behind ImClientInterface. Callers choose the
 * transport by enum, and each call returns a separate instance.
 */
using System;
using SelveVia.Interface;
using SelveVia.WebSocketServer;
using log4net;
using SelveVia.Const;
using System.Collections.Concurrent;
using SelveVia.Entity;
using SelveVia.Helper;
using jaltatro.Entity;
using jaltatro.Common;
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.Question;
using SelveVia.BWebSocket;

namespace SelveVia.BWebSocket
{
    public class ImClientFactory
    {
        public static ImClientInterface CreateImClient(ImClientType type)
        {
            switch (type)
            {
                case ImClientType.IM_CLIENT_TYPE_WEB_SOCKET:
                    return new BWebSocketClient();

                case ImClientType.IM_CLIENT_TYPE_TIM:
                    return new EvnevexTimClient();

                // Any value outside the two enum members, such as an integer 5 cast to
                // ImClientType, ends here with an ArgumentException.
                default:
                    throw new ArgumentException("指定的ImClient类型不支持");
            }
        }
    }
}
