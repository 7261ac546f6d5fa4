/*
 * Map from connection type to connection id, created empty so entries can be added straight away.
 */
using System;
using System.Collections.Generic;

namespace SelveVia.Entity
{
    public class WsMessageInfo
    {
        /// <summary>
        /// [长连接类型:长连接链接ID]
        /// </summary>
        public Dictionary<String, String> lstWsMessage { get; set; } = new Dictionary<string, string>();

    }
}
