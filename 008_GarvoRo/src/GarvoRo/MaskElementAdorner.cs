/*
 * Lays a near-invisible thick outline over an element so that presses and drags on or just outside
 * its edge still reach it. The single Path takes the element's rendered geometry if it is a Shape
 * and its bounds otherwise, and ArrangeOverride refreshes that geometry on each layout pass.
 * Button and move events on the path are re-raised on the adorned element, then on its parent if
 * still unhandled, and are then marked handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace GarvoRo
{
    // Inherits Adorner: that is used to create an adorner graphic.
    class MaskElementAdorner : Adorner
    {
        private VisualCollection visualCollection;
        
        // Constructor.
        public MaskElementAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            visualCollection = new VisualCollection(this);

            // A path for our adorner.
            var maskPath = new Path
            {
                StrokeThickness = 16,
                Stroke = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)),
                Data = adornedElement is Shape ? (adornedElement as Shape).RenderedGeometry : new RectangleGeometry(new Rect(adornedElement.RenderSize))
            };           
            maskPath.MouseLeftButtonDown += MaskPath_MouseLeftButtonDown;
            maskPath.MouseMove += MaskPath_MouseMove;
            maskPath.MouseLeftButtonUp += MaskPath_MouseLeftButtonUp;
            maskPath.MouseEnter += MaskPath_MouseEnter;

                                    
            visualCollection.Add(maskPath);

        }

        private void MaskPath_MouseEnter(object sender, MouseEventArgs e)
        {
            // Copies the parent's cursor onto both the adorner and the element, so the band shows
            // the same cursor as its surroundings.
            Cursor = ((AdornedElement as FrameworkElement).Parent as FrameworkElement).Cursor;
            (AdornedElement as FrameworkElement).Cursor = Cursor;
        }

        private void MaskPath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same forwarding as the press handler.
            AdornedElement.RaiseEvent(e);
            if (!e.Handled)
            {
                ((AdornedElement as FrameworkElement).Parent as FrameworkElement).RaiseEvent(e);
            }
            e.Handled = true;
        }

        private void MaskPath_MouseMove(object sender, MouseEventArgs e)
        {
            
            AdornedElement.RaiseEvent(e);
            if (!e.Handled)
            {
                ((AdornedElement as FrameworkElement).Parent as FrameworkElement).RaiseEvent(e);
            }
            e.Handled = true;
        }

        private void MaskPath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            // The element sees the press first, and its parent sees it only if it stays unhandled.
            // Marking it handled afterwards stops further routing from the adorner.
            AdornedElement.RaiseEvent(e);
            if (!e.Handled)
            {
                ((AdornedElement as FrameworkElement).Parent as FrameworkElement).RaiseEvent(e);
            }
            e.Handled = true;
        }

        // Override the VisualChild collection.
        protected override Visual GetVisualChild(int index)
        {
            return visualCollection[index];
        }
        protected override int VisualChildrenCount => visualCollection.Count;
        // This is used to position and size opur path on the element it is adorning.
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (AdornedElement is Shape)
            {
                (visualCollection[0] as Path).Data = (AdornedElement as Shape).RenderedGeometry;
                // Thin strokes get extra room because w is negative. A StrokeThickness of 4 gives
                // w = -8 and an arrange rect 8 larger than finalSize in each direction.
                if ((AdornedElement as Shape).StrokeThickness < 12)
                {
                    var w = (AdornedElement as Shape).StrokeThickness - 12;
                    (visualCollection[0] as Path).Arrange(new Rect(0, 0, finalSize.Width - w, finalSize.Height - w));
                }
                else
                {
                    (visualCollection[0] as Path).Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                }
            }
            else
            {
                (visualCollection[0] as Path).Data = new RectangleGeometry(new Rect(AdornedElement.RenderSize));
                (visualCollection[0] as Path).Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform g)
        {
            // The cloned render transform is only stored in each child's Tag, and the transform
            // passed in is returned unchanged.
            var transform = AdornedElement.RenderTransform.Clone();
            foreach (FrameworkElement visual in visualCollection)
            {
                visual.Tag = transform;
            }
            
            return g;
        }

    }
}
