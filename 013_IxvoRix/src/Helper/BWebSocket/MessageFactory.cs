/*
 * Builds an otherwise empty chat body whose only value is the sender's local send time, formatted
 * as yyyy-MM-dd HH:mm:ss. Callers fill in the rest.
 */
using IxvoRix.Helper.BWebSocket.Entity;
using System;
using System.Linq;

namespace IxvoRix.Helper.BWebSocket
{
   public class MessageFactory
    {
       
        public static BodyBaseEntity MessageCheckUser()
        {
            BodyBaseEntity msgBody = new BodyBaseEntity();
            msgBody.from = new FromEntity();
            msgBody.from.msgTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return msgBody;
        }
    }
}
