/*
 * Supplies WPF adorners: a font toolbar that sits over a TextBox while it is edited, and drag
 * handles that reshape polyline and path figures. TextAdorner starts a mouse hook when its toolbar
 * loads and removes itself when a hooked message lands outside both the box and the toolbar; the
 * toolbar's unload then undoes its changes to the box. RectAdorner and TriangelAdorner turn the
 * shape's stretch transform into its points when a drag starts, edit points and size during the
 * drag, and set Stretch.Fill again when it ends. CubeAdorner and CylinderAdorner rebuild a Path's
 * figures from one handle's vertical position. Each adorner has one visual child, and every drag
 * step calls InvalidateArrange so ArrangeOverride moves the handles onto the edited geometry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace GarvoRo
{
    /// <summary>
    /// Shows a FontToolBar next to a TextBox while it is being edited; its lifetime follows the
    /// toolbar's Loaded and Unloaded events, and removing it from the adorner layer is what
    /// triggers the restore step in MaskText_Unloaded.
    /// </summary>
    internal class TextAdorner : Adorner
    {
        /// <summary>
        /// The toolbar is the adorner's only visual child; GetVisualChild returns it and
        /// ArrangeOverride decides whether it goes above or below the box.
        /// </summary>
        private FontToolBar maskText;
        private Brush brush;//保存原有的Background,以还原原状
        /// <summary>
        /// Mouse hook built with the current thread's id; it is hooked when the toolbar loads and
        /// unhooked when it unloads, so it is active only while the adorner is shown.
        /// </summary>
        private readonly MouseHook mh = new MouseHook { iThread = Win32Api.GetCurrentThreadId() };

        /// <summary>
        /// The toolbar is built for the same TextBox and added as a visual child before any
        /// handlers are wired, so the layer can measure and render it once the adorner is attached.
        /// </summary>
        public TextAdorner(TextBox adornedElement) : base(adornedElement)
        {
            maskText = new FontToolBar(adornedElement);
            AddVisualChild(maskText);

            maskText.Loaded += MaskText_Loaded;//让文本框失去焦点时，自动移除其提醒器，并还原其状态
            maskText.Unloaded += MaskText_Unloaded;
            maskText.MouseDown += MaskText_MouseDown;

            // Focusable is set here and cleared on unload, so the box takes keyboard input only
            // while an adorner is present.
            adornedElement.Focusable = true;
            // ClearValue drops only the local value, so a border brush supplied by a style would
            // still apply.
            adornedElement.ClearValue(TextBox.BorderBrushProperty);//去掉边框
        }

        private void MaskText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;//传播此事件，让TextBox也响应此事件
        }

        /// <summary>
        /// Undoes what MaskText_Loaded set up; it runs when the adorner leaves the visual tree,
        /// which Mh_MouseMoveEvent causes by removing the adorner from its layer.
        /// </summary>
        private void MaskText_Unloaded(object sender, RoutedEventArgs e)
        {
            // The handler is detached before UnHook so later hook callbacks no longer reach this
            // adorner once it is gone.
            mh.MouseMoveEvent -= new MouseHook.MouseMoveHandler(Mh_MouseMoveEvent);

            mh.UnHook();

            if (this.AdornedElement is TextBox t)
            {
                // Without focus the box stops taking keyboard input until a new adorner is
                // attached.
                t.Focusable = false;
                t.BorderBrush = null;
                t.Background = brush;//还原透明状态

                // The almost invisible background that MaskText_Loaded gave the parent panel is
                // cleared here.
                if (t.Parent != null)
                {
                    (t.Parent as Panel).Background = null;
                }

                //若是无文本则移除
                if (t.Text == null || t.Text.Length == 0)
                {
                    // A box whose text is null or empty is taken out of its parent panel, so an
                    // edit that produced no text leaves nothing behind.
                    if (t.Parent != null)
                    {
                        (t.Parent as Panel).Children.Remove(t);
                    }
                }

                // NaN is WPF's automatic size, so the box's height follows its content again.
                t.Height = double.NaN;
            }
        }

        /// <summary>
        /// Runs once the toolbar is in the visual tree: starts the hook, focuses the box, and saves
        /// the old background so that unload can put it back.
        /// </summary>
        private void MaskText_Loaded(object sender, RoutedEventArgs e)
        {
            //注册鼠标点击事件，再下一个鼠标消息时即移除提示框
            mh.SetHook();
            // Once subscribed, every hooked mouse message reaches Mh_MouseMoveEvent until unload
            // removes the handler.
            mh.MouseMoveEvent += new MouseHook.MouseMoveHandler(Mh_MouseMoveEvent);

            (AdornedElement as TextBox)?.Focus();//规定TextBox的焦点在提醒器加载时才获得焦点

            //将TextBox背景设置为白色
            brush = (this.AdornedElement as TextBox)?.Background;

            // c is null when the brush is not a SolidColorBrush, so only a missing brush or a
            // solid transparent one is replaced with white; gradients and other non-solid brushes
            // stay as they are.
            var c = (brush as SolidColorBrush)?.Color;
            Color t = Brushes.Transparent.Color;
            if (brush == null || c == t)
            {
                // After this, the parent is cast to Panel and given a brush with alpha 1, nearly
                // invisible but non-null, so the whole panel area takes part in hit testing.
                if (AdornedElement is TextBox)
                {
                    (AdornedElement as TextBox).Background = Brushes.White;
                }
            }

            ((AdornedElement as TextBox).Parent as Panel).Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
        }

        /// <summary>
        /// Decides whether the adorner should close: move and wheel messages are ignored, other
        /// messages whose position falls inside the TextBox or the toolbar keep it open, and
        /// anything else removes the adorner. The method returns true on every path.
        /// </summary>
        private bool Mh_MouseMoveEvent(object sender, MouseButtonEventArgs e)
        {
            if (e.RoutedEvent == MouseMoveEvent || e.RoutedEvent == MouseWheelEvent)
            {
                return true;
            }

            //鼠标要么进入文本框范围，要么进入提醒器范围
            Point pt = Mouse.GetPosition(AdornedElement);
            // Each position is taken relative to its own element, so both rectangles start at
            // (0,0) and need only RenderSize; a toolbar 200 wide and 30 high holds every point
            // from (0,0) to (200,30) in its own coordinates, even though it is drawn 30 units
            // above the box.
            Point ptMaskText = Mouse.GetPosition(maskText);
            Rect layoutRect = new Rect(AdornedElement.RenderSize);
            Rect maskRect = new Rect(maskText.RenderSize);
            if (layoutRect.Contains(pt) || maskRect.Contains(ptMaskText))
            {
                return true;
            }

            //移除掉该提醒器
            AdornerLayer rlLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
            // Removal detaches the toolbar from the tree, which raises its Unloaded event and runs
            // MaskText_Unloaded; the null check covers an element that has no adorner layer.
            rlLayer?.Remove(this);

            return true;
        }

        protected override Visual GetVisualChild(int index)
        {
            return maskText;
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Puts the toolbar 30 units above the box unless that would reach past the top of the
        /// screen, in which case it goes 5 units below. A box whose top is at screen Y 20 gives 20
        /// - 30 = -10 &lt; 0, so the toolbar is arranged at finalSize.Height + 5; at screen Y 200
        /// it goes to Y -30.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.AdornedElement.PointToScreen(new Point(0, 0)).Y - 30 < 0)
            {
                // The arranged width is the toolbar's MinWidth, not its desired size.
                maskText.Arrange(new Rect(0, finalSize.Height + 5.0, maskText.MinWidth, maskText.Height));
            }
            else
            {
                maskText.Arrange(new Rect(0, -30.0, maskText.MinWidth, maskText.Height));
            }

            return finalSize;
        }
    }

    /// <summary>
    /// Four resize handles for a polyline that must have at least eight points; dragging them edits
    /// Points 7, 1, 3 and 5 and can move and resize the polyline on its Canvas.
    /// </summary>
    internal class RectAdorner : Adorner
    {
        /// <summary>
        /// Each thumb is 10x10 and aligned top-left, so its Margin alone decides where it appears;
        /// ArrangeOverride depends on this.
        /// </summary>
        public RectAdorner(Polyline adornedElement) : base(adornedElement)
        {
            AddVisualChild(maskGrid);

            #region 给Thumb设置为圆形
            // The template replaces the thumb's default look with an ellipse of fixed fill and
            // stroke; all four thumbs share this one template instance.
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Ellipse));
            factory.SetValue(Ellipse.FillProperty, new SolidColorBrush(Color.FromRgb(253, 254, 63)));
            factory.SetValue(Shape.StrokeProperty, new SolidColorBrush(Color.FromRgb(253, 254, 63)));
            factory.SetValue(Ellipse.StrokeThicknessProperty, 1.0);

            ControlTemplate template = new ControlTemplate(typeof(Thumb))
            {
                VisualTree = factory
            };
            #endregion

            // Child order matters: Grid_DragDelta and ArrangeOverride find thumbs by index, with 0
            // and 2 dragging horizontally and 1 and 3 vertically.
            maskGrid.Children.Add(new Thumb
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.SizeWE,
                Background = Brushes.Red,
                Width = 10,
                Height = 10,
                Template = template
            });
            maskGrid.Children.Add(new Thumb
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.SizeNS,
                Background = Brushes.Red,
                Width = 10,
                Height = 10,
                Template = template
            });
            maskGrid.Children.Add(new Thumb
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.SizeWE,
                Background = Brushes.Red,
                Width = 10,
                Height = 10,
                Template = template
            });
            maskGrid.Children.Add(new Thumb
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.SizeNS,
                Background = Brushes.Red,
                Width = 10,
                Height = 10,
                Template = template
            });


            // The handlers are added once on the grid; thumb drag events bubble up to it, and
            // e.Source tells which thumb fired.
            maskGrid.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Grid_DragDelta));
            maskGrid.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(Grid_DragStart));
            maskGrid.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(Grid_DragCompleted));
        }

        /// <summary>
        /// With Fill set again, the edited points scale to the element's Width and Height.
        /// </summary>
        private void Grid_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            (AdornedElement as Polyline).Stretch = Stretch.Fill;
        }

        /// <summary>
        /// Turns the points into the positions they were drawn at, so the shape does not jump when
        /// stretching is turned off for the drag.
        /// </summary>
        private void Grid_DragStart(object sender, DragStartedEventArgs e)
        {
            Polyline polyline = AdornedElement as Polyline;

            // The transform is read before Stretch changes, while it still describes the stretched
            // rendering.
            Transform trans = polyline.RenderedGeometry.Transform;

            polyline.Stretch = Stretch.None;

            // Each point is replaced by its rendered position; if Fill maps a 0 to 50 range onto a
            // 100-wide element, a point at X 25 becomes X 50.
            for (int i = 0; i < polyline.Points.Count; i++)
            {
                Point p = trans.Transform(polyline.Points[i]);

                polyline.Points[i] = p;
            }
        }

        /// <summary>
        /// Moves the edge belonging to the dragged thumb, using the pointer position relative to
        /// the polyline rather than the drag delta. The horizontal span is read as Points[2].X -
        /// Points[0].X and the vertical span as Points[6].Y - Points[0].Y.
        /// </summary>
        private void Grid_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Polyline polyline = AdornedElement as Polyline;

            Point pt = Mouse.GetPosition(AdornedElement);

            // Left handle: a pointer at a smaller X than Points[0] becomes the new origin;
            // otherwise the origin stays put and only Points[7] follows the pointer.
            if (object.ReferenceEquals(e.Source, maskGrid.Children[0]))
            {
                Point start;
                if (pt.X < polyline.Points[0].X)
                {
                    start = pt;
                }
                else
                {
                    start = polyline.Points[0];
                }

                // A move more than half the horizontal span away from Points[0] is ignored; with
                // Points[0].X 0 and Points[2].X 100, a pointer at 60 is rejected and one at -10 is
                // accepted.
                if (Math.Abs(pt.X - polyline.Points[0].X) > (polyline.Points[2].X - polyline.Points[0].X) / 2)
                {
                    return;
                }

                // Shifting every point by -start.X keeps the points in place relative to the new
                // origin; with start.X -10 every X grows by 10.
                for (int i = 0; i < polyline.Points.Count; i++)
                {
                    polyline.Points[i] = new Point(polyline.Points[i].X - start.X, polyline.Points[i].Y);
                }

                // Canvas.GetLeft and GetTop are read as the element's current offsets, so the
                // polyline is expected to sit on a Canvas with both set; the offset changes by the
                // distance between the old and new origin in the parent's coordinates.
                UIElement p = LogicalTreeHelper.GetParent(this.AdornedElement) as UIElement;

                Point pNow = this.AdornedElement.TranslatePoint(new Point(0, 0), p);

                Point pAfter = this.AdornedElement.TranslatePoint(new Point(start.X, 0), p);

                Canvas.SetLeft(this.AdornedElement, Canvas.GetLeft(this.AdornedElement) + pAfter.X - pNow.X);
                Canvas.SetTop(this.AdornedElement, Canvas.GetTop(this.AdornedElement) + pAfter.Y - pNow.Y);

                // Subtracting a negative start.X widens the element: with start.X -10 the Width
                // grows by 10.
                polyline.Width -= start.X;

                // When the origin moved, the handle point sits on the new left edge at X 0;
                // otherwise it takes the pointer's X inside the shape.
                if (start == pt)
                {
                    polyline.Points[7] = new Point(0, polyline.Points[7].Y);
                }
                else
                {
                    polyline.Points[7] = new Point(pt.X, polyline.Points[7].Y);
                }
            }
            else if (object.ReferenceEquals(e.Source, maskGrid.Children[1]))
            {
                // Top handle: the same steps as the left handle along Y, covering the origin
                // shift, the Canvas correction, the Height change and the placement of Points[1].
                Point start;
                if (pt.Y < polyline.Points[0].Y)
                {
                    start = pt;
                }
                else
                {
                    start = polyline.Points[0];
                }

                if (Math.Abs(pt.Y - polyline.Points[0].Y) > (polyline.Points[6].Y - polyline.Points[0].Y) / 2)
                {
                    return;
                }

                for (int i = 0; i < polyline.Points.Count; i++)
                {
                    polyline.Points[i] = new Point(polyline.Points[i].X, polyline.Points[i].Y - start.Y);
                }

                UIElement p = LogicalTreeHelper.GetParent(this.AdornedElement) as UIElement;

                Point pNow = this.AdornedElement.TranslatePoint(new Point(0, 0), p);

                Point pAfter = this.AdornedElement.TranslatePoint(new Point(0, start.Y), p);

                Canvas.SetLeft(this.AdornedElement, Canvas.GetLeft(this.AdornedElement) + pAfter.X - pNow.X);
                Canvas.SetTop(this.AdornedElement, Canvas.GetTop(this.AdornedElement) + pAfter.Y - pNow.Y);

                polyline.Height -= start.Y;

                if (start == pt)
                {
                    polyline.Points[1] = new Point(polyline.Points[1].X, 0);
                }
                else
                {
                    polyline.Points[1] = new Point(polyline.Points[1].X, pt.Y);
                }
            }
            else if (ReferenceEquals(e.Source, maskGrid.Children[2]))
            {
                // Right handle: ignored when the pointer is more than half the span from
                // Points[2]; the Width grows only when the pointer passes Points[2], while
                // Points[3] follows the pointer's X on every accepted move.
                if (Math.Abs(pt.X - polyline.Points[2].X) > (polyline.Points[2].X - polyline.Points[0].X) / 2)
                {
                    return;
                }

                if (pt.X > polyline.Points[2].X)
                {
                    polyline.Width = pt.X;
                }

                polyline.Points[3] = new Point(pt.X, polyline.Points[3].Y);
            }
            else if (ReferenceEquals(e.Source, maskGrid.Children[3]))
            {
                // Bottom handle, like the right handle along Y, with Points[6] as the far edge and
                // Height and Points[5] as the values changed.
                if (Math.Abs(pt.Y - polyline.Points[6].Y) > (polyline.Points[6].Y - polyline.Points[0].Y) / 2)
                {
                    return;
                }

                if (pt.Y > polyline.Points[6].Y)
                {
                    polyline.Height = pt.Y;
                }

                polyline.Points[5] = new Point(polyline.Points[5].X, pt.Y);
            }

            // Schedules ArrangeOverride so the thumbs follow the edited points.
            this.InvalidateArrange();
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.maskGrid;
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Each thumb's Margin is its point mapped through the current rendered transform, minus 5
        /// so the 10x10 ellipse is centred on it: thumb 0 on Points[7], 1 on Points[1], 2 on
        /// Points[3] and 3 on Points[5].
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Polyline polyline = AdornedElement as Polyline;

            Transform trans = polyline.RenderedGeometry.Transform;

            Point pTL = trans.Transform(polyline.Points[7]);
            (maskGrid.Children[0] as Thumb).Margin = new Thickness(pTL.X - 5, pTL.Y - 5, 0, 0);

            Point pM = trans.Transform(polyline.Points[1]);
            (maskGrid.Children[1] as Thumb).Margin = new Thickness(pM.X - 5, pM.Y - 5, 0, 0);

            Point pBR = trans.Transform(polyline.Points[3]);
            (maskGrid.Children[2] as Thumb).Margin = new Thickness(pBR.X - 5, pBR.Y - 5, 0, 0);

            Point pMLe = trans.Transform(polyline.Points[5]);
            (maskGrid.Children[3] as Thumb).Margin = new Thickness(pMLe.X - 5, pMLe.Y - 5, 0, 0);



            // The grid is 10 units larger than the adorned size on each axis, so thumbs centred on
            // the far edges still fall inside its layout area.
            maskGrid.Arrange(new Rect(0, 0, finalSize.Width + 10, finalSize.Height + 10));

            return finalSize;
        }
        /// <summary>
        /// Field initialisers run before the constructor body, so the grid exists when
        /// AddVisualChild is called.
        /// </summary>
        private Grid maskGrid = new Grid();
    }

    /// <summary>
    /// One handle that slides Points[0] of a polyline horizontally within the element and keeps
    /// Points[3] on the same spot.
    /// </summary>
    internal class TriangelAdorner : Adorner
    {
        public TriangelAdorner(Polyline adornedElement) : base(adornedElement)
        {
            AddVisualChild(maskGrid);

            #region 给Thumb设置为圆形
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Ellipse));
            factory.SetValue(Ellipse.FillProperty, new SolidColorBrush(Color.FromRgb(253, 254, 63)));
            factory.SetValue(Shape.StrokeProperty, new SolidColorBrush(Color.FromRgb(253, 254, 63)));
            factory.SetValue(Ellipse.StrokeThicknessProperty, 1.0);

            ControlTemplate template = new ControlTemplate(typeof(Thumb))
            {
                VisualTree = factory
            };
            #endregion

            maskGrid.Children.Add(new Thumb
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.SizeWE,
                Width = 10,
                Height = 10,
                Template = template
            });

            // As in RectAdorner, the thumb's bubbling drag events are handled on the grid.
            maskGrid.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Grid_DragDelta));
            maskGrid.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(Grid_DragStart));
            maskGrid.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(Grid_DragCompleted));
        }

        private void Grid_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            (AdornedElement as Polyline).Stretch = Stretch.Fill;
        }

        /// <summary>
        /// The same conversion as in RectAdorner: rendered positions replace the points and
        /// stretching is off until the drag completes.
        /// </summary>
        private void Grid_DragStart(object sender, DragStartedEventArgs e)
        {
            Polyline polyline = AdornedElement as Polyline;

            Transform trans = polyline.RenderedGeometry.Transform;

            polyline.Stretch = Stretch.None;

            for (int i = 0; i < polyline.Points.Count; i++)
            {
                Point p = trans.Transform(polyline.Points[i]);

                polyline.Points[i] = p;
            }
        }

        private void Grid_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Polyline polyline = AdornedElement as Polyline;

            Point pt = Mouse.GetPosition(AdornedElement);

            // The pointer's X must lie between 0 and Width inclusive, or the move is dropped.
            // Points[3] then takes Points[0]'s new position, so with Points[0] at (10,0) a pointer
            // at X 30 sets both points to (30,0).
            if (object.ReferenceEquals(e.Source, maskGrid.Children[0]))
            {
                if (pt.X < 0)
                {
                    return;
                }

                if (pt.X > polyline.Width)
                {
                    return;
                }

                polyline.Points[0] = new Point(pt.X, polyline.Points[0].Y);

                polyline.Points[3] = new Point(pt.X, polyline.Points[0].Y);
            }

            this.InvalidateArrange();
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.maskGrid;
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Centres the single thumb on Points[0] as rendered.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Polyline polyline = AdornedElement as Polyline;

            Transform trans = polyline.RenderedGeometry.Transform;

            Point pTL = trans.Transform(polyline.Points[0]);
            (maskGrid.Children[0] as Thumb).Margin = new Thickness(pTL.X - 5, pTL.Y - 5, 0, 0);

            maskGrid.Arrange(new Rect(0, 0, finalSize.Width + 10, finalSize.Height + 10));

            return finalSize;
        }
        private Grid maskGrid = new Grid();
    }

    /// <summary>
    /// One vertical handle on a Path; the handle's Y becomes a depth d, and from d the three
    /// figures are rebuilt using the path's Width and Height.
    /// </summary>
    internal class CubeAdorner : Adorner
    {
        public CubeAdorner(Path adornedElement) : base(adornedElement)
        {
            AddVisualChild(maskGrid);

            #region 给Thumb设置为圆形
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Ellipse));
            factory.SetValue(Ellipse.FillProperty, new SolidColorBrush(Color.FromRgb(253, 254, 63)));
            factory.SetValue(Shape.StrokeProperty, new SolidColorBrush(Color.FromRgb(253, 254, 63)));
            factory.SetValue(Ellipse.StrokeThicknessProperty, 1.0);

            ControlTemplate template = new ControlTemplate(typeof(Thumb))
            {
                VisualTree = factory
            };
            #endregion

            maskGrid.Children.Add(new Thumb
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.ScrollNS,
                Width = 10,
                Height = 10,
                Template = template
            });

            maskGrid.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Grid_DragDelta));
        }

        /// <summary>
        /// The Data is expected to be a PathGeometry with at least three figures, each starting
        /// with a PolyLineSegment.
        /// </summary>
        private void Grid_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Path p = AdornedElement as Path;

            Point pt = Mouse.GetPosition(AdornedElement);

            if (object.ReferenceEquals(e.Source, maskGrid.Children[0]))
            {
                // Pointer Y is accepted only between 0 and Height inclusive.
                if (pt.Y < 0 || pt.Y > p.Height)
                {
                    return;
                }

                PathGeometry data = p.Data as PathGeometry;
                PolyLineSegment lineArc = data.Figures[0].Segments[0] as PolyLineSegment;//左前
                double width = p.Width;
                double height = p.Height;
                // Only StartPoint.Y changes and the old X is kept. With width 100, height 80 and d
                // 20, figure 0 runs from the start to (20,0), (100,0) and (80,20).
                var start = data.Figures[0].StartPoint;
                start.Y = pt.Y;
                data.Figures[0].StartPoint = start;
                lineArc.Points = new PointCollection()
                {
                    new Point(start.Y,0),
                    new Point(width,0),
                    new Point(width - start.Y,start.Y)
                };

                // Figure 1 shares the start point and runs to (0,height), (width-d,height) and
                // (width-d,d); in the example that is (0,80), (80,80) and (80,20).
                PolyLineSegment lineArc2 = data.Figures[1].Segments[0] as PolyLineSegment;//左后
                data.Figures[1].StartPoint = start;

                lineArc2.Points = new PointCollection()
                {
                    new Point(0,height),
                    new Point(width - start.Y,height),
                    new Point(width-start.Y,start.Y)
                };

                // Figure 2 starts at (width,0) and runs to (width,height-d), (width-d,height) and
                // (width-d,d); in the example (100,60), (80,80) and (80,20), so all three figures
                // meet at (width-d,d).
                PolyLineSegment lineArc3 = data.Figures[2].Segments[0] as PolyLineSegment;//右上
                data.Figures[2].StartPoint = new Point(width, 0);
                lineArc3.Points = new PointCollection()
                {
                    new Point(width,height - start.Y),
                    new Point(width-start.Y,height),
                    new Point(width - start.Y,start.Y)
                };

                FrameElHelper.CubePath_SizeChanged(p, null);
            }

            this.InvalidateArrange();
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.maskGrid;
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// The thumb is centred on figure 0's start point, taken straight from the geometry without
        /// the rendered transform the polyline adorners use.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Path polyline = AdornedElement as Path;

            PathGeometry data = polyline.Data as PathGeometry;

            PolyLineSegment l = data.Figures[0].Segments[0] as PolyLineSegment;

            Point p = data.Figures[0].StartPoint;

            Point pTL = p;
            (maskGrid.Children[0] as Thumb).Margin = new Thickness(pTL.X - 5, pTL.Y - 5, 0, 0);

            maskGrid.Arrange(new Rect(0, 0, finalSize.Width + 10, finalSize.Height + 10));

            return finalSize;
        }
        private Grid maskGrid = new Grid();
    }

    /// <summary>
    /// One vertical handle whose Y sets the vertical radius of the arcs in a Path's single
    /// six-segment figure.
    /// </summary>
    internal class CylinderAdorner : Adorner
    {
        public CylinderAdorner(Path adornedElement) : base(adornedElement)
        {
            AddVisualChild(maskGrid);

            #region 给Thumb设置为圆形
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Ellipse));
            factory.SetValue(Ellipse.FillProperty, new SolidColorBrush(Color.FromRgb(253, 254, 63)));
            factory.SetValue(Shape.StrokeProperty, new SolidColorBrush(Color.FromRgb(253, 254, 63)));
            factory.SetValue(Ellipse.StrokeThicknessProperty, 1.0);

            ControlTemplate template = new ControlTemplate(typeof(Thumb))
            {
                VisualTree = factory
            };
            #endregion

            maskGrid.Children.Add(new Thumb
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.ScrollNS,
                Width = 10,
                Height = 10,
                Template = template
            });

            maskGrid.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Grid_DragDelta));
        }

        private void Grid_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Path p = AdornedElement as Path;

            Point pt = Mouse.GetPosition(AdornedElement);

            if (object.ReferenceEquals(e.Source, maskGrid.Children[0]))
            {
                // Pointer Y must lie between 0 and half the Height; the vertical radius is half
                // that Y, so it never exceeds a quarter of the Height.
                if (pt.Y < 0 || pt.Y > p.Height / 2)
                {
                    return;
                }

                double width = p.Width;
                double height = p.Height;
                PathGeometry data = p.Data as PathGeometry;
                // The figure's segments are expected as line, arc, line, then three arcs at
                // indices 3 to 5.
                ArcSegment arc = data.Figures[0].Segments[1] as ArcSegment;
                Size size = arc.Size;
                // With width 100, height 200 and pointer Y 40 the radii are (50,20). The figure
                // starts at (0,20), goes by line to (0,180), by arc to (100,180), by line to
                // (100,20), and arcs 3 to 5 end at (0,20), (100,20) and (0,20).
                size = new Size(width / 2, pt.Y / 2);
                arc.Size = size;
                Point pTarget = arc.Point;
                pTarget.X = width;
                pTarget.Y = height - size.Height;
                arc.Point = pTarget;

                data.Figures[0].StartPoint = new Point(0, size.Height);
                (data.Figures[0].Segments[0] as LineSegment).Point = new Point(0, height - size.Height);
                (data.Figures[0].Segments[2] as LineSegment).Point = new Point(width, size.Height);
                ArcSegment arc1 = data.Figures[0].Segments[3] as ArcSegment;
                arc1.Size = new Size(width / 2, size.Height);
                arc1.Point = new Point(0, size.Height);
                ArcSegment arc2 = data.Figures[0].Segments[4] as ArcSegment;
                arc2.Size = new Size(width / 2, size.Height);
                arc2.Point = new Point(width, size.Height);
                ArcSegment arc3 = data.Figures[0].Segments[5] as ArcSegment;
                arc3.Size = new Size(width / 2, size.Height);
                arc3.Point = new Point(0, size.Height);
                FrameElHelper.CylinderPath_SizeChanged(p, null);
            }

            this.InvalidateArrange();
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.maskGrid;
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// The thumb goes to (radius X, twice radius Y) from segment 3, which is (width/2, pointer
        /// Y); in the example above that is (50,40), less 5 on each axis for centring.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Path polyline = AdornedElement as Path;

            PathGeometry data = polyline.Data as PathGeometry;

            ArcSegment l = data.Figures[0].Segments[3] as ArcSegment;

            Point p = new Point(l.Size.Width, l.Size.Height * 2);

            Point pTL = p;
            (maskGrid.Children[0] as Thumb).Margin = new Thickness(pTL.X - 5, pTL.Y - 5, 0, 0);

            maskGrid.Arrange(new Rect(0, 0, finalSize.Width + 10, finalSize.Height + 10));

            return finalSize;
        }
        private Grid maskGrid = new Grid();
    }
}
