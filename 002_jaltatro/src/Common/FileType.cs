/*
 * Guesses an image file's type from its first two bytes, returning jpg, png, gif or bmp, or an
 * empty string for anything else.
 */
using System.IO;

namespace jaltatro.Common
{
    public class FileType
    {
        /// <summary>
        /// 按文件头判断类型：jpg、png、gif、bmp，其余返回空串
        /// </summary>
        public static string GetFileType(string filePath)
        {
            try
            {
                byte[] head = new byte[4];
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Fewer than two bytes read, e.g. from an empty or one-byte file, gives an
                    // empty string. Only the first two of the four bytes are compared.
                    if (fs.Read(head, 0, 4) < 2) return "";
                }
                if (head[0] == 0xFF && head[1] == 0xD8) return "jpg";
                if (head[0] == 0x89 && head[1] == 0x50) return "png";
                if (head[0] == 0x47 && head[1] == 0x49) return "gif";
                if (head[0] == 0x42 && head[1] == 0x4D) return "bmp";
                return "";
            }
            catch (IOException)
            {
                return "";
            }
        }
    }
}
