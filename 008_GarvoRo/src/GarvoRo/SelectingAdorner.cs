/*
 * Implements lasso-style selection on a CustomCanvas. While the left button is held, each mouse
 * move adds the pointer position to a dotted polyline and clears every child's ShowSelected flag.
 * It then hit tests the whole line against the canvas's direct children and sets the flag again on
 * those it touches and on every member of their groups. OnRender outlines the flagged elements
 * with one rectangle per ungrouped element and one bounding rectangle per group. Releasing the
 * button empties the polyline and re-raises the release on the canvas.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace GarvoRo
{
    class SelectingAdorner : Adorner
    {
        /// <summary>
        /// Full-size input surface laid over the adorned canvas. It is the adorner's only visual
        /// child and hosts the polyline.
        /// </summary>
        private Canvas maskCanvas = new Canvas();
        private Polyline polyLine = new Polyline();

        public SelectingAdorner(CustomCanvas adornedElement) : base(adornedElement)
        {
            maskCanvas.Cursor = Cursors.Cross;
            this.AddVisualChild(maskCanvas);
            // Alpha 1 keeps the surface invisible while making its whole area hit-testable, so
            // mouse moves over empty space still reach it.
            maskCanvas.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            polyLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 255, 165, 0));
            polyLine.StrokeThickness = 8;
            polyLine.StrokeStartLineCap = PenLineCap.Round;
            polyLine.StrokeEndLineCap = PenLineCap.Round;
            polyLine.StrokeDashCap = PenLineCap.Round;
            // Dash entries scale with the stroke thickness, so a zero-length dash with round caps
            // draws a dot of diameter 8 every 16 units.
            polyLine.StrokeDashArray.Add(0);
            polyLine.StrokeDashArray.Add(2);
            maskCanvas.Children.Add(polyLine);
            
            maskCanvas.MouseMove += MaskCanvas_MouseMove;
            maskCanvas.MouseLeftButtonUp += MaskCanvas_MouseLeftButtonUp;

            
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var dashes = new DoubleCollection();
            dashes.Add(5);
            dashes.Add(2);

            var Canvas = (AdornedElement as Canvas);

            var pen = new Pen()
            {
                Brush = new SolidColorBrush(Color.FromRgb(178, 203, 255)),
                Thickness = 1,
                DashStyle = DashStyles.Dash
            };

            // Groups the flagged children by the first id from GetGrouped, using -1 for elements
            // that belong to no group.
            var mul = Canvas.Children.Cast<FrameworkElement>().Where(x => (bool)x.GetValue(CustomCanvas.ShowSelectedProperty)).GroupBy(x =>
            {
                var g = CustomCanvas.GetGrouped(x);
                if (g.Count == 0)
                    return -1;
                else
                    return g[0];
            });

            List<Point> points = new List<Point>();
            foreach (var gr in mul)
            {
                if (gr.Key == -1)
                {
                    foreach (FrameworkElement fe in gr)
                    {
                        Point p, p1, p2, p3;
                        // Corners sit one unit outside the element and pass through
                        // TranslatePoint, so the outline follows any rotation or scale of the
                        // element.
                        p = fe.TranslatePoint(new Point(-1, -1), Canvas);
                        p1 = fe.TranslatePoint(new Point(fe.RenderSize.Width + 1, -1), Canvas);
                        p2 = fe.TranslatePoint(new Point(fe.RenderSize.Width + 1, fe.RenderSize.Height + 1), Canvas);
                        p3 = fe.TranslatePoint(new Point(-1, fe.RenderSize.Height + 1), Canvas);

                        drawingContext.DrawLine(pen, p, p1);
                        drawingContext.DrawLine(pen, p1, p2);
                        drawingContext.DrawLine(pen, p2, p3);
                        drawingContext.DrawLine(pen, p3, p);
                    }
                    continue;
                }

                points.Clear();
                foreach (FrameworkElement fe in gr)
                {
                    points.Add(fe.TranslatePoint(new Point(-1, -1), Canvas));
                    points.Add(fe.TranslatePoint(new Point(fe.RenderSize.Width + 2, -1), Canvas));
                    points.Add(fe.TranslatePoint(new Point(fe.RenderSize.Width + 2, fe.RenderSize.Height + 2), Canvas));
                    points.Add(fe.TranslatePoint(new Point(-1, fe.RenderSize.Height + 2), Canvas));
                }
                
                // maxX holds the smallest X and minX the largest. The four lines form the
                // axis-aligned box around all corners of the group.
                var maxX = points.Min(x => x.X);
                var minY = points.Min(x => x.Y);
                var minX = points.Max(x => x.X);
                var maxY = points.Max(x => x.Y);

                drawingContext.DrawLine(pen, new Point(maxX, minY), new Point(minX, minY));
                drawingContext.DrawLine(pen, new Point(minX, minY), new Point(minX, maxY));
                drawingContext.DrawLine(pen, new Point(minX, maxY), new Point(maxX, maxY));
                drawingContext.DrawLine(pen, new Point(maxX, maxY), new Point(maxX, minY));
            }
            
        }

        public void MaskCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // Selection is rebuilt from scratch on each move because the polyline keeps every
            // point since the press and is tested as a whole.
            foreach(var gchild in ((AdornedElement as CustomCanvas).Children))
            {
                (gchild as FrameworkElement).SetValue(CustomCanvas.ShowSelectedProperty, false);
            }

            polyLine.Points.Add(e.GetPosition(maskCanvas));

            var lsResult = new List<UIElement>();

            // Looking for the elements that we need to adorn with our adorner.
            HitTestResultCallback callBack = delegate (HitTestResult el) 
            {
                // Walks up from the hit visual until its parent is the canvas, so hits on nested
                // parts resolve to the canvas's direct child. Continue collects every child the
                // line crosses, and Contains skips repeats.
                Visual visual = el.VisualHit as Visual;
                while (visual != null)
                {
                    Visual parent = VisualTreeHelper.GetParent(visual) as Visual;
                    if (parent == AdornedElement 
                        && !lsResult.Contains<Visual>(visual))
                    {
                        lsResult.Add(visual as UIElement);
                        break;
                    }
                    visual = parent;
                }
                return HitTestResultBehavior.Continue;
            };
            HitTestResultCallback callBack1 = delegate (HitTestResult el) 
            {
                Visual visual = el.VisualHit as Visual;
                while (visual != null)
                {
                    Visual parent = VisualTreeHelper.GetParent(visual) as Visual;
                    if (parent == AdornedElement)
                    {
                        lsResult.Add(visual as UIElement);
                        break;
                    }
                    visual = parent;
                }
                // Used only when the polyline has a single point. Stop keeps just the topmost
                // child under it.
                return HitTestResultBehavior.Stop;
            };
            if (polyLine.Points.Count > 1)
            {
                // Doing the hit testing using our callback methods.
                try
                {
                    VisualTreeHelper.HitTest(AdornedElement, null, callBack,
                    new GeometryHitTestParameters(polyLine.RenderedGeometry));
                }
                catch (Exception)
                {
                    // If geometry hit testing throws, this falls back to intersecting the
                    // polyline's bounds with each child's rectangle, built from Canvas.Left,
                    // Canvas.Top and its actual size.
                    var childs = (AdornedElement as Canvas).Children.Cast<FrameworkElement>();
                    foreach (FrameworkElement child in childs)
                    {
                        var rect = new Rect(Canvas.GetLeft(child),Canvas.GetTop(child), child.ActualWidth, child.ActualHeight);
                        if (polyLine.RenderedGeometry.Bounds.IntersectsWith(rect))
                            lsResult.Add(child as UIElement);
                    }
                }
            }
            else if (polyLine.Points.Count == 1)
            {
                VisualTreeHelper.HitTest(AdornedElement, null, callBack1,
                    new PointHitTestParameters(polyLine.Points[0]));
            }


            if (lsResult.Count == 0 && polyLine.Points.Count == 1)
            {
                // A single point that hit nothing may still lie on a child's MaskElementAdorner
                // band. The point is translated into child coordinates and checked against the
                // child's bounds grown by 6 on each side, so a 100 by 50 child accepts points from
                // (-6,-6) to (106,56). The child is kept only if that adorner is hit there.
                var childs = (AdornedElement as Canvas).Children.Cast<FrameworkElement>();
                foreach (FrameworkElement child in childs)
                {
                    var p = AdornedElement.TranslatePoint(polyLine.Points[0], child);
                    var adors = AdornerLayer.GetAdornerLayer(child).GetAdorners(child);
                    
                    var u = adors?.Where(x => x.GetType() == typeof(MaskElementAdorner)).FirstOrDefault() as MaskElementAdorner;
                    var rect1 = new Rect(child.RenderSize);
                    var rect2 = new Rect(-6, -6, child.RenderSize.Width + 12, child.RenderSize.Height + 12);

                    if ((rect1.Contains(p)) || (rect2.Contains(p)))
                    {
                        if (u != null && (VisualTreeHelper.HitTest(u, p)?.VisualHit != null))
                            lsResult.Add(child);
                    }
                }
            }


            if (lsResult.Count == 0)
            {
                // Nothing was touched, so redraw to remove the outlines cleared above.
                this.InvalidateVisual();
                e.Handled = true;
                return;
            }

            // Выбранные элементы
            var muls = (AdornedElement as Canvas).Children.Cast<FrameworkElement>().GroupBy(x =>
            {
                var g = CustomCanvas.GetGrouped(x);
                if (g.Count == 0)
                    return -1;
                else
                    return g[0];
            });

            // Already flagged elements are skipped, which also stops a group from being propagated
            // twice when several of its members are hit.
            foreach (FrameworkElement fe in lsResult)
            {
                if ((bool)fe.GetValue(CustomCanvas.ShowSelectedProperty))
                    continue;

                fe.SetValue(CustomCanvas.ShowSelectedProperty, true);

                if (CustomCanvas.GetGrouped(fe).Count == 0)
                {
                    continue;
                }

                // Every child in the group containing fe is flagged, so touching one member
                // selects its whole group.
                foreach (var gas in muls)
                {
                    if (gas.Contains(fe))
                        foreach (FrameworkElement fs in gas)
                        {
                            fs.SetValue(CustomCanvas.ShowSelectedProperty, true);
                        }
                }
            }

            this.InvalidateVisual();
            e.Handled = true;
        }

        private void MaskCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the points ends the stroke, and the next press starts a new polyline.
            polyLine.Points.Clear();
            // Re-raised on the canvas so that its own button-up handling runs.
            AdornedElement.RaiseEvent(e);
        }

        protected override Visual GetVisualChild(int index) => maskCanvas;
        protected override int VisualChildrenCount => 1;
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The mask canvas covers the whole arranged area of the adorner.
            maskCanvas.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }

    }
}
