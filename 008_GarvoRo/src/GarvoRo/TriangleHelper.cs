/*
 * Draws a triangle as a Polygon with Stretch.Fill, so its three points scale to the polygon's
 * width and height. After the base class places the element, the press handler adds three
 * placeholder points. The move handler must therefore run after that handler, because it
 * overwrites those points by index. After the base class resizes the element, it sets the apex at
 * the top centre and the base along the bottom edge. For example, a 60×30 box gives (30,0), (0,30)
 * and (60,30).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Ink;
namespace GarvoRo
{
    class TriangleHelper : ShapeHelper
    {
        public TriangleHelper(DrawingAttributes inkDA, InkCanvas inkCanvas, Type t=null)
            :base(inkDA, inkCanvas, t)
        {
            (inObject as Polygon).Stretch = Stretch.Fill;
        }
        public override void ShapeHelper_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.ShapeHelper_MouseLeftButtonDown(sender, e);
            Polygon po = inObject as Polygon;
            po.Points.Add(new Point(0, 0));
            po.Points.Add(new Point(0, 0));
            po.Points.Add(new Point(0, 0));
        }

        public override void ShapeHelper_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            base.ShapeHelper_MouseMove(sender, e);
            Polygon po = inObject as Polygon;
            po.Points[0] = new Point(po.Width / 2, 0);
            po.Points[1] = new Point(0, po.Height);
            po.Points[2] = new Point(po.Width, po.Height);
        }
    }
}
