/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the 16-byte digest as 32 lowercase hex
 * characters. A null string is hashed as the empty string.
 */
using System.Text;

namespace jaltatro.Common.Md5
{
    public class MD5
    {
        /// <summary>
        /// 字符串的MD5，32位小写十六进制
        /// </summary>
        public static string GetMd5String(string str)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(str ?? ""));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
