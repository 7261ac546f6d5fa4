/*
 * Resizes, rotates and converts images with System.Drawing. SaveScaledImage and Rotate write
 * straight to a file path. ToBitmap turns a WPF BitmapImage into a GDI+ Bitmap by encoding it to
 * PNG in memory.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace IxvoRix.Helper
{
    /// <summary>
    /// 家教课件图片处理：限定尺寸缩放、旋转（按质量压缩用002的ImageUtils.CompressJpgImage）
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// 按比例缩小到maxWidth*maxHeight以内，按format和质量保存到destFile
        /// </summary>
        public static void SaveScaledImage(Image image, string destFile, long quality, string format, int maxWidth, int maxHeight)
        {
            // The scale is capped at 1, so images only shrink. For example, 4000x3000 with a
            // 1920x1080 limit gives min(0.48, 0.36) = 0.36, which saves a 1440x1080 image.
            double scale = Math.Min(1.0, Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height));
            using (Bitmap bmp = new Bitmap(image, (int)(image.Width * scale), (int)(image.Height * scale)))
            {
                // Any format other than "png" is saved as JPEG, and quality is handed to whichever
                // encoder is chosen.
                Save(bmp, destFile, format == "png" ? ImageFormat.Png : ImageFormat.Jpeg, quality);
            }
        }

        /// <summary>
        /// 旋转angle度（90的倍数）后保存
        /// </summary>
        public static void Rotate(Bitmap bitmap, string destFile, int angle)
        {
            RotateFlipType[] types = { RotateFlipType.RotateNoneFlipNone, RotateFlipType.Rotate90FlipNone, RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate270FlipNone };
            // The double modulo also maps negative angles: -90 gives -1 then 3, so Rotate270, and
            // 450 gives 5 then 1. Integer division truncates, so 100 acts as 90.
            bitmap.RotateFlip(types[((angle / 90) % 4 + 4) % 4]);
            // Always saved as PNG, whatever destFile's extension.
            bitmap.Save(destFile, ImageFormat.Png);
        }

        public static Bitmap ToBitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(ms);
                // Copying into a second Bitmap detaches the result from the memory stream, which
                // GDI+ needs open for a stream-backed Bitmap and which the using block then
                // disposes.
                return new Bitmap(new Bitmap(ms));
            }
        }

        private static void Save(Image image, string destFile, ImageFormat format, long quality)
        {
            // First throws if no installed encoder matches the requested format.
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == format.Guid);
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
            image.Save(destFile, codec, parameters);
        }
    }
}
