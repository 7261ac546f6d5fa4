// Stand-in for 3DTools' TrackballDecorator: it shows its Content; it does not turn it with the mouse.
using System.Windows;
using System.Windows.Controls;

namespace _3DTools
{
    public class TrackballDecorator : Decorator
    {
        public UIElement Content
        {
            get { return Child; }
            set { Child = value; }
        }
    }
}
