/*
 * Keeps the viewing state of one opened image: file details, the loaded ImageSource and its
 * canvas, image and window sizes, rotation angle, and the scale and rotate transforms. Size starts
 * at 1.0, with MinSize at 1.0 and MaxSize at 2.0. The setters accept any value, so callers must
 * keep Size within that range.
 */
using System.Windows.Media;

namespace jaltatro.Entity
{
    public class ImgCanvasEntity
    {

        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileUpdateTime { get; set; }
        public GarvoRo.CustomCanvas CustomCanvas { get; set; }
        public ImageSource ImageSource { get; set; }
        public double MinSize { get; set; } = 1.0;
        public double Size { get; set; } = 1.0;
        public double MaxSize { get; set; } = 2.0;
        public double Width { get; set; }
        public double Height { get; set; }
        public double WinWidth { get; set; }
        public double WinHeight { get; set; }
        public int Angle { get; set; }

        public ScaleTransform scale { get; set; }

        public RotateTransform rotate { get; set; }
    }
}
