/*
 * Holds fill and stroke colours, opacity, size, stroke thickness and a cursor image. It carries no
 * behaviour of its own.
 */
using System.Windows.Media;

namespace GarvoRo
{
    public class DrawingAttribute
    {
        public Color FillColor { get; set; }
        public Color StrokeColor { get; set; }
        public double Opacity { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double StrokeThiness { get; set; }
        public ImageSource cursorImg { get; set; }
    }
}
