/*
 * Holds the BWebSocket.ImClientType passed to the constructor in a private field; nothing else in
 * the shown class reads or changes it.
 */
using SelveVia.Const;
using SelveVia.Entity;
using SelveVia.Entity.Param;
using SelveVia.Helper;
using SelveVia.Services;
using SelveVia.WebSocketServer.Behavior;
using log4net;
using Newtonsoft.Json;
using WebSocketSharp;

namespace SelveVia
{
    public class ImCommonClient
    {
        private BWebSocket.ImClientType clientType;
        public ImCommonClient(BWebSocket.ImClientType clientType)
        {
            this.clientType = clientType;
        }
    }
}
