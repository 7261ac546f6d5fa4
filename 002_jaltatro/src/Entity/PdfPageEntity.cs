/*
 * Holds per-page display state for a PDF: page number, CustomCanvas, image path and size, and a
 * ScaleTransform with its size values.
 */
using System.Windows.Media;
using GarvoRo;

namespace jaltatro.Entity
{
    public class PdfPageEntity
    {
        public int Page { get; set; }
        public CustomCanvas CustomCanvas { get; set; }
        public string ImagePath { get; set; }
        public double ImgWidth { get; set; }
        public double ImgHeight { get; set; }
        /// <summary>
        /// MaxSize and Size both start at 1, so an untouched page reports a size of 1 until the
        /// caller sets them.
        /// </summary>
        public double MaxSize { get; set; } = 1;
        public double Size { get; set; } = 1;
        public ScaleTransform scale { get; set; }
    }
}
