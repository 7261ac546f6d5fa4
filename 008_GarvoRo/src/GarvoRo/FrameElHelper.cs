/*
 * Builds WPF whiteboard shapes from a DrawingAttribute, places them on a Canvas and lets the user
 * size them by dragging with the mouse. The toolbar overload of CreateElement creates a shape at
 * the pointer and attaches temporary mouse handlers. It then raises a synthetic left-button press
 * so the drag starts at once; on release those handlers detach themselves and the shape keeps its
 * last size. Cube, cylinder, cone and sphere are paths with Stretch.None, so CreateMasker binds
 * two attached properties to their Width and Height; their change callbacks rewrite the geometry,
 * and SizeChanged handlers repaint the fill as dashed hidden edges or shaded faces. The original
 * solid fill is kept in a third attached property because those handlers overwrite Fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Threading;
using _3DTools;

namespace GarvoRo
{
    /// <summary>
    /// Holds only static members, so the attached properties, the handlers and the static fields
    /// below are shared by every element and canvas that uses them.
    /// </summary>
    public class FrameElHelper
    {     

        /// <summary>
        /// Stroke colour of the Cur factory variants, which also use a fixed thickness of 2 instead
        /// of the attribute's stroke settings.
        /// </summary>
        private static Color CursorStrokeColor = Colors.Black;

        /// <summary>
        /// Native luminance adjustment from shlwapi that takes and returns a Win32 COLORREF, whose
        /// low three bytes hold red, green and blue; ColorAdjustLight does the packing and
        /// unpacking around it.
        /// </summary>
        [DllImport("shlwapi.dll")]
        private static extern int ColorAdjustLuma(int c, int n, bool f);

        #region 用于规则图形的缩放

        /// <summary>
        /// CreateMasker binds this attached property to the element's own Width, so its callback
        /// fires after every width change with the old width in OldValue and the new one in
        /// NewValue. The default of 0 means no bound value has arrived yet.
        /// </summary>
        public static readonly DependencyProperty PreviousWidthProperty = DependencyProperty.RegisterAttached("PreviousWidth", typeof(double), typeof(FrameElHelper), new FrameworkPropertyMetadata((double)0.0, Width_Changed));
        /// <summary>
        /// Height counterpart of PreviousWidth, bound to Height and handled by Height_Changed;
        /// Width_Changed reads its value as the unchanged height.
        /// </summary>
        public static readonly DependencyProperty PreviousHeightProperty = DependencyProperty.RegisterAttached("PreviousHeight", typeof(double), typeof(FrameElHelper), new FrameworkPropertyMetadata((double)0.0, Height_Changed));
        //背景色的记录
        public static readonly DependencyProperty PreviousFillProperty = DependencyProperty.RegisterAttached("PreviousFill", typeof(Brush), typeof(FrameElHelper), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Rescales a bound 3D path after a width change. The old width comes from the event and
        /// the height from PreviousHeight, and height is passed as both old and new, so only the
        /// horizontal size changes. An old value of 0 is the binding's first transfer over the
        /// default, so there is no earlier size to scale from and nothing is done. The scale
        /// routine is picked by the element's Name; other names are ignored.
        /// </summary>
        private static void Width_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)//存储之前的宽度
        {
            var element = d as FrameworkElement;
            double prew = (double)e.OldValue;
            double neww = (double)e.NewValue;
            if (prew == 0)
            {
                return;
            }
            double oldh = GetPreviousHeight(d);
            double oldw = prew;
            if (element.Name == "Cube")
            {
                scale_cube(oldw, oldh, neww, oldh, element as Path);
            }
            else if (element.Name == "Cylinder")
            {
                scale_cylinder(oldw, oldh, neww, oldh, element as Path);
            }
            else if (element.Name == "Cone")
            {
                scale_cone(oldw, oldh, neww, oldh, element as Path);
            }
            else if (element.Name == "Sphere")
            {
                scale_sphere(oldw, oldh, neww, oldh, element as Path);
            }
        }
        /// <summary>
        /// Rewrites the sphere outline to fit ww by hh using only the new size; the old size does
        /// not affect the result. Segments 0 and 1 are the upper and lower halves of the outer
        /// ellipse with radii (ww/2, hh/2); segments 2 and 3 form the equator. Example: ww=200,
        /// hh=100 gives outer radii (100, 50) and equator radii (100, 12.5), with every arc ending
        /// at (0, 50) or (200, 50). The segment order must match CreateSphere.
        /// </summary>
        private static void scale_sphere(double w1, double h1, double w2, double h2, Path cubePath)
        {
            double w = w1;
            double h = h1;
            double ww = w2;
            double hh = h2;
            PathGeometry cylinder = cubePath.Data as PathGeometry;
            cylinder.Figures[0].StartPoint = new Point(0, hh / 2);
            ArcSegment arc = cylinder.Figures[0].Segments[0] as ArcSegment;
            Point temp = arc.Point;
            temp.Y = hh / 2;
            temp.X = ww;
            arc.Point = temp;
            arc.Size = new Size(ww / 2, hh / 2);
            ArcSegment arc1 = cylinder.Figures[0].Segments[1] as ArcSegment;
            temp = arc1.Point;
            temp.Y = hh / 2;
            temp.X = 0;
            arc1.Point = temp;
            arc1.Size = new Size(ww / 2, hh / 2);
            ArcSegment arc2 = cylinder.Figures[0].Segments[2] as ArcSegment;
            temp = arc2.Point;
            temp.Y = hh / 2;
            temp.X = ww;
            arc2.Point = temp;
            // The equator's vertical radius is an eighth of the smaller side, so a tall narrow
            // sphere keeps a thin equator: ww=40, hh=200 gives (20, 5) rather than (20, 25).
            arc2.Size = (ww < hh) ? new Size(ww / 2, ww / 8) : new Size(ww / 2, hh / 8);
            ArcSegment arc3 = cylinder.Figures[0].Segments[3] as ArcSegment;
            temp = arc3.Point;
            temp.Y = hh / 2;
            temp.X = 0;
            arc3.Point = temp;
            arc3.Size = (ww < hh) ? new Size(ww / 2, ww / 8) : new Size(ww / 2, hh / 8);
        }

        /// <summary>
        /// Reshapes a cone built by CreateCone (line, arc, line) to the new size. The apex goes to
        /// the top centre. The base ellipse gets horizontal radius w2/2, and its vertical radius is
        /// scaled by the ratio of the new to the old smaller side. The slant lines then join the
        /// base ends. Example: old 100 by 80 with base radius 10, new 100 by 160: rx1=80 and
        /// rx2=100, so the radius becomes 12.5 and the base ends sit at y=147.5.
        /// </summary>
        private static void scale_cone(double w1, double h1, double w2, double h2, Path cubePath)
        {
            // rx1 and rx2 are the smaller of width and height before and after the change. A
            // change in the larger side alone leaves the ratio at 1: going from 100 by 150 to 100
            // by 200 keeps rx at 100, so the ellipse depth stays the same.
            double rx1 = (h1 > w1) ? w1 : h1;
            double rx2 = (h2 > w2) ? w2 : h2;

            PathGeometry cylinder = cubePath.Data as PathGeometry;
            cylinder.Figures[0].StartPoint = new Point(w2 / 2, 0);

            // The base arc is updated first because its new height fixes the y of both the arc's
            // own end point and the left slant line's end.
            ArcSegment arc1 = cylinder.Figures[0].Segments[1] as ArcSegment;
            Size size1 = arc1.Size;
            arc1.Size = new Size(w2 / 2, size1.Height * rx2 / rx1);
            Point temp = arc1.Point;
            temp.X = w2;
            temp.Y = h2 - arc1.Size.Height;
            arc1.Point = temp;

            // The left slant line ends at the left end of the base ellipse, at the same y as the
            // arc's right end.
            LineSegment line1 = cylinder.Figures[0].Segments[0] as LineSegment;
            temp = line1.Point;
            temp.X = 0;
            temp.Y = arc1.Point.Y;
            line1.Point = temp;

            LineSegment line2 = cylinder.Figures[0].Segments[2] as LineSegment;
            line2.Point = new Point(w2 / 2, 0);
        }

        /// <summary>
        /// Rebuilds every cylinder segment from the new size and a cap depth r, which is the old
        /// bottom-arc height scaled by the ratio of the new to the old smaller side. The figure
        /// starts at (0, r) and runs down the left side to (0, h2-r), along the front base arc to
        /// (w2, h2-r), then up the right side to (w2, r). Three arcs of radii (w2/2, r) between (0,
        /// r) and (w2, r) then form the top cap. Example: old 100 by 80 with r=10, new width 200:
        /// rx stays 80, r stays 10, horizontal radii become 100.
        /// </summary>
        private static void scale_cylinder(double w1, double h1, double w2, double h2, Path cubePath)
        {
            double rx1 = (h1 > w1) ? w1 : h1;
            double rx2 = (h2 > w2) ? w2 : h2;


            PathGeometry cylinder = cubePath.Data as PathGeometry;
            ArcSegment arc1 = cylinder.Figures[0].Segments[1] as ArcSegment;
            Size temp_size = arc1.Size;
            temp_size = new Size(w2 / 2, temp_size.Height * rx2 / rx1);
            arc1.Size = temp_size;
            Point temp = arc1.Point;
            temp.X = w2;
            temp.Y = h2 - temp_size.Height;
            arc1.Point = temp;
            // The start point must move with r so that the left side still begins on the top
            // ellipse.
            cylinder.Figures[0].StartPoint = new Point(0, temp_size.Height);
            LineSegment line = cylinder.Figures[0].Segments[0] as LineSegment;
            line.Point = new Point(0, (h2 - temp_size.Height));

            LineSegment line2 = cylinder.Figures[0].Segments[2] as LineSegment;
            line2.Point = new Point(w2, temp_size.Height);

            // Segments 3 to 5 trace the top ellipse back and forth. CylinderPath_SizeChanged keeps
            // segments 0 to 3 for the body and 4 to 5 for the cap, so all three must stay in this
            // order.
            ArcSegment arc2 = cylinder.Figures[0].Segments[3] as ArcSegment;
            arc2.Size = new Size(w2 / 2, temp_size.Height);
            arc2.Point = new Point(0, temp_size.Height);

            ArcSegment arc3 = cylinder.Figures[0].Segments[4] as ArcSegment;
            arc3.Size = new Size(w2 / 2, temp_size.Height);
            arc3.Point = new Point(w2, temp_size.Height);

            ArcSegment arc4 = cylinder.Figures[0].Segments[5] as ArcSegment;
            arc4.Size = new Size(w2 / 2, temp_size.Height);
            arc4.Point = new Point(0, temp_size.Height);
        }

        /// <summary>
        /// Recomputes the three faces of a cube path from the new size and a depth offset d, which
        /// is the top face's start Y scaled by the ratio of the new to the old smaller side. Figure
        /// 0 is the top face (0,d),(d,0),(w2,0),(w2-d,d). Figure 1 is the front face from (0,d) via
        /// (0,h2) and (w2-d,h2) to (w2-d,d). Figure 2 is the right face from (w2,0) via (w2,h2-d)
        /// and (w2-d,h2) to (w2-d,d). Example: width 200, height 100 to 150, d=25: rx goes from 100
        /// to 150, so d becomes 37.5.
        /// </summary>
        private static void scale_cube(double w1, double h1, double w2, double h2, Path cubePath)
        {
            double rx1 = (h1 > w1) ? w1 : h1;
            double rx2 = (h2 > w2) ? w2 : h2;
            PathGeometry cube = cubePath.Data as PathGeometry;
            PolyLineSegment lingSegment0 = cube.Figures[0].Segments[0] as PolyLineSegment;
            PolyLineSegment lingSegment1 = cube.Figures[1].Segments[0] as PolyLineSegment;
            PolyLineSegment lingSegment2 = cube.Figures[2].Segments[0] as PolyLineSegment;
            // Point is a struct, so the copy is changed and then assigned back; editing
            // StartPoint's members in place would not change the figure.
            Point temp = cube.Figures[0].StartPoint;
            temp.Y = temp.Y * rx2 / rx1;
            cube.Figures[0].StartPoint = temp;

            // The same d serves as both horizontal and vertical offset here, so after the first
            // rescale the top face's slant is 45 degrees whatever the proportions.
            lingSegment0.Points = new PointCollection() { new Point(temp.Y, 0), new Point(w2, 0), new Point(w2 - temp.Y, temp.Y)};
           
            PolyLineSegment linesegment1 = cube.Figures[1].Segments[0] as PolyLineSegment;
            // The front face starts at the top face's start point, so the two faces share their
            // upper-left corner.
            cube.Figures[1].StartPoint = temp;
            linesegment1.Points = new PointCollection() { new Point(0, h2), new Point(w2 - temp.Y, h2), new Point(w2 - temp.Y, temp.Y) };//修改底边的顶点
            
            PolyLineSegment linesegment2 = cube.Figures[2].Segments[0] as PolyLineSegment;
            cube.Figures[2].StartPoint = new Point(w2, 0);
            linesegment2.Points = new PointCollection() { new Point(w2, h2 - temp.Y), new Point(w2 - temp.Y, h2), new Point(w2 - temp.Y, temp.Y) };//修改左边的顶点

        }

        /// <summary>
        /// Mirror of Width_Changed for height: the width comes from PreviousWidth and is passed as
        /// both old and new, the heights come from the event, and an old height of 0 is skipped as
        /// the binding's first transfer.
        /// </summary>
        private static void Height_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)//存储之前的高度
        {
            var element = d as FrameworkElement;
            double preh = (double)e.OldValue;
            double newh = (double)e.NewValue;

            if (preh == 0)
            {
                return;
            }
            
            double oldh = preh;
            double oldw = GetPreviousWidth(d);
            if (element.Name == "Cube")
            {
                scale_cube(oldw, oldh, oldw, newh, element as Path);
            }
            else if (element.Name == "Cylinder")
            {
                scale_cylinder(oldw, oldh, oldw, newh, element as Path);
            }
            else if (element.Name == "Cone")
            {
                scale_cone(oldw, oldh, oldw, newh, element as Path);
            }
            else if (element.Name == "Sphere")
            {
                scale_sphere(oldw, oldh, oldw, newh, element as Path);
            }
        }

        /// <summary>
        /// Standard attached-property accessors; the change callbacks use the getters to read the
        /// dimension that did not change.
        /// </summary>
        public static void SetPreviousWidth(DependencyObject obj, double value)
        {
            obj.SetValue(PreviousWidthProperty, value);
        }
        public static double GetPreviousWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(PreviousWidthProperty);
        }


        public static void SetPreviousHeight(DependencyObject obj, double value)
        {
            obj.SetValue(PreviousHeightProperty, value);
        }

        public static double GetPreviousHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(PreviousHeightProperty);
        }
        /// <summary>
        /// PreviousFill holds the last solid fill seen by a SizeChanged handler. Those handlers
        /// read it instead of Fill because they replace Fill with a VisualBrush or gradient.
        /// </summary>
        public static void SetPreviousFill(DependencyObject obj, Brush value)
        {
            obj.SetValue(PreviousFillProperty, value);
        }
        public static Brush GetPreviousFill(DependencyObject obj)
        {
            return (Brush)obj.GetValue(PreviousFillProperty);
        }

        //可调整的边框的创建
        public static FrameworkElement CreateMasker(FrameworkElement feObject)
        {
            // Refreshes the decoration of a drawn element based on its Name and returns null on
            // every path. A null element or an empty Name stops here, since every later choice
            // depends on Name.
            if (feObject == null)
            {
                return null;
            }
            
            string name = feObject.Name;
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            
            // ShowSelected, an attached flag from CustomCanvas, picks the mode. When it is false,
            // 3D shapes and text boxes get their resize and repaint hooks. When it is true and
            // ShowMasked is also set, a selection adorner is added for the shapes that have one.
            bool showSelected = (bool)feObject.GetValue(CustomCanvas.ShowSelectedProperty);

            // GetAdorners returns null when the element has no adorners, which the
            // null-conditional chain below turns into a null preAdorner.
            AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(feObject);
            Adorner preAdorner = null;
            if (name == "Rectangle")
            {
                // Only an adorner of exactly this type is found, not a subclass, and it is removed
                // before a new one can be added, so repeated calls do not stack adorners on one
                // element.
                preAdorner = aLayer.GetAdorners(feObject)?.Where(x => x.GetType() == typeof(RectAdorner))?.FirstOrDefault();
            }
            else if (name == "Triangle")
            {
                preAdorner = aLayer.GetAdorners(feObject)?.Where(x => x.GetType() == typeof(TriangelAdorner))?.FirstOrDefault();
            }
            else if (name == "Cube")
            {
                preAdorner = aLayer.GetAdorners(feObject)?.Where(x => x.GetType() == typeof(CubeAdorner))?.FirstOrDefault();
            }
            else if (name == "Cylinder")
            {
                preAdorner = aLayer.GetAdorners(feObject)?.Where(x => x.GetType() == typeof(CylinderAdorner))?.FirstOrDefault();
            }

            // Removal happens in both modes, so calling again with ShowSelected cleared takes the
            // adorner of a rectangle, triangle, cube or cylinder away.
            if (aLayer != null && preAdorner != null)
            {
                aLayer.Remove(preAdorner);
            }
            if (!showSelected)
            {
                if (name == "Sphere" || name == "Cylinder" || name == "Cube" || name == "Cone")
                {
                    // Binding the attached properties to the element's own Width and Height makes
                    // Width_Changed and Height_Changed run on each later resize; the callbacks
                    // skip the first transfer over the default of 0.
                    feObject.SetBinding(FrameElHelper.PreviousHeightProperty, new Binding("Height") { Source = feObject });
                    feObject.SetBinding(FrameElHelper.PreviousWidthProperty, new Binding("Width") { Source = feObject });
                    if (name == "Sphere")
                    {
                        // Unsubscribing before subscribing leaves exactly one handler attached
                        // even when this method runs many times for the same element, because
                        // removing a handler that is not attached has no effect.
                        feObject.SizeChanged -= SpherePath_SizeChanged;
                        feObject.SizeChanged += SpherePath_SizeChanged;
                    }
                    else if (name == "Cylinder")
                    {
                        feObject.SizeChanged -= CylinderPath_SizeChanged;
                        feObject.SizeChanged += CylinderPath_SizeChanged;
                    }
                    else if (name == "Cube")
                    {
                        feObject.SizeChanged -= CubePath_SizeChanged;
                        feObject.SizeChanged += CubePath_SizeChanged;
                    }
                    else if (name == "Cone")
                    {
                        feObject.SizeChanged -= ConePath_SizeChanged;
                        feObject.SizeChanged += ConePath_SizeChanged;
                    }

                }
                else if (name == "Text")
                {
                    // Text boxes get the right-click adorner and font scaling instead of geometry
                    // rewriting; the same remove-then-add pattern prevents duplicate handlers.
                    feObject.MouseRightButtonUp -= Label_MouseRightButtonUp;
                    feObject.MouseRightButtonUp += Label_MouseRightButtonUp;
                    feObject.SizeChanged -= Text_SizeChanged;
                    feObject.SizeChanged += Text_SizeChanged;
                }
            }
            else if (name == "Rectangle" && (bool)feObject.GetValue(CustomCanvas.ShowMaskedProperty))
            {
                // Only these four names get an adorner in selected mode; a selected Sphere, Cone,
                // Text or other named element falls through without one. The element is cast to
                // the type each adorner's constructor takes.
                aLayer.Add(new RectAdorner(feObject as Polyline));
            }
            else if (name == "Triangle" && (bool)feObject.GetValue(CustomCanvas.ShowMaskedProperty))
            {
                aLayer.Add(new TriangelAdorner(feObject as Polyline));
            }
            else if (name == "Cube" && (bool)feObject.GetValue(CustomCanvas.ShowMaskedProperty))
            {
                aLayer.Add(new CubeAdorner(feObject as Path));
            }
            else if (name == "Cylinder" && (bool)feObject.GetValue(CustomCanvas.ShowMaskedProperty))
            {
                aLayer.Add(new CylinderAdorner(feObject as Path));
            }
            
            return null;
        }

        /// <summary>
        /// 文本框大小变化
        /// </summary>
        private static void Text_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Scales the font with the box height while the box is resized: a box going from 40 to
            // 60 pixels high turns a size-12 font into 18. Boxes without text, or with an unset
            // (NaN) Height, are left alone, and changes of width alone do not touch the font.
            TextBox text = sender as TextBox;
            if (text == null)
            {
                return;
            }
            if (text.Text == null || text.Text.Length == 0 || double.IsNaN(text.Height))
            {
                return;
            }
            if (e.HeightChanged)
            {
                text.FontSize = text.FontSize * e.NewSize.Height / e.PreviousSize.Height;
                e.Handled = true;
            }
        }
        #endregion

        #region  将批注绘制到白板
        /// <summary>
        /// 使用手势后的画新形状
        /// </summary>
        public static FrameworkElement CreateElement(DrawingAttribute drawAttri, Rect bounds, Point[] points, Canvas canvas, string t = null)
        {

            // Turns a recognised gesture into a shape: t names the shape, points are the
            // recognised vertices, bounds give size and position. The element is added to canvas
            // at the bounds' top-left and returned. The method returns null, leaving the canvas
            // unchanged, when t matches none of the names below, and throws when t is null.
            FrameworkElement element = null;
            if (t == null)
            {
                throw new Exception("类型不能为空");
            }
            
            // The bounds overwrite the caller's DrawingAttribute size so the factory methods build
            // the shape at the gesture's size; the caller's attribute keeps these values
            // afterwards.
            drawAttri.Width = bounds.Width;
            drawAttri.Height = bounds.Height;
            // Every gesture name ending in Triangle is reduced to plain Triangle, so the polygon
            // branch and later Name checks see a single triangle kind.
            if (t.EndsWith("Triangle"))
            {
                t = "Triangle";
            }
            if (t == "Ellipse" || t == "Circle")
            {
                element = CreateEllipse(drawAttri);
            }
            else if (t == "Rectangle" || t == "Square")
            {
                element = CreateRectangle(drawAttri);
            }
            else if (t == "Triangle" || t == "Parallelogram" || t == "Trapezoid" || t == "Pentagon" || t == "Hexagon" || t == "Heptagon" || t == "Octagon" || t == "Decagon" || t == "Diamond")
            {
                // Polygon gestures keep the recognised points instead of an ideal shape.
                // Stretch.Fill maps the points' extent onto the bounds size, so the points'
                // absolute offset does not matter.
                element = new Polyline()
                {
                    Width = bounds.Width,
                    Height = bounds.Height,
                    Stroke = new SolidColorBrush(drawAttri.StrokeColor),                   
                    StrokeThickness = drawAttri.StrokeThiness,
                    Opacity = drawAttri.Opacity
                };
                // The first point is appended again after the loop so the polyline closes its
                // outline.
                foreach (Point p in points)
                {
                    (element as Polyline).Points.Add(p);
                }
                (element as Polyline).Points.Add(points[0]);
                (element as Polyline).Stretch = Stretch.Fill;
                // The gesture name becomes the element's Name, which CreateMasker and the resize
                // callbacks use to choose their behaviour.
                element.Name = t;
            }


            // Canvas.SetLeft and SetTop are only meaningful for children of a Canvas, hence the
            // placement right after adding.
            if (element != null)
            {
                canvas.Children.Add(element);
                Canvas.SetLeft(element, bounds.Left);
                Canvas.SetTop(element, bounds.Top);
            }

            return element;
        }

        /// <summary>
        /// 工具栏工具使用绘制新图形
        /// </summary>
        /// <param name="t">组件类型</param>
        public static FrameworkElement CreateElement(DrawingAttribute drawAttri, Canvas canvas, string t = null)
        {
            
            // Creates a shape for the toolbar name t at the current mouse position, attaches drag
            // handlers, adds the shape to canvas and starts the drag by raising a synthetic press.
            // Unknown names return null without adding anything, and a null t throws.
            if (t == null)
            {
                throw new Exception("类型不能为空");
            }
            
            FrameworkElement feObject = null;
            // For all these solid shapes the top-left corner is anchored at the mouse, and
            // FeObject_MouseMove then sets width and height from the drag offset.
            if (t == "Rectangle" || t == "Triangle" || t == "Ellipse" || t == "Echelon" || t == "Pentagon" || t == "Hexagon" || t == "Sphere" || t == "Cylinder" || t == "Cube" || t == "Cone" || t == "Sector")
            {

                if (t == "Rectangle")
                {
                    feObject = CreateRectangle(drawAttri);
                }
                else if (t == "Triangle")
                {
                    feObject = CreateTriangle(drawAttri);
                }
                else if (t == "Ellipse")
                {
                    feObject = CreateEllipse(drawAttri);
                }
                else if (t == "Echelon")
                {
                    feObject = CreateEchelon(drawAttri);
                }
                else if (t == "Pentagon")
                {
                    feObject = CreatePentagon(drawAttri);
                }
                else if (t == "Hexagon")
                {
                    feObject = CreateHexagon(drawAttri);
                }
                else if (t == "Sphere")
                {
                    feObject = CreateSphere(drawAttri);
                }
                else if (t == "Cylinder")
                {
                    feObject = CreateCylinder(drawAttri);
                }
                else if (t == "Cube")
                {
                    feObject = CreateCube(drawAttri);
                }
                else if (t == "Cone")
                {
                    feObject = CreateCone(drawAttri);
                }
                else if (t == "Sector")
                {
                    feObject = CreateSector(drawAttri);
                }


                // These handlers remain only until the first button release;
                // FeObject_MouseLeftButtonUp removes all three.
                feObject.MouseLeftButtonDown += FeObject_MouseLeftButtonDown;
                feObject.MouseMove += FeObject_MouseMove;
                feObject.MouseLeftButtonUp += FeObject_MouseLeftButtonUp;
                // The attribute's size is only a starting value; the first drag move replaces it.
                feObject.Width = drawAttri.Width;
                feObject.Height = drawAttri.Height;
                Point location = Mouse.GetPosition(canvas);
                Canvas.SetLeft(feObject, location.X);
                Canvas.SetTop(feObject, location.Y);
            }
            else if (t == "Line")
            {
                // A line or freehand stroke is sized to the whole canvas with no Left or Top set,
                // so its local coordinates equal canvas coordinates while drawing. The mouse-up
                // handlers later shrink it to the drawn bounds. The line starts as a single point
                // at the mouse.
                feObject = CreateLine(drawAttri);
                Point location = Mouse.GetPosition(canvas);
                (feObject as Line).X1 = location.X;
                (feObject as Line).Y1 = location.Y;
                (feObject as Line).X2 = location.X;
                (feObject as Line).Y2 = location.Y;
                feObject.MinHeight = 1;
                feObject.MinWidth = 1;
                feObject.Width = canvas.RenderSize.Width;
                feObject.Height = canvas.RenderSize.Height;
                feObject.MouseLeftButtonDown += FeObject_MouseLeftButtonDown;
                feObject.MouseMove += Line_MouseMove;
                feObject.MouseLeftButtonUp += Line_MouseLeftButtonUp;
            }
            else if (t == "Polyline")
            {
                // The stroke starts with no points; Polyline_MouseMove appends them while the
                // button is held.
                feObject = CreatePolyLine(drawAttri);
                feObject.Width = canvas.RenderSize.Width;
                feObject.Height = canvas.RenderSize.Height;
                feObject.MouseLeftButtonDown += Polyline_MouseLeftButtonDown;
                feObject.MouseMove += Polyline_MouseMove;
                feObject.MouseLeftButtonUp += Polyline_MouseLeftButtonUp;
            }
            else if (t == "Text")
            {
                feObject = CreateText(drawAttri);
                feObject.MouseLeftButtonDown += FeObject_MouseLeftButtonDown;
                feObject.MouseMove += FeObject_MouseMove;
                // The text box's mouse-up is handled on the tunnelling Preview event, and
                // Text_MouseLeftButtonUp detaches it from that same event.
                feObject.PreviewMouseLeftButtonUp += Text_MouseLeftButtonUp;
                feObject.Width = drawAttri.Width;
                feObject.Height = drawAttri.Height;
                Point location = Mouse.GetPosition(canvas);
                // The text box is placed so its bottom-right corner is at the mouse: with the
                // mouse at (300, 200) and a 120 by 40 box, Left is 180 and Top 160.
                Canvas.SetLeft(feObject, location.X - drawAttri.Width);
                Canvas.SetTop(feObject, location.Y - drawAttri.Height);
            }
            else
            {
                return null;
            }

            // The element is added before the synthetic press is raised, so it is in the visual
            // tree when its down handler captures the mouse.
            canvas.Children.Add(feObject);
            
            //没有使用LoseMouseCapture，所以获取焦点后需要执行消息
            MouseButtonEventArgs args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
            args.RoutedEvent = UIElement.MouseLeftButtonDownEvent;
            // A thread-pool task waits about 10 ms and then goes back to the element's UI thread
            // through Dispatcher.Invoke, because the element may only be touched there. The press
            // is therefore raised after CreateElement has returned.
            Task.Run(() => {
                System.Threading.Thread.Sleep(10);
                feObject.Dispatcher.Invoke(() => {
                    feObject.RaiseEvent(args);
                });
            });
            return feObject;
        }

        private static void Polyline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stylus presses are ignored; a mouse press captures the mouse, so every move reaches
            // Polyline_MouseMove even when the pointer is off the stroke drawn so far.
            if (e.StylusDevice != null)
            {
                return;
            }
            var element = sender as FrameworkElement;

            element.CaptureMouse();
            e.Handled = true;
        }

        private static void Text_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the first sizing drag of a text box. It releases capture, clears the cursor set
            // on press and detaches all three sizing handlers, so later clicks edit text instead
            // of resizing. It then focuses the box for typing and shows the text adorner.
            if (e.StylusDevice != null)
            {
                return;
            }
            TextBox text = sender as TextBox;
            text.ReleaseMouseCapture();
            text.ClearValue(TextBox.CursorProperty);
            text.MouseLeftButtonDown -= FeObject_MouseLeftButtonDown;
            text.MouseMove -= FeObject_MouseMove;
            text.PreviewMouseLeftButtonUp -= Text_MouseLeftButtonUp;
            text.Focus(); //焦点和键盘焦点在制作可以输入文本资料的应用程式时是非常重要的。当使用者按任何键时，焦点会确保收到输入事件的物件

            // The adorner helper marks the event handled; setting Handled back to false lets the
            // event keep routing to later mouse-up handlers.
            Label_MouseRightButtonUp(sender, e);
            e.Handled = false;
        }

        private static void Line_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                return;
            }
            // Shrinks the canvas-sized line to what was drawn. The geometry's bounds give the new
            // position and size, padded by half the stroke on each side so the pen is not clipped,
            // and both endpoints are shifted by the bounds origin. Example: (100,50)-(300,150)
            // with thickness 4 gives Left 98, Top 48, Width 204, Height 104 and endpoints
            // (0,0)-(200,100).
            Line polyLine = sender as Line;
            Rect bounds = polyLine.RenderedGeometry.Bounds;
            // Bounds are read from RenderedGeometry before any property changes, so they still
            // describe the line in canvas coordinates.
            Canvas.SetLeft(polyLine, bounds.X - polyLine.StrokeThickness / 2);
            Canvas.SetTop(polyLine, bounds.Y - polyLine.StrokeThickness / 2);
            polyLine.VerticalAlignment = VerticalAlignment.Top;
            polyLine.HorizontalAlignment = HorizontalAlignment.Left;
            polyLine.Width = bounds.Width + polyLine.StrokeThickness;
            polyLine.Height = bounds.Height + polyLine.StrokeThickness;
            polyLine.Stretch = Stretch.Fill;
            polyLine.ReleaseMouseCapture();
            // The shift places the geometry's top-left at the origin, and Stretch.Fill set above
            // makes the line follow later changes of Width and Height.
            polyLine.X1 -= bounds.X;
            polyLine.X2 -= bounds.X;
            polyLine.Y1 -= bounds.Y;
            polyLine.Y2 -= bounds.Y;
            // Detaching the drawing handlers stops a later press from moving the endpoint again.
            polyLine.MouseLeftButtonDown -= FeObject_MouseLeftButtonDown;
            polyLine.MouseMove -= Line_MouseMove;
            polyLine.MouseLeftButtonUp -= Line_MouseLeftButtonUp;

        }

        private static void Line_MouseMove(object sender, MouseEventArgs e)
        {
            // While the left button is down, the second endpoint follows the pointer in the line's
            // own coordinates, which equal canvas coordinates until the mouse-up handler
            // repositions the line.
            Line el = sender as Line;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                el.X2 = e.GetPosition(el).X;
                el.Y2 = e.GetPosition(el).Y;
            }
        }

        private static void Polyline_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                return;
            }
            // Applies the same normalisation as Line_MouseLeftButtonUp: every point is shifted by
            // the bounds origin, the element is moved and sized with half-stroke padding,
            // Stretch.Fill makes it follow later resizes, and the drawing handlers are detached.
            Polyline polyLine = sender as Polyline;
            Rect bounds = polyLine.RenderedGeometry.Bounds;
            // Points are shifted before the element moves, while RenderedGeometry's bounds still
            // describe the canvas-space stroke.
            for (int i = 0; i < polyLine.Points.Count; i++)
            {
                polyLine.Points[i] = new Point(polyLine.Points[i].X - bounds.X, polyLine.Points[i].Y - bounds.Y);
            }


            Canvas.SetLeft(polyLine, bounds.X - polyLine.StrokeThickness / 2);
            Canvas.SetTop(polyLine, bounds.Y - polyLine.StrokeThickness / 2);
            polyLine.Width = bounds.Width + polyLine.StrokeThickness;
            polyLine.Height = bounds.Height + polyLine.StrokeThickness;
            polyLine.Stretch = Stretch.Fill;
            polyLine.VerticalAlignment = VerticalAlignment.Top;
            polyLine.HorizontalAlignment = HorizontalAlignment.Left;
            polyLine.ReleaseMouseCapture();

            polyLine.MouseLeftButtonDown -= Polyline_MouseLeftButtonDown;
            polyLine.MouseMove -= Polyline_MouseMove;
            polyLine.MouseLeftButtonUp -= Polyline_MouseLeftButtonUp;

            // A stroke with exactly one point is taken off a CustomCanvas parent and the event
            // marked handled, so it does not stay on the board.
            if (polyLine.Points.Count == 1 && polyLine.Parent != null && polyLine.Parent is CustomCanvas)
            {
                (polyLine.Parent as CustomCanvas).Children.Remove(polyLine);
                e.Handled = true;
            }
        }

        private static void Polyline_MouseMove(object sender, MouseEventArgs e)
        {
            // Stylus moves are ignored; with the mouse button held, each move appends one point,
            // so point density follows the rate of mouse events.
            if (e.StylusDevice != null)
            {
                return;
            }

            Polyline polyLine = sender as Polyline;
            if (e.LeftButton == MouseButtonState.Pressed)
            {

                polyLine.Points.Add(e.GetPosition(polyLine));

            }
        }
       
        #region 涂鸦状态下当前绘制图形的信息变化时改变坐标
        //用在可以作为画笔画出各种自由图形的组件
        private static void FeObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts the drag-to-size. Stylus presses are ignored. The cursor becomes a cross, and
            // capture keeps moves outside the small starting shape arriving here. RenderTransform
            // is reset to an identity scale so the mirroring done in FeObject_MouseMove starts
            // unflipped.
            if (e.StylusDevice != null)
            {
                return;
            }
            (sender as FrameworkElement).Cursor = Cursors.Cross;
            FrameworkElement earea = sender as FrameworkElement;
            earea.CaptureMouse();
            earea.RenderTransform = new ScaleTransform(1, 1); //区域变换的类，这里设置初始化的倍数
            bExtern = true;
            e.Handled = true;
        }

        //扇形的创建
        public static Path CreateSector(DrawingAttribute drawAttribute)
        {
            // Builds a wedge with its tip at the left middle: a line to (7w/8, 0), a clockwise arc
            // of radii (w, h) to (7w/8, h), and IsClosed returning to the tip. Example: w=80, h=60
            // gives tip (0, 30) and arc ends (70, 0) and (70, 60). Stretch.Fill scales the
            // geometry to the element size.
            double w = drawAttribute.Width;
            double h = drawAttribute.Height;
            Path path = new Path()
            {
                Fill = new SolidColorBrush(drawAttribute.FillColor),                
                Stretch = Stretch.Fill,
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };
            PathFigure pathfigure = new PathFigure() { IsClosed = true, StartPoint = new Point(0, h / 2) };
            pathfigure.Segments.Add(new LineSegment(new Point(w * 7 / 8, 0), true));
            pathfigure.Segments.Add(new ArcSegment(new Point(w * 7 / 8, h), new Size(w, h), 0, false, SweepDirection.Clockwise, true));
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathfigure);
            path.Data = pathGeometry;
            path.Name = "Sector";
            return path;
        }

        //椭圆的创建
        public static Ellipse CreateEllipse(DrawingAttribute drawAttribute)
        {
            // Builds an outlined ellipse at the attribute's size with the element named Ellipse.
            Ellipse ellipse = new Ellipse()
            {
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),                
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };
            // Fill is set only for a colour with nonzero alpha; a fully transparent colour leaves
            // Fill null, so only the outline is drawn and receives hit tests.
            if (drawAttribute.FillColor.A != 0)
            {
                ellipse.Fill = new SolidColorBrush(drawAttribute.FillColor);
            }
            ellipse.Name = "Ellipse";
            return ellipse;
        }

        public static Ellipse CreateEllipseCur(DrawingAttribute drawAttribute)
        {
            // Variant of CreateEllipse with the fixed stroke colour, thickness 2, and a fill that
            // is always set whatever its alpha.
            Ellipse ellipse = new Ellipse()
            {
                Fill = new SolidColorBrush(drawAttribute.FillColor),
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(CursorStrokeColor),
                StrokeThickness = 2,
                Opacity = drawAttribute.Opacity,
                Name = "Ellipse"
            };
            return ellipse;
        }
        public static Polyline CreateEchelon(DrawingAttribute drawAttribute)
        {
            // Trapezoid with the top edge from w/3 to 2w/3 and a full-width base, closed by
            // repeating the first point; 90 by 60 gives (30,0),(60,0),(90,60),(0,60). No Name is
            // set, so CreateMasker returns at its empty-Name check for this shape.
            Polyline polyline = new Polyline()
            {
                Fill = new SolidColorBrush(drawAttribute.FillColor),
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),               
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };
            polyline.Points.Add(new Point(polyline.Width / 3, 0));
            polyline.Points.Add(new Point(polyline.Width * 2 / 3, 0));
            polyline.Points.Add(new Point(polyline.Width, polyline.Height));
            polyline.Points.Add(new Point(0, polyline.Height));
            polyline.Points.Add(new Point(polyline.Width / 3, 0));
            polyline.Stretch = Stretch.Fill;
            return polyline;
        }

        public static Polyline CreatePentagon(DrawingAttribute drawAttribute)
        {
            // Regular-looking pentagon stretched to the element size; the element's Name is set to
            // Echelon below.
            Polyline polyline = new Polyline()
            {
                Fill = new SolidColorBrush(drawAttribute.FillColor),
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),                
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };
            // All y values are derived from Width too, so the points fill a w by w box that
            // Stretch.Fill then maps onto Width by Height. For w=100 the points are
            // (50,0),(100,36.3),(80.9,100),(19.1,100),(0,36.3), from tan 36° for the shoulders and
            // sin 18°/(2 cos 36°) for the base inset.
            polyline.Points.Add(new Point(polyline.Width / 2, 0));
            polyline.Points.Add(new Point(polyline.Width, polyline.Width / 2 * Math.Tan(Math.PI / 5)));
            polyline.Points.Add(new Point(polyline.Width - polyline.Width * Math.Sin(Math.PI / 10) / 2 / Math.Cos(Math.PI / 5), polyline.Width));
            polyline.Points.Add(new Point(polyline.Width * Math.Sin(Math.PI / 10) / 2 / Math.Cos(Math.PI / 5), polyline.Width));
            polyline.Points.Add(new Point(0, polyline.Width / 2 * Math.Tan(Math.PI / 5)));
            polyline.Points.Add(new Point(polyline.Width / 2, 0));
            polyline.Stretch = Stretch.Fill;
            polyline.Name = "Echelon";
            return polyline;
        }

        public static FrameworkElement CreateCube(DrawingAttribute drawAttribute)
        {

            // Draws a cube as three figures that share edges: a closed top face and open front and
            // right faces. The depth offset starts at w/4 horizontally and h/4 vertically; at 200
            // by 100 the top face is (0,25),(50,0),(200,0),(150,25). With Stretch.None the
            // geometry is not scaled to the element, so scale_cube must rewrite coordinates on
            // each resize.
            double w = drawAttribute.Width;
            double h = drawAttribute.Height;
            Path path = new Path()
            {
                Fill = new SolidColorBrush(drawAttribute.FillColor),                
                Stretch = Stretch.None,
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };
            // The figure order (top, front, right) and one PolyLineSegment per figure are what
            // scale_cube and CubePath_SizeChanged index into.
            PathFigure pathfigure = new PathFigure() { IsClosed = true, StartPoint = new Point(0, h / 4) };
            pathfigure.Segments.Add(new PolyLineSegment() { IsSmoothJoin = true, Points = new PointCollection() { new Point(w / 4, 0), new Point(w, 0), new Point(w * 3 / 4, h / 4) } });

            PathFigure pathfigure1 = new PathFigure() { IsClosed = false, StartPoint = new Point(0, h / 4) };
            pathfigure1.Segments.Add(new PolyLineSegment() { IsSmoothJoin = true, Points = new PointCollection() { new Point(0, h), new Point(w * 3 / 4, h), new Point(w * 3 / 4, h / 4) } });

            PathFigure pathfigure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(w, 0) };
            pathfigure2.Segments.Add(new PolyLineSegment() { IsSmoothJoin = true, Points = new PointCollection() { new Point(w, h * 3 / 4), new Point(w * 3 / 4, h), new Point(w * 3 / 4, h / 4) } });

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathfigure);
            pathGeometry.Figures.Add(pathfigure1);
            pathGeometry.Figures.Add(pathfigure2);
            path.Data = pathGeometry;
            path.Name = "Cube";
            return path;
        }


        private static Color ColorAdjustLight(Color color, double n)
        {
            // Lightens or darkens a colour through ColorAdjustLuma. n - 1 is scaled by 1000 and
            // truncated toward zero, so 1.1 gives 100 and 0.9 gives about -100; the flag is true
            // when n is at least 1.
            int num1 = (int)((n - 1) * 1000.0);
            bool flag1 = n >= 1;
            // Packs the colour as a COLORREF with red in the low byte, then green and blue; the
            // alpha byte lands in the high byte.
            uint num2 = (uint)ColorAdjustLuma(color.A << 24 | color.B << 16 | color.G << 8 | color.R, num1, flag1);
            // Only the low three bytes are unpacked and FromRgb yields alpha 255, so the returned
            // colour is opaque whatever the input's alpha.
            return Color.FromRgb((byte)(num2 & byte.MaxValue), (byte)((num2 & 65280U) >> 8), (byte)((num2 & 16711680U) >> 16));
        }
        public static void CubePath_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Repaints a cube's fill after a resize. The stored fill chooses between dashed hidden
            // edges for an empty or transparent fill and three shaded faces for a solid colour.
            // Either way the result goes into Fill, which is why the original colour has to be
            // remembered.
            Path editObj = sender as Path;
            PathGeometry cube = editObj.Data as PathGeometry;
            PolyLineSegment linesegment0 = cube.Figures[0].Segments[0] as PolyLineSegment;

            PolyLineSegment linesegment1 = cube.Figures[1].Segments[0] as PolyLineSegment;

            PolyLineSegment linesegment2 = cube.Figures[2].Segments[0] as PolyLineSegment;


            // Fill is stored only while it is still a solid brush; after the first run Fill is a
            // VisualBrush, so later runs keep reading the original colour from PreviousFill.
            if ((editObj.Fill is SolidColorBrush) || (editObj.Fill == Brushes.Transparent))
            {
                SetPreviousFill(editObj, editObj.Fill);
            }
            // An empty or transparent stored fill draws the hidden edges in the stroke colour at
            // alpha 224, dashed two units on and four off.
            if (GetPreviousFill(editObj) == null || (GetPreviousFill(editObj) as SolidColorBrush)?.Color == Brushes.Transparent.Color)
            {
                Color color = (editObj.Stroke as SolidColorBrush).Color;
                color.A = 224;
                Path p = new Path()
                {
                    Stretch = Stretch.None,
                    Width = editObj.Width,
                    Height = editObj.Height,
                    Stroke = new SolidColorBrush(color),
                    StrokeThickness = editObj.StrokeThickness,
                    Opacity = editObj.Opacity,
                    SnapsToDevicePixels = true
                };
                p.StrokeDashArray.Add(2F);
                p.StrokeDashArray.Add(4F);
                double w = editObj.Width;
                double h = editObj.Height;

                // The hidden back-bottom corner takes its x from the top face's first point and
                // its y from the right face's first point, giving (d, h - d). Dashed lines run
                // from it to the top face's back-left corner, the front bottom-left and the right
                // face's lower corner. For a new 200 by 100 cube the corner is (50, 75).
                Point leftTop = new Point(linesegment0.Points[0].X, linesegment2.Points[0].Y);
                PathFigure linefigure0 = new PathFigure() { IsClosed = true, StartPoint = linesegment0.Points[0] };
                linefigure0.Segments.Add(new LineSegment() { IsSmoothJoin = true, Point = leftTop });

                PathFigure linefigure1 = new PathFigure() { IsClosed = true, StartPoint = linesegment1.Points[0] };
                linefigure1.Segments.Add(new LineSegment() { IsSmoothJoin = true, Point = leftTop });

                PathFigure linefigure2 = new PathFigure() { IsClosed = true, StartPoint = linesegment2.Points[0] };
                linefigure2.Segments.Add(new LineSegment() { IsSmoothJoin = true, Point = leftTop });

                PathGeometry pg = new PathGeometry();
                pg.Figures.Add(linefigure0);
                pg.Figures.Add(linefigure1);
                pg.Figures.Add(linefigure2);
                p.Data = pg;
                editObj.Fill = new VisualBrush(p);
            }
            else if (GetPreviousFill(editObj) is SolidColorBrush)
            {

                // Solid fill: the three faces are painted as polygons into a canvas. The
                // transparent diagonal from (0,0) to (w,h) makes the canvas content span the whole
                // element box, so the VisualBrush places the faces at their real coordinates.
                Canvas dc = new Canvas() { Width = editObj.Width, Height = editObj.Height };
                Line l = new Line()
                {
                    X1 = 0,
                    X2 = editObj.Width,
                    Y1 = 0,
                    Y2 = editObj.Height,
                    Stroke = Brushes.Transparent

                };
                dc.Children.Add(l);
                // The top face is lightened by factor 1.1, the front face keeps the stored colour
                // and the right face is darkened by 0.9, so the three faces differ in shade.
                Color c = ColorAdjustLight((GetPreviousFill(editObj) as SolidColorBrush).Color, 1.1);
                Polygon p1 = new Polygon()
                {
                    Points = linesegment0.Points.Clone(),
                    Stroke = null,
                    Fill = new SolidColorBrush(c)
                };
                // Each polygon starts with its figure's start point followed by the segment's
                // points, so it reproduces the complete face outline.
                p1.Points.Insert(0, cube.Figures[0].StartPoint);
                dc.Children.Add(p1);
                Polygon p2 = new Polygon()
                {
                    Points = linesegment1.Points.Clone(),
                    Stroke = null,
                    Fill = GetPreviousFill(editObj)

                };
                p2.Points.Insert(0, cube.Figures[1].StartPoint);
                dc.Children.Add(p2);
                c = ColorAdjustLight((GetPreviousFill(editObj) as SolidColorBrush).Color, .9);
                Polygon p3 = new Polygon()
                {
                    Points = linesegment2.Points.Clone(),
                    Stroke = null,
                    Fill = new SolidColorBrush(c)
                };
                p3.Points.Insert(0, cube.Figures[2].StartPoint);
                p3.Points.Add(linesegment1.Points[2]);
                dc.Children.Add(p3);


                editObj.Fill = new VisualBrush(dc);

            }
            // The null check allows the handler to be called without event arguments; only a real
            // event is marked handled.
            if (e != null)
            {
                e.Handled = true;
            }
        }
        public static FrameworkElement CreateCylinder(DrawingAttribute drawAttribute)
        {
            //圆柱体            
            double w = drawAttribute.Width;
            // Builds an open figure of the left side, the front base arc, the right side and three
            // arcs of radii (w/2, h/8) between the top corners forming the top ellipse. For 100 by
            // 80 the sides run from y=10 to y=70 and every arc has radii (50, 10). scale_cylinder
            // and CylinderPath_SizeChanged index segments 1 to 5, so this order must not change.
            double h = drawAttribute.Height;
            Path path = new Path()
            {
                Fill = new SolidColorBrush(drawAttribute.FillColor),                
                Stretch = Stretch.None,
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };
            PathFigure pathfigure = new PathFigure() { IsClosed = false, StartPoint = new Point(0, h / 8) };
            pathfigure.Segments.Add(new LineSegment() { IsSmoothJoin = true, Point = new Point(0, h * 7 / 8) });
            pathfigure.Segments.Add(new ArcSegment(new Point(w, h * 7 / 8), new Size(w / 2, h / 8), 0, false, SweepDirection.Counterclockwise, true));
            pathfigure.Segments.Add(new LineSegment() { IsSmoothJoin = true, Point = new Point(w, h / 8) });
            pathfigure.Segments.Add(new ArcSegment(new Point(0, h / 8), new Size(w / 2, h / 8), 0, false, SweepDirection.Clockwise, true));
            pathfigure.Segments.Add(new ArcSegment(new Point(w, h / 8), new Size(w / 2, h / 8), 0, false, SweepDirection.Clockwise, true));
            pathfigure.Segments.Add(new ArcSegment(new Point(0, h / 8), new Size(w / 2, h / 8), 0, false, SweepDirection.Clockwise, true));
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathfigure);
            path.Data = pathGeometry;
            path.Name = "Cylinder";
            return path;
        }


        public static void CylinderPath_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Follows the same fill pattern as the cube: a dashed back half of the base for an
            // empty or transparent fill, and a body plus a lighter top cap for a solid colour.
            Path editObj = sender as Path;
            PathGeometry cylinder = editObj.Data as PathGeometry;
            ArcSegment arcsegment = cylinder.Figures[0].Segments[1] as ArcSegment;
            if ((editObj.Fill is SolidColorBrush) || (editObj.Fill == Brushes.Transparent))
            {
                SetPreviousFill(editObj, editObj.Fill);
            }
            if (GetPreviousFill(editObj) == null || (GetPreviousFill(editObj) as SolidColorBrush)?.Color == Brushes.Transparent.Color)
            {
                Color color = (editObj.Stroke as SolidColorBrush).Color;
                color.A = 224;
                Path p = new Path()
                {

                    Stretch = Stretch.None,
                    Width = editObj.Width,
                    Height = editObj.Height,
                    Stroke = new SolidColorBrush(color),   
                    StrokeThickness = editObj.StrokeThickness,
                    Opacity = editObj.Opacity,
                    SnapsToDevicePixels = true
                };
                p.StrokeDashArray.Add(2F);
                p.StrokeDashArray.Add(4F);
                double w = editObj.Width;
                double h = editObj.Height;
                // The dashed arc starts at the front base arc's end (w, h - r) and runs back to
                // (0, h - r) with the same radii and sweep, so it draws the other half of the base
                // ellipse.
                Point startPoint = arcsegment.Point;
                PathFigure pathfigure0 = new PathFigure() { IsClosed = false, StartPoint = startPoint };
                pathfigure0.Segments.Add(new ArcSegment(new Point(0, startPoint.Y), arcsegment.Size, 0, false, SweepDirection.Counterclockwise, true));

                PathGeometry center = new PathGeometry();

                // The unstroked diagonal from (0,0) to (w,h) makes the brush content span the
                // whole element box, so the dashed arc stays at its real position instead of being
                // stretched to fill.
                PathFigure pathfigure1 = new PathFigure() { IsClosed = false, StartPoint = new Point(0, 0) };
                pathfigure1.Segments.Add(new PolyLineSegment() { IsSmoothJoin = true, Points = new PointCollection() { new Point(w, h) }, IsStroked = false });
                center.Figures.Add(pathfigure1);
                center.Figures.Add(pathfigure0);
                p.Data = center;
                editObj.Fill = new VisualBrush(p);



            }
            else if (GetPreviousFill(editObj) is SolidColorBrush)
            {
                Canvas drawingCanvas = new Canvas() { Width = editObj.Width, Height = editObj.Height };
                Path path1 = new Path()
                {
                    Width = editObj.Width,
                    Height = editObj.Height,                    
                    Stroke = null,
                    Fill = GetPreviousFill(editObj)
                };

                // Body: a copy of the outline without the arcs at indices 4 and 5, leaving the
                // side, base arc, other side and one top arc. Removing the higher index first
                // keeps the lower index valid.
                PathGeometry cc = new PathGeometry();
                PathFigure pp = cylinder.Figures[0].Clone();
                pp.Segments.RemoveAt(5);
                pp.Segments.RemoveAt(4);
                cc.Figures.Add(pp);
                path1.Data = cc;
                drawingCanvas.Children.Add(path1);
                // The cap is lightened by factor 1.1 so it stands out from the body painted in the
                // stored colour.
                Color LeftTopColor = ColorAdjustLight((GetPreviousFill(editObj) as SolidColorBrush).Color, 1.1);
                Path path2 = new Path()
                {
                    Width = editObj.Width,
                    Height = editObj.Height,
                    Stroke = null,
                    Fill = new SolidColorBrush(LeftTopColor)
                };
                pp = cylinder.Figures[0].Clone();
                // Removing segments 3 down to 0 leaves the start point (0, r) and the two
                // remaining arcs, a full top ellipse drawn over the body.
                pp.Segments.RemoveAt(3);
                pp.Segments.RemoveAt(2);
                pp.Segments.RemoveAt(1);
                pp.Segments.RemoveAt(0);
                cc = new PathGeometry();
                cc.Figures.Add(pp);
                path2.Data = cc;
                drawingCanvas.Children.Add(path2);

                editObj.Fill = new VisualBrush(drawingCanvas);

            }
            if (e != null)
            {
                e.Handled = true;
            }
        }
        public static FrameworkElement CreateCone(DrawingAttribute drawAttribute)
        {
            //圆锥
            double w = drawAttribute.Width;
            // Builds a closed figure from the apex (w/2, 0) to the left base end (0, 7h/8), along
            // the front base arc to (w, 7h/8) and back to the apex. For 100 by 80 the base ends
            // sit at y=70 with radii (50, 10). scale_cone expects this line, arc, line order.
            double h = drawAttribute.Height;
            Path path = new Path()
            {
                Fill = new SolidColorBrush(drawAttribute.FillColor),                
                Stretch = Stretch.None,
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };
            PathFigure pathfigure = new PathFigure() { IsClosed = true, StartPoint = new Point(w / 2, 0) };
            pathfigure.Segments.Add(new LineSegment() { IsSmoothJoin = true, Point = new Point(0, h * 7 / 8) });
            pathfigure.Segments.Add(new ArcSegment(new Point(w, h * 7 / 8), new Size(w / 2, h / 8), 0, false, SweepDirection.Counterclockwise, true));
            pathfigure.Segments.Add(new LineSegment() { IsSmoothJoin = true, Point = new Point(w / 2, 0) });
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathfigure);
            path.Data = pathGeometry;
            path.Name = "Cone";
            return path;
        }

        public static void ConePath_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the empty or transparent case is repainted, with the dashed back half of the
            // base built as for the cylinder. With a solid stored fill, Fill is left as it is.
            Path editObj = sender as Path;
            PathGeometry cone = editObj.Data as PathGeometry;
            ArcSegment arcsegment = cone.Figures[0].Segments[1] as ArcSegment;
            if ((editObj.Fill is SolidColorBrush) || (editObj.Fill == Brushes.Transparent))
            {
                SetPreviousFill(editObj, editObj.Fill);
            }
            if (GetPreviousFill(editObj) == null || (GetPreviousFill(editObj) as SolidColorBrush)?.Color == Brushes.Transparent.Color)
            {
                Color color = (editObj.Stroke as SolidColorBrush).Color;
                color.A = 224;

                Path p = new Path()
                {

                    Stretch = Stretch.None,
                    Width = editObj.Width,
                    Height = editObj.Height,
                    Stroke = new SolidColorBrush(color),
                    StrokeThickness = editObj.StrokeThickness,
                    Opacity = editObj.Opacity,
                    SnapsToDevicePixels = true
                };
                p.StrokeDashArray.Add(2F);
                p.StrokeDashArray.Add(4F);
                double w = editObj.Width;
                double h = editObj.Height;
                Point startPoint = arcsegment.Point;
                PathFigure pathfigure0 = new PathFigure() { IsClosed = false, StartPoint = startPoint };
                pathfigure0.Segments.Add(new ArcSegment(new Point(0, startPoint.Y), arcsegment.Size, 0, false, SweepDirection.Counterclockwise, true));

                PathGeometry center = new PathGeometry();

                PathFigure pathfigure1 = new PathFigure() { IsClosed = false, StartPoint = new Point(0, 0) };
                pathfigure1.Segments.Add(new PolyLineSegment() { IsSmoothJoin = true, Points = new PointCollection() { new Point(w, h) }, IsStroked = false });
                center.Figures.Add(pathfigure1);
                center.Figures.Add(pathfigure0);
                p.Data = center;
                editObj.Fill = new VisualBrush(p);
            }
            if (e != null)
            {
                e.Handled = true;
            }
        }

        //用手势后的3d形体曲面的创建
        private static FrameworkElement CreateCyone(DrawingAttribute drawAttribute, double Radius1, double Radius2, int EndStacks = 1, int Stacks = 1, int Slices = 36, double Fold1 = 0.1, double Fold2 = 0.9)
        {
            // Builds a 3D surface of revolution around the vertical axis from (0,-1,0) to (0,1,0).
            // It has a bottom disc of radius Radius1, a side that narrows or widens to Radius2,
            // and a top disc of radius Radius2. The mesh sits in a Viewport3D inside a
            // TrackballDecorator, with a wireframe on top. With the defaults (EndStacks 1, Stacks
            // 1, Slices 36) each of the three bands has 2 rings of 37 vertices, 222 positions in
            // all.
            TrackballDecorator tbd = new TrackballDecorator()
            {
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,                
                Opacity = drawAttribute.Opacity
            };
            // The viewport takes no input or hit tests, so mouse interaction is left to the
            // surrounding decorator.
            Viewport3D viewport = new Viewport3D()
            {
                IsManipulationEnabled = false,
                IsHitTestVisible = false,
                IsEnabled = false,
            };
            // The camera sits at z=2 looking down the negative z axis with a 60 degree field of
            // view, which frames the two-unit-tall shape.
            viewport.Camera = new PerspectiveCamera()
            {
                UpDirection = new Vector3D(0, 1, 0),
                FieldOfView = 60,
                LookDirection = new Vector3D(0, 0, -1),
                Position = new Point3D(0, 0, 2)
            };
            MeshGeometry3D lineGeometry3D = new MeshGeometry3D();
            ScreenSpaceLines3D lines = new ScreenSpaceLines3D()
            {
                Color = drawAttribute.StrokeColor,
                Thickness = drawAttribute.StrokeThiness
            };
            AxisAngleRotation3D axisAngleRotation3D = new AxisAngleRotation3D();
            RotateTransform3D retateTransform3D = new RotateTransform3D(axisAngleRotation3D);
            // e is the top centre and o the bottom centre; d = e - o = (0,2,0) is the axis vector
            // used for positions and cap normals.
            Point3D e = new Point3D(0, 1, 0);
            Point3D o = new Point3D(0, -1, 0);
            Vector3D d = e - o;
            Vector3D row;
            //e 起始点  o 终点  d 轴线向量
            if (d.X == 0 && d.Y == 0)
            {
                row = new Vector3D(0, -1, 0);
            }
            else
            {
                // row is a unit vector perpendicular to the axis, made by turning d by -90 degrees
                // around d × (0,0,1). Since d has a nonzero Y, this branch is the one taken.
                axisAngleRotation3D.Axis = Vector3D.CrossProduct(d, new Vector3D(0, 0, 1));
                axisAngleRotation3D.Angle = -90;
                row = d * retateTransform3D.Value;
                row.Normalize();
            }
            // From here on the same rotation spins around the shape's axis, so each slice's angle
            // turns row into a different radial direction.
            axisAngleRotation3D.Axis = -d;
            // Bottom cap: rings from radius 0 to Radius1 around o, all with normal -d, and texture
            // v from 0 to Fold1. Each ring has Slices+1 vertices; the last repeats the first
            // position so texture u runs from 0 to 1 without wrapping.
            for (int stack1 = 0; stack1 <= EndStacks; stack1++)
            {
                Vector3D detla1 = stack1 * Radius1 / EndStacks * row;
                // length1 and length2 are the indices of the first vertex of this ring and of the
                // next one.
                int length1 = stack1 * (Slices + 1);
                int length2 = (stack1 + 1) * (Slices + 1);
                for (int slice = 0; slice <= Slices; slice++)
                {
                    // Angles are spread evenly: with 36 slices, slice 9 sits at 90 degrees.
                    axisAngleRotation3D.Angle = slice * 360 / (double)Slices;
                    lineGeometry3D.Positions.Add(o + detla1 * retateTransform3D.Value);
                    lineGeometry3D.Normals.Add(-d);
                    lineGeometry3D.TextureCoordinates.Add(new Point(slice / (double)Slices, Fold1 * stack1 / (double)EndStacks));
                    if (stack1 < EndStacks && slice < Slices)
                    {
                        // Ring 0 has radius 0, so the quads touching it collapse to triangles and
                        // only one triangle per slice is emitted there.
                        if (stack1 != 0)
                        {
                            lineGeometry3D.TriangleIndices.Add(length1 + slice);
                            lineGeometry3D.TriangleIndices.Add(length2 + slice);
                            lineGeometry3D.TriangleIndices.Add(length1 + slice + 1);
                        }
                        lineGeometry3D.TriangleIndices.Add(length1 + slice);
                        lineGeometry3D.TriangleIndices.Add(length2 + slice);
                        lineGeometry3D.TriangleIndices.Add(length2 + slice + 1);
                    }
                }
            }

            // ScreenSpaceLines3D draws its points in pairs, one segment per pair; each slice adds
            // a radial spoke and one edge of the outer ring.
            for (int i = 0; i < EndStacks; i++)
            {
                int length1 = i * (Slices + 1);
                int length2 = (i + 1) * (Slices + 1);
                for (int j = 0; j < Slices; j++)
                {
                    lines.Points.Add(lineGeometry3D.Positions[length1 + j]);
                    lines.Points.Add(lineGeometry3D.Positions[length2 + j]);
                    lines.Points.Add(lineGeometry3D.Positions[length2 + j]);
                    lines.Points.Add(lineGeometry3D.Positions[length2 + j + 1]);
                }
            }
            // restCount is the number of vertices already added, used as the index offset for the
            // side band.
            int restCount = lineGeometry3D.Positions.Count;
            for (int stack = 0; stack <= Stacks; stack++)
            {
                // The side radius moves linearly from Radius1 at o to Radius2 at e, and texture v
                // from Fold1 to Fold2; the normal is the radial direction.
                Vector3D delta = ((Stacks - stack) * Radius1 + stack * Radius2) / Stacks * row;
                // The ring's centre moves along the axis from o to e, stack/Stacks of the way.
                Point3D p = o + (double)stack * d / Stacks;
                int length1 = restCount + stack * (Slices + 1);
                int length2 = restCount + (stack + 1) * (Slices + 1);
                for (int slice = 0; slice <= Slices; slice++)
                {
                    axisAngleRotation3D.Angle = slice * 360 / (double)Slices;
                    Vector3D ray = delta * retateTransform3D.Value;
                    lineGeometry3D.Normals.Add(ray);
                    lineGeometry3D.Positions.Add(p + ray);
                    lineGeometry3D.TextureCoordinates.Add(new Point(slice / (double)Slices, Fold1 + (Fold2 - Fold1) * stack / Stacks));
                    if (stack < Stacks && slice < Slices)
                    {
                        // Each quad between two side rings is split into two triangles sharing the
                        // edge from length2+slice to length1+slice+1.
                        lineGeometry3D.TriangleIndices.Add(length1 + slice);
                        lineGeometry3D.TriangleIndices.Add(length2 + slice);
                        lineGeometry3D.TriangleIndices.Add(length1 + slice + 1);
                        lineGeometry3D.TriangleIndices.Add(length1 + slice + 1);
                        lineGeometry3D.TriangleIndices.Add(length2 + slice);
                        lineGeometry3D.TriangleIndices.Add(length2 + slice + 1);
                    }
                }
            }
            // Side wireframe: a segment along the axis direction and an edge of the lower ring for
            // each slice.
            for (int i = 0; i < Stacks; i++)
            {
                int length1 = restCount + i * (Slices + 1);
                int length2 = restCount + (i + 1) * (Slices + 1);
                for (int j = 0; j < Slices; j++)
                {
                    lines.Points.Add(lineGeometry3D.Positions[length1 + j]);
                    lines.Points.Add(lineGeometry3D.Positions[length2 + j]);
                    lines.Points.Add(lineGeometry3D.Positions[length1 + j]);
                    lines.Points.Add(lineGeometry3D.Positions[length1 + j + 1]);
                }
            }
            // Top cap: rings shrink from Radius2 to 0 around e with normal d, and texture v runs
            // from Fold2 to 1.
            restCount = lineGeometry3D.Positions.Count;
            for (int stack = 0; stack <= EndStacks; stack++)
            {
                // Example: with EndStacks 2 the ring radii are Radius2, Radius2/2 and 0.
                Vector3D delta = Radius2 * (1 - stack / (double)EndStacks) * row;
                int length1 = restCount + stack * (Slices + 1);
                int length2 = restCount + (stack + 1) * (Slices + 1);
                for (int slice = 0; slice <= Slices; slice++)
                {
                    axisAngleRotation3D.Angle = slice * 360 / (double)Slices;
                    lineGeometry3D.Positions.Add(e + delta * retateTransform3D.Value);
                    lineGeometry3D.Normals.Add(d);
                    lineGeometry3D.TextureCoordinates.Add(new Point(slice / (double)Slices, Fold2 + (1 - Fold2) * stack / EndStacks));
                    if (stack < EndStacks && slice < Slices)
                    {
                        lineGeometry3D.TriangleIndices.Add(length1 + slice);
                        lineGeometry3D.TriangleIndices.Add(length2 + slice);
                        lineGeometry3D.TriangleIndices.Add(length1 + slice + 1);
                        // The last band ends at the zero-radius centre ring, so its second
                        // triangle would be degenerate and is skipped.
                        if (stack != EndStacks - 1)
                        {
                            lineGeometry3D.TriangleIndices.Add(length1 + slice + 1);
                            lineGeometry3D.TriangleIndices.Add(length2 + slice);
                            lineGeometry3D.TriangleIndices.Add(length2 + slice + 1);
                        }
                    }
                }
            }
            // Top wireframe: a radial spoke and an edge of the current ring per slice.
            for (int i = 0; i < EndStacks; i++)
            {
                int length1 = restCount + i * (Slices + 1);
                int length2 = restCount + (i + 1) * (Slices + 1);
                for (int j = 0; j < Slices; j++)
                {
                    lines.Points.Add(lineGeometry3D.Positions[length1 + j]);
                    lines.Points.Add(lineGeometry3D.Positions[length2 + j]);
                    lines.Points.Add(lineGeometry3D.Positions[length1 + j]);
                    lines.Points.Add(lineGeometry3D.Positions[length1 + j + 1]);
                }
            }
            ModelVisual3D m3 = new ModelVisual3D();
            // The same semi-transparent white (alpha 160) is used for front and back faces, so
            // inner surfaces show through.
            GeometryModel3D model = new GeometryModel3D
            {
                Geometry = lineGeometry3D,
                Material = new DiffuseMaterial(new SolidColorBrush(System.Windows.Media.Color.FromArgb(160, 255, 255, 255))),
                BackMaterial = new DiffuseMaterial(new SolidColorBrush(System.Windows.Media.Color.FromArgb(160, 255, 255, 255)))
            };
            m3.Content = model;

            // Only ambient white light is added; the wireframe goes in before the mesh.
            viewport.Children.Add(new ModelVisual3D() { Content = new AmbientLight(Colors.White) });
            viewport.Children.Add(lines);
            viewport.Children.Add(m3);

            tbd.Content = viewport;
            return tbd;
        }

        public static FrameworkElement CreateSphere(DrawingAttribute drawAttribute)
        {
            // Builds the sphere outline from two half ellipses, then the front half of the equator
            // with radii (w/2, h/8); the back half is traced but not stroked.
            // SpherePath_SizeChanged adds it as a dashed arc. scale_sphere expects these four arcs
            // in this order.
            double w = drawAttribute.Width;
            double h = drawAttribute.Height;

            Path path = new Path()
            {
                Fill = new SolidColorBrush(drawAttribute.FillColor),
                Stretch = Stretch.None,
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };
            PathFigure pathfigure = new PathFigure() { IsClosed = false, StartPoint = new Point(0, h / 2) };
            pathfigure.Segments.Add(new ArcSegment(new Point(w, h / 2), new Size(w / 2, h / 2), 0, false, SweepDirection.Clockwise, true));
            pathfigure.Segments.Add(new ArcSegment(new Point(0, h / 2), new Size(w / 2, h / 2), 0, false, SweepDirection.Clockwise, true));
            pathfigure.Segments.Add(new ArcSegment(new Point(w, h / 2), new Size(w / 2, h / 8), 0, false, SweepDirection.Counterclockwise, true));
            // isStroked is false, so this back half only returns the path to its start without
            // drawing a line.
            pathfigure.Segments.Add(new ArcSegment(new Point(0, h / 2), new Size(w / 2, h / 8), 0, false, SweepDirection.Clockwise, false));
            // The Nonzero fill rule keeps the area enclosed by the overlapping equator arcs filled
            // inside the outline.
            PathGeometry pathGeometry = new PathGeometry() { FillRule = FillRule.Nonzero };
            pathGeometry.Figures.Add(pathfigure);
            path.Data = pathGeometry;
            path.Name = "Sphere";
            return path;
        }

        public static TextBox CreateText(DrawingAttribute drawAttribute)
        {
            // Builds a wrapping, multi-line text box in the stroke colour over the fill colour,
            // named Text. FindResource throws when no SimpleTextBox resource can be found.
            TextBox label = new TextBox()
            {
                Height = drawAttribute.Height,
                Width = drawAttribute.Width,
                Foreground = new SolidColorBrush(drawAttribute.StrokeColor),
                Background = new SolidColorBrush(drawAttribute.FillColor),                
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                FontSize = 12,
                Style = (Style)Application.Current.FindResource("SimpleTextBox"),
                Opacity = drawAttribute.Opacity,
                //设置名称
                Name = "Text",
            };
            return label;
        }

        private static void Label_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Adds a new TextAdorner on each call; it runs on right-click and at the end of the
            // first sizing drag, and marks the event handled.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(sender as TextBox);
            adornerLayer.Add(new TextAdorner(sender as TextBox));
            e.Handled = true;
        }

        public static void SpherePath_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            // Repaints a sphere after a resize: a dashed back equator for an empty or transparent
            // fill, a radial gradient from the stored colour for a solid one.
            Path editObj = sender as Path;
            // As for the cube, only a still-solid Fill is stored, so the gradient set below is
            // never mistaken for the base colour.
            if ((editObj.Fill is SolidColorBrush) || (editObj.Fill == Brushes.Transparent))
            {
                SetPreviousFill(editObj, editObj.Fill);
            }
            if (GetPreviousFill(editObj) == null || (GetPreviousFill(editObj) as SolidColorBrush)?.Color == Brushes.Transparent.Color)
            {
                Color color = (editObj.Stroke as SolidColorBrush).Color;
                color.A = 224;
                Path p = new Path()
                {
                    Stretch = Stretch.None,
                    Width = editObj.Width,
                    Height = editObj.Height,
                    Stroke = new SolidColorBrush(color),                    
                    StrokeThickness = editObj.StrokeThickness,
                    Opacity = editObj.Opacity,
                    SnapsToDevicePixels = true,
                };
                p.StrokeDashArray.Add(2F);
                p.StrokeDashArray.Add(4F);
                double w = editObj.Width;
                double h = editObj.Height;
                // Segment 2 is the front equator arc; its end point (w, h/2) and radii start the
                // dashed back half, which runs to (0, h/2).
                ArcSegment arcsegment = (editObj.Data as PathGeometry).Figures[0].Segments[2] as ArcSegment;

                Point startPoint = arcsegment.Point;
                PathFigure pathfigure0 = new PathFigure() { IsClosed = false, StartPoint = startPoint };
                pathfigure0.Segments.Add(new ArcSegment(new Point(0, startPoint.Y), arcsegment.Size, 0, false, SweepDirection.Counterclockwise, true));

                PathGeometry center = new PathGeometry();

                PathFigure pathfigure1 = new PathFigure() { IsClosed = false, StartPoint = new Point(0, 0) };
                pathfigure1.Segments.Add(new PolyLineSegment() { IsSmoothJoin = true, Points = new PointCollection() { new Point(w, h) }, IsStroked = false });
                center.Figures.Add(pathfigure1);
                center.Figures.Add(pathfigure0);
                p.Data = center;
                editObj.Fill = new VisualBrush(p);
            }
            else if (GetPreviousFill(editObj) is SolidColorBrush)
            {
                // GradientOrigin (0.7, 0.3) puts the focus above and right of the centre.
                RadialGradientBrush radialbrush = new RadialGradientBrush()
                {
                    GradientOrigin = new Point(0.7, 0.3),                  
                };
                // The stops are derived from the stored colour with factors 1.5 at the focus and
                // 0.8 at the rim, with the unmodified colour halfway.
                Color c = Rgb2Hsl.ModifyBrightness((GetPreviousFill(editObj) as SolidColorBrush).Color, 1.5);
                radialbrush.GradientStops.Add(new GradientStop(c, 0.0));
                radialbrush.GradientStops.Add(new GradientStop((GetPreviousFill(editObj) as SolidColorBrush).Color, 0.5));
                c = Rgb2Hsl.ModifyBrightness((GetPreviousFill(editObj) as SolidColorBrush).Color, .8);
                radialbrush.GradientStops.Add(new GradientStop(c, 1.0));
                editObj.Fill = radialbrush;

            }

            if (e != null)
            {
                e.Handled = true;
            }
        }
        public static Polyline CreateHexagon(DrawingAttribute drawAttribute)
        {
            // Hexagon stretched to the element size; the element's Name is set to Pentagon below.
            Polyline polyline = new Polyline()
            {
                Fill = new SolidColorBrush(drawAttribute.FillColor),
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),              
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };


            // As with the pentagon, all coordinates come from Width and Stretch.Fill maps them to
            // the real size. With tan 30°, w=100 gives
            // (28.9,0),(71.1,0),(100,50),(71.1,100),(28.9,100),(0,50), closed by repeating the
            // first point.
            polyline.Points.Add(new Point(polyline.Width / 2 * Math.Tan(Math.PI / 6), 0));
            polyline.Points.Add(new Point(polyline.Width * (1 - Math.Tan(Math.PI / 6) / 2), 0));
            polyline.Points.Add(new Point(polyline.Width, polyline.Width / 2));
            polyline.Points.Add(new Point(polyline.Width * (1 - Math.Tan(Math.PI / 6) / 2), polyline.Width));
            polyline.Points.Add(new Point(polyline.Width / 2 * Math.Tan(Math.PI / 6), polyline.Width));
            polyline.Points.Add(new Point(0, polyline.Width / 2));
            polyline.Points.Add(new Point(polyline.Width / 2 * Math.Tan(Math.PI / 6), 0));

            polyline.Stretch = Stretch.Fill;
            polyline.Name = "Pentagon";
            return polyline;
        }
        public static Polyline CreateRectangle(DrawingAttribute drawAttribute)
        {
            // Builds a rectangle as a closed polyline named Rectangle; fill is set only for a
            // colour with nonzero alpha, as in CreateEllipse.
            Polyline p = new Polyline()
            {
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),                
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity
            };
            if (drawAttribute.FillColor.A != 0)
            {
                p.Fill = new SolidColorBrush(drawAttribute.FillColor);
            }
            // Nine points go clockwise from the top-left through each corner and edge midpoint,
            // and the last repeats the first to close the outline.
            p.Points.Add(new Point(0, 0));
            p.Points.Add(new Point(p.Width / 2, 0));
            p.Points.Add(new Point(p.Width, 0));
            p.Points.Add(new Point(p.Width, p.Height / 2));
            p.Points.Add(new Point(p.Width, p.Height));
            p.Points.Add(new Point(p.Width / 2, p.Height));
            p.Points.Add(new Point(0, p.Height));
            p.Points.Add(new Point(0, p.Height / 2));
            p.Points.Add(new Point(0, 0));
            p.Stretch = Stretch.Fill;
            // The square start cap fills the corner where the outline starts and ends.
            p.StrokeStartLineCap = PenLineCap.Square;
            p.Name = "Rectangle";
            return p;
        }

        public static Polyline CreateRectangleCur(DrawingAttribute drawAttribute)
        {
            // Variant of CreateRectangle with the fixed stroke colour, thickness 2 and an
            // always-set fill.
            Polyline p = new Polyline()
            {
                Width = drawAttribute.Width,
                Fill = new SolidColorBrush(drawAttribute.FillColor),
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(CursorStrokeColor),
                StrokeThickness = 2,
                Opacity = drawAttribute.Opacity,
            };
            p.Points.Add(new Point(0, 0));
            p.Points.Add(new Point(p.Width / 2, 0));
            p.Points.Add(new Point(p.Width, 0));
            p.Points.Add(new Point(p.Width, p.Height / 2));
            p.Points.Add(new Point(p.Width, p.Height));
            p.Points.Add(new Point(p.Width / 2, p.Height));
            p.Points.Add(new Point(0, p.Height));
            p.Points.Add(new Point(0, p.Height / 2));
            p.Points.Add(new Point(0, 0));
            p.Stretch = Stretch.Fill;
            p.StrokeStartLineCap = PenLineCap.Square;
            p.Name = "Rectangle";
            return p;
        }



        public static Line CreateLine(DrawingAttribute drawAttribute)
        {
            // Builds a diagonal from the origin to (Width, Height); the toolbar path moves both
            // endpoints to the mouse before drawing.
            return new Line()
            {
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity,
                X1 = 0,
                Y1 = 0,
                X2 = drawAttribute.Width,
                Y2 = drawAttribute.Height,
                Name = "Line"
            };
        }

        public static Line CreateLineCur(DrawingAttribute drawAttribute)
        {
            return new Line()
            {
                Width = drawAttribute.Width,
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(CursorStrokeColor),
                StrokeThickness = 2,
                Opacity = drawAttribute.Opacity,
                X1 = 0,
                Y1 = 0,
                X2 = drawAttribute.Width,
                Y2 = drawAttribute.Height,
                Name = "Line"
            };
        }

        public static Polyline CreatePolyLine(DrawingAttribute drawAttribute)
        {
            // Builds an empty, unsized stroke; round caps and joins keep sharp corners from
            // appearing between the many short segments added during freehand drawing.
            return new Polyline()
            {
                Stroke = new SolidColorBrush(drawAttribute.StrokeColor),
                StrokeThickness = drawAttribute.StrokeThiness,
                Opacity = drawAttribute.Opacity,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeDashCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,

                Name = "Polyline"
            };
        }

        /// <summary>
        /// Builds a triangle with the apex at top centre and the base along the bottom, closed by
        /// repeating the apex. Round caps and joins soften the corners, and Stretch.Fill follows
        /// later resizes.
        /// </summary>
        public static Polyline CreateTriangle(DrawingAttribute drawAttribute)
        {
            //三角形
            Polyline polyLine = new Polyline()
            {        
            Width = drawAttribute.Width,
            Height = drawAttribute.Height,
            Stroke = new SolidColorBrush(drawAttribute.StrokeColor),      
            StrokeThickness =  drawAttribute.StrokeThiness,       
            Opacity = drawAttribute.Opacity
            };
            // As for the ellipse, a fully transparent fill colour leaves Fill null.
            if (drawAttribute.FillColor.A != 0)
            {
                polyLine.Fill = new SolidColorBrush(drawAttribute.FillColor);
            }
            polyLine.StrokeStartLineCap = PenLineCap.Round;
            polyLine.StrokeEndLineCap = PenLineCap.Round;
            polyLine.StrokeDashCap = PenLineCap.Round;
            polyLine.StrokeLineJoin = PenLineJoin.Round;
            polyLine.Points.Add(new Point(drawAttribute.Width / 2, 0));
            polyLine.Points.Add(new Point(0, drawAttribute.Height));
            polyLine.Points.Add(new Point(drawAttribute.Width, drawAttribute.Height));
            polyLine.Points.Add(new Point(drawAttribute.Width / 2, 0));
            polyLine.Stretch = Stretch.Fill;
            polyLine.Name = "Triangle";
            return polyLine;
        }

        public static Polyline CreateTriangleCur(DrawingAttribute drawAttribute)
        {
            // Variant of CreateTriangle with the fixed stroke colour, thickness 2 and an
            // always-set fill, built in one initializer.
            Polyline polyLine = new Polyline()
            {
                Width = drawAttribute.Width,
                Fill = new SolidColorBrush(drawAttribute.FillColor),
                Height = drawAttribute.Height,
                Stroke = new SolidColorBrush(CursorStrokeColor),
                StrokeThickness = 2,
                Opacity = drawAttribute.Opacity,
                Points ={
                    new Point(drawAttribute.Width/2, 0),
                    new Point(0, drawAttribute.Height),
                    new Point(drawAttribute.Width, drawAttribute.Height), 
                    new Point(drawAttribute.Width/2, 0)
                },
                Stretch = Stretch.Fill,
                Name = "Triangle"

            };
            return polyLine;
        }

        private static bool bExtern = false;

        private static void FeObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag-to-size of a toolbar shape: it releases capture and detaches all three
            // sizing handlers, so later presses no longer resize the shape.
            FrameworkElement earea = sender as FrameworkElement;
            earea.ReleaseMouseCapture();
            earea.MouseLeftButtonDown -= FeObject_MouseLeftButtonDown;
            earea.MouseMove -= FeObject_MouseMove;
            earea.MouseLeftButtonUp -= FeObject_MouseLeftButtonUp;
            // A click without a drag leaves width or height at 0, and such an element is taken off
            // a CustomCanvas parent.
            if (earea.Width == 0 || earea.Height == 0)
            {
                if (earea.Parent != null && earea.Parent is CustomCanvas)
                {
                    (earea.Parent as CustomCanvas).Children.Remove(earea);
                    e.Handled = true;
                }
            }
        }

        private static void FeObject_MouseMove(object sender, MouseEventArgs e)
        {
            // Sizes the shape from the drag while the button is held and mirrors it when the
            // pointer crosses the anchor. Any exception in the resize is swallowed and the move is
            // still marked handled; stylus moves return before Handled is set.
            try
            {
                if (e.StylusDevice != null)
                {
                    return;
                }
                FrameworkElement earea = sender as FrameworkElement;
                Point movearea = e.GetPosition(earea);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // The transform is expected to be the ±1 ScaleTransform set on press; if it is
                    // something else, an identity scale is used.
                    ScaleTransform s = earea.RenderTransform as ScaleTransform;
                    //如果这个放缩的实例不存在，那么生成一个新的，放缩的比例是1
                    if (s == null)
                    {
                        s = new ScaleTransform(1, 1);
                    }
                    // GetPosition reports the pointer in the element's transformed space, and a ±1
                    // scale is its own inverse. Applying it again therefore gives the offset from
                    // the anchor in canvas directions.
                    Point Transformedmove = s.Transform(movearea);
                    // Example: anchor at canvas (200,100), pointer at (150,160). With identity
                    // scale the offset is (-50,60), so Width becomes 50 with ScaleX -1 and Height
                    // becomes 60 with ScaleY 1. On the next move to (140,170), GetPosition gives
                    // (60,70), the transform turns it back into (-60,70), and the shape stays
                    // mirrored at width 60.
                    if (Transformedmove.X < 0)
                    {
                        earea.Width = -Transformedmove.X;
                        s = new ScaleTransform(-1, s.ScaleY);
                    }
                    else
                    {
                        earea.Width = Transformedmove.X;
                        s = new ScaleTransform(1, s.ScaleY);
                    }
                    if (Transformedmove.Y < 0)
                    {
                        earea.Height = -Transformedmove.Y;
                        s = new ScaleTransform(s.ScaleX, -1);
                    }
                    else
                    {
                        earea.Height = Transformedmove.Y;
                        s = new ScaleTransform(s.ScaleX, 1);
                    }
                    // The transform's default origin is the element's top-left, so the flip pivots
                    // on the anchor and the shape grows left or up from it.
                    earea.RenderTransform = s;
                }
            }
            catch
            { }
            // Marking every mouse move handled keeps parent elements from handling the same move.
            e.Handled = true;
        }
        #endregion
        #endregion
    }
}
