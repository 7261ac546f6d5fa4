/*
 * Re-encodes images with System.Drawing. One method rewrites a file as JPEG at a given quality;
 * the other scales it by a ratio into a format chosen from an extension. Both end in Save, which
 * looks up the installed encoder for the format and passes the quality to it.
 */
using log4net;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace jaltatro.Common
{
    public class ImageUtils
    {
        private static ILog logger = LogManager.GetLogger("ImageUtils");

        /// <summary>
        /// 按质量(0-100)重新保存jpg
        /// </summary>
        public static void CompressJpgImage(string srcFile, string targetFile, int quality)
        {
            // Errors from loading or saving are not caught here, unlike in GetPicThumbnail.
            using (Image image = Image.FromFile(srcFile))
            {
                Save(image, targetFile, ImageFormat.Jpeg, quality);
            }
        }

        /// <summary>
        /// 按比例缩放生成缩略图，extension 决定保存格式
        /// </summary>
        public static bool GetPicThumbnail(string srcFile, string targetFile, int quality, string extension, double ratio)
        {
            try
            {
                using (Image image = Image.FromFile(srcFile))
                {
                    // Each side is scaled and truncated but kept at least 1 pixel. At 0.1,
                    // 1000x600 gives 100x60; at 0.0005 it gives 1x1 instead of 0x0.
                    int width = Math.Max(1, (int)(image.Width * ratio));
                    int height = Math.Max(1, (int)(image.Height * ratio));
                    using (Bitmap bitmap = new Bitmap(width, height))
                    {
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(Color.Transparent);
                            // The source is drawn with bicubic interpolation, stretched to exactly
                            // width by height.
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.DrawImage(image, new Rectangle(0, 0, width, height));
                        }
                        // The extension is compared without a leading dot and without case, so
                        // ".PNG" gives png. Null, empty or unknown values such as "jpeg" fall back
                        // to JPEG.
                        string ext = (extension ?? "").TrimStart('.').ToLower();
                        ImageFormat format = ext == "png" ? ImageFormat.Png : ext == "bmp" ? ImageFormat.Bmp : ext == "gif" ? ImageFormat.Gif : ImageFormat.Jpeg;
                        Save(bitmap, targetFile, format, quality);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("GetPicThumbnail Error:" + srcFile + ", " + ex.Message);
                return false;
            }
        }

        private static void Save(Image image, string targetFile, ImageFormat format, int quality)
        {
            // Picks the installed encoder whose FormatID matches the format. Without one, the
            // image is saved with the format alone and the quality is not applied.
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FormatID == format.Guid);
            if (codec == null)
            {
                image.Save(targetFile, format);
                return;
            }
            using (EncoderParameters parameters = new EncoderParameters(1))
            {
                // The quality is passed as a long, the type the Quality encoder parameter takes.
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                image.Save(targetFile, codec, parameters);
            }
        }
    }
}
