/*
 * Turns any object into UTF-8 JSON bytes with Newtonsoft.Json and back. Failures are rethrown as a
 * plain Exception whose message carries the original text, not the original exception object.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace SelveVia.BWebSocket
{
    /// <summary>
    /// C#序列化与反序列化工具
    /// </summary>
    public class SerializeUtilities
    {
        public static Byte[] Serialize<T>(T obj)
        {
            try
            {
                string json = JsonConvert.SerializeObject(obj);
                Byte[] bytes = Encoding.UTF8.GetBytes(json);
                return bytes;
            }
            catch (Exception ex)
            {
                throw new Exception("序列化失败,原因:" + ex.Message);
            }

        }

        /// <summary>
        /// Expects bytes shaped like Serialize's output: UTF-8 JSON for the same type T.
        /// </summary>
        public static T Desrialize<T>(byte[] buffer)
        {
            T obj;

            try
            {
                string json = Encoding.UTF8.GetString(buffer);
                obj = JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                throw new Exception("反序列化失败,原因:" + ex.Message);
            }
            return obj;
        }

    }
}
