/*
 * Computes the CRC-32 of a file's contents as eight uppercase hex digits, using a 256-entry lookup
 * table built once per process.
 */
using System.IO;

namespace jaltatro.Common
{
    /// <summary>
    /// 文件的 CRC32 校验值
    /// </summary>
    public class CRC
    {
        private static readonly uint[] table = CreateTable();

        private static uint[] CreateTable()
        {
            uint[] t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    // Reflected form: shift right, and XOR in the polynomial when the dropped bit
                    // was 1.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                t[i] = c;
            }
            return t;
        }

        /// <summary>
        /// 文件内容的 CRC32，8位大写十六进制
        /// </summary>
        public string getCRC32(string filePath)
        {
            // Starts at all ones and is inverted at the end, so an empty file gives "00000000".
            uint crc = 0xFFFFFFFF;
            byte[] buffer = new byte[4096];
            // FileShare.ReadWrite lets it read a file that another process has open for writing.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                int n;
                while ((n = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        // The low 8 bits of crc XOR the byte pick the table entry, which is then
                        // XORed with crc shifted by a byte.
                        crc = table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                    }
                }
            }
            return (crc ^ 0xFFFFFFFF).ToString("X8");
        }
    }
}
