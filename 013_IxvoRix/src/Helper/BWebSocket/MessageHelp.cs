/*
 * Converts a Message to and from protobuf bytes with protobuf-net, using a MemoryStream in each
 * direction. SelveVia serializes each outgoing Message here and deserializes incoming frames to
 * log them.
 */
using IxvoRix.Helper.BWebSocket.Entity;
using ProtoBuf;
using System;
using System.IO;

namespace IxvoRix.Helper.BWebSocket
{
    /// <summary>
    /// 消息处理类
    /// </summary>
    public static class MessageHelp
    {
        /// <summary>
        /// Message对象序列化为byte数组
        /// </summary>
        /// <param name="model">类型为message对象实例</param>
        /// <returns>返回值byte数组</returns>
        public static byte[] Serialize(Message model)
        {
            try
            {
                // Serializes first, then rewinds and copies the whole stream into an array sized
                // to ms.Length. The result therefore holds exactly the encoded bytes.
                using (var ms = new MemoryStream())
                {
                    //将消息序列化到流中
                    Serializer.Serialize(ms, model);

                    //定义一个二进制数组，用来存储流的值
                    byte[] byt = new byte[ms.Length];

                    //设置position值为0，以便于将整个流的值斌导出
                    ms.Position = 0;
                    //将流以字节形式导出，存入buffer数组中
                    ms.Read(byt, 0, byt.Length);

                    //返回自定义类型序列化之后的二进制流数组结果
                    return byt;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// byte数组反序列化成Message对象
        /// </summary>
        /// <param name="msg">bype[]数组</param>
        /// <returns>Message对象实例</returns>
        public static Message DeSerialize(byte[] msg)
        {
            try
            {
                // Copies the input into a fresh stream and rewinds to 0 before decoding. A null
                // msg fails at msg.Length, and any decode error reaches the caller.
                using (var ms = new MemoryStream())
                {
                    //将消息写入流中 -->自定义类型序列化之后的二进制流数组
                    ms.Write(msg, 0, msg.Length);

                    //重置变量，以便得到流里面的所有消息
                    ms.Position = 0;

                    //调用反序列化方法，
                    var res = Serializer.Deserialize<Message>(ms);

                    //返回该自定义类型
                    return res;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
