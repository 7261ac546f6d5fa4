/*
 * Creates a WPF element (a Shape, or a TextBlock inside a Viewbox) and places it as a child of an
 * InkCanvas, styled from the given DrawingAttributes. A shape can be drawn by dragging: the caller
 * gets an instance from the name-based CreateInstance and sends mouse down, move and up to the
 * virtual handlers. The first handler adds the element at the press point, and the move handler
 * stretches it towards the pointer. A shape can also be built from points: the points overload
 * sizes and places the element from their bounding box in one call. In either case, holding the
 * left button over the element while the canvas is in point-erase mode removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
namespace GarvoRo
{
    internal class ShapeHelper
    {
        /// <summary>
        /// The wrapped element. The implicit conversion and every handler act on this one instance.
        /// </summary>
        protected FrameworkElement inObject;
        protected DrawingAttributes inkDA;
        protected InkCanvas inkCanvas;
        protected ShapeHelper(DrawingAttributes inkDA, InkCanvas inkCanvas, Type t = null)
        {
            if (t == null)
            {
                t = typeof(Shape);
            }
            // The `as` cast gives null for a type that does not derive from FrameworkElement. The
            // early return then leaves inkDA and inkCanvas unset and attaches no erase handlers.
            inObject = Activator.CreateInstance(t) as FrameworkElement;
            if (inObject == null)
            {
                return;
            }
            // Text is a Viewbox holding a TextBlock, so the text scales to fill whatever width and
            // height the Viewbox is given.
            if (t.Name == "Viewbox")
            {
                (inObject as Viewbox).Child = new TextBlock();
            }
            this.inkDA = inkDA;
            this.inkCanvas = inkCanvas;
            // MouseEnter catches the eraser being dragged onto the element, and MouseMove catches
            // erasing that is already over it. In both handlers, marking the event handled keeps
            // later handlers on the route from processing it.
            inObject.MouseEnter += InObject_MouseEnter;
            inObject.MouseMove += InObject_MouseMove;
        }

        public static implicit operator FrameworkElement(ShapeHelper shape)
        {
            return shape == null ? null : shape.inObject;
        }

        private void InObject_MouseMove(object sender, MouseEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed && inkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                inkCanvas.Children.Remove(inObject);
                e.Handled = true;
            }
        }

        private void InObject_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && inkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                inkCanvas.Children.Remove(inObject);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Maps a type name to an element. A null name throws, and an unrecognised name returns
        /// null. "Triangle" gets the TriangleHelper subclass.
        /// </summary>
        public static ShapeHelper CreateInstance(DrawingAttributes inkDA, InkCanvas inkCanvas, string t=null)
        {
            ShapeHelper shape=null;
            if (t == null)
            {
                throw new Exception("类型不能为空");
            }
            if(t == "Rectangle")
            {
                shape = new ShapeHelper(inkDA, inkCanvas, typeof(Rectangle));
            }
            else if(t == "Ellipse")
            {
                shape = new ShapeHelper(inkDA, inkCanvas, typeof(Ellipse));
            }
            else if(t=="Triangle")
            {
                shape = new TriangleHelper(inkDA, inkCanvas, typeof(Polygon));
            }
            else if(t=="Alpha")
            {
                shape = new ShapeHelper(inkDA, inkCanvas, typeof(Viewbox));
            }
            return shape;
        }

        /// <summary>
        /// Returns null when the name is unknown or pts is null. An empty array makes the LINQ Min
        /// call throw.
        /// </summary>
        public static ShapeHelper CreateInstance(DrawingAttributes inkDA, InkCanvas inkCanvas, Point[] pts, string header, string t = null)
        {
            ShapeHelper shape = CreateInstance(inkDA, inkCanvas, t);
            if (shape == null || pts == null)
            {
                return null;
            }
            // Takes the bounding box of the points. For example, (10,40) and (50,20) give left 10,
            // top 20, width 40, height 20.
            var rt = new Rect(new Point(pts.Min(p => p.X), pts.Min(p => p.Y)), 
                new Point(pts.Max(p => p.X), pts.Max(p => p.Y)));
            shape.inObject.Width = rt.Width;
            shape.inObject.Height = rt.Height;
            if(shape.inObject is Shape)
            {
                (shape.inObject as Shape).Stroke = new SolidColorBrush(inkDA.Color);
                (shape.inObject as Shape).StrokeThickness = inkDA.Height;
            }
            InkCanvas.SetLeft(shape.inObject, rt.Left);
            InkCanvas.SetTop(shape.inObject, rt.Top);
            // The element is added to the canvas only when the point count fits the type: two
            // points for Rectangle, Ellipse and Alpha, three for Triangle. Otherwise it is sized
            // and returned but never shown.
            if ((t == "Rectangle" || t=="Ellipse") && pts.Length==2)
            {
                inkCanvas.Children.Add(shape.inObject);
            }else if(t=="Triangle" && pts.Length == 3)
            {
                Polygon po = shape.inObject as Polygon;
                // Polygon points use the element's own coordinates, so each point is shifted by
                // the box's top-left. With the box above, (10,40) becomes (0,20).
                Point[] pt = pts.Select(p => new Point(p.X - rt.Left, p.Y - rt.Top)).ToArray();
                po.Points.Add(pt[0]);
                po.Points.Add(pt[1]);
                po.Points.Add(pt[2]);
                inkCanvas.Children.Add(shape.inObject);
            }else if(t=="Alpha" && pts.Length == 2)
            {
                ((shape.inObject as Viewbox).Child as TextBlock).Foreground= new SolidColorBrush(inkDA.Color);
                ((shape.inObject as Viewbox).Child as TextBlock).Text = header;
                inkCanvas.Children.Add(shape.inObject);
            }
            return shape;
        }

        public virtual void ShapeHelper_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Also makes this helper's attributes the canvas's default ink attributes.
            inkCanvas.DefaultDrawingAttributes = inkDA;
            var s = inObject as Shape;
            if (s != null)
            {
                s.Stroke = new SolidColorBrush(inkDA.Color);
                s.StrokeThickness = inkDA.Height;
            }
            inkCanvas.Children.Add(inObject);
            // The element starts at 1×1 at the pointer, and ShapeHelper_MouseMove grows it from
            // there.
            inObject.Width = 1;
            inObject.Height = 1;
            var pt = e.GetPosition(inkCanvas);
            InkCanvas.SetTop(inObject, pt.Y);
            InkCanvas.SetLeft(inObject, pt.X);
        }

        public virtual void ShapeHelper_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(inkCanvas);
            // The size is the pointer minus the element's top-left. A press at (100,100) with the
            // pointer at (160,130) gives 60×30.
            Point size = new Point(p.X - InkCanvas.GetLeft(inObject),
                p.Y - InkCanvas.GetTop(inObject));
            var s = inObject as Shape;
            // If the drag goes up or left of the start point, a component is negative and the size
            // stays unchanged, so shapes grow only down and to the right. A Viewbox is not a
            // Shape, so it is never resized here.
            if (size.X >=0 && size.Y >= 0 && s!=null)
            {
                s.Width = size.X;
                s.Height = size.Y;
            }
        }

        /// <summary>
        /// Does nothing on release. Subclasses can override it.
        /// </summary>
        public virtual void ShapeHelper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) { }
    }
}
