/*
 * Converts Message objects to and from protobuf bytes with ProtoBuf's Serializer. Any failure is
 * logged and returned as null instead of thrown, so callers must check for null on both paths.
 */
using System;
using System.IO;
using ProtoBuf;
using SelveVia.Entity;
using log4net;
using System.Security;
using System.Runtime.ExceptionServices;

namespace SelveVia.BWebSocket
{
    public static class MessageHelp
    {
        private static ILog logger = LogManager.GetLogger("MessageHelp");

        /// <summary>
        /// The attribute lets the catch below also receive corrupted-state exceptions on .NET
        /// Framework, which would otherwise bypass it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public static byte[] Serialize(Message model)
        {
            try
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    Serializer.Serialize(ms, model);
                    byte[] buffer = new byte[ms.Length];
                    //将流的位置设为0，起始点
                    ms.Position = 0;
                    // The buffer is sized from ms.Length after writing, so one Read from position
                    // 0 copies the whole encoding.
                    ms.Read(buffer, 0, buffer.Length);
                    return buffer;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Serialize Error:" + ex.Message, ex);
                return null;
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        public static Message DeSerialize(byte[] msg)
        {
            try
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    // A null msg throws at msg.Length inside the try, so it too comes back as null
                    // after logging.
                    ms.Write(msg, 0, msg.Length);
                    ms.Position = 0;
                    return Serializer.Deserialize<Message>(ms);
                }
            }
            catch (Exception ex)
            {
                logger.Error("DeSerialize Error:" + ex.Message, ex);
                return null;
            }
        }
    }
}
