/*
 * The whiteboard canvas the shapes and adorners work on. Its attached properties mark a child as
 * selected (ShowSelected) and as the one selected shape whose vertices can be edited (ShowMasked);
 * a change of either hands the child to FrameElHelper.CreateMasker. Grouped holds a child's group
 * keys, the first being the group it moves with. SaveState keeps the children and their placement
 * before a change; BackState goes back to the last state kept. drawAttribute holds the colours
 * and sizes new shapes are drawn with.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GarvoRo
{
    public class CustomCanvas : Canvas
    {
        public static readonly DependencyProperty ShowSelectedProperty = DependencyProperty.RegisterAttached("ShowSelected", typeof(bool), typeof(CustomCanvas), new FrameworkPropertyMetadata(false, Masker_Changed));
        public static readonly DependencyProperty ShowMaskedProperty = DependencyProperty.RegisterAttached("ShowMasked", typeof(bool), typeof(CustomCanvas), new FrameworkPropertyMetadata(false, Masker_Changed));
        //无分组时为空集合（已冻结，分组时须先SetGrouped一个新集合）
        public static readonly DependencyProperty GroupedProperty = DependencyProperty.RegisterAttached("Grouped", typeof(Int32Collection), typeof(CustomCanvas), new FrameworkPropertyMetadata(new Int32Collection()));

        public DrawingAttribute drawAttribute = new DrawingAttribute() { StrokeColor = Colors.Red, FillColor = Colors.Transparent, Opacity = 1, StrokeThiness = 2 };

        private readonly Stack<List<ChildState>> states = new Stack<List<ChildState>>();

        //XamlWriter/XamlReader（复制图形时）经由这些访问器读写附加属性
        public static bool GetShowSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowSelectedProperty);
        }

        public static void SetShowSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowSelectedProperty, value);
        }

        public static bool GetShowMasked(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowMaskedProperty);
        }

        public static void SetShowMasked(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowMaskedProperty, value);
        }

        public static Int32Collection GetGrouped(DependencyObject obj)
        {
            return (Int32Collection)obj.GetValue(GroupedProperty);
        }

        public static void SetGrouped(DependencyObject obj, Int32Collection value)
        {
            obj.SetValue(GroupedProperty, value);
        }

        private static void Masker_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = d as FrameworkElement;
            if (fe != null && fe.Parent is CustomCanvas && AdornerLayer.GetAdornerLayer(fe) != null)
            {
                //取消选中时同时取消顶点编辑
                if (e.Property == ShowSelectedProperty && !(bool)e.NewValue && (bool)fe.GetValue(ShowMaskedProperty))
                {
                    fe.SetValue(ShowMaskedProperty, false);
                    return;
                }
                FrameElHelper.CreateMasker(fe);
            }
        }

        /// <summary>
        /// 保存当前状态，以便撤销
        /// </summary>
        public void SaveState()
        {
            states.Push(Children.Cast<FrameworkElement>().Select(x => new ChildState(x)).ToList());
        }

        /// <summary>
        /// 回到上一次保存的状态
        /// </summary>
        public void BackState()
        {
            if (states.Count == 0)
                return;
            List<ChildState> state = states.Pop();
            if (!Children.Cast<FrameworkElement>().SequenceEqual(state.Select(x => x.Element)))
            {
                Children.Clear();
                foreach (ChildState cs in state)
                {
                    Children.Add(cs.Element);
                }
            }
            foreach (ChildState cs in state)
            {
                cs.Restore();
            }
        }

        private class ChildState
        {
            public FrameworkElement Element;
            private double left, top, width, height;
            private int zIndex;
            private Transform transform;
            private Int32Collection grouped;

            public ChildState(FrameworkElement fe)
            {
                Element = fe;
                left = GetLeft(fe);
                top = GetTop(fe);
                width = fe.Width;
                height = fe.Height;
                zIndex = GetZIndex(fe);
                transform = fe.RenderTransform.Clone();
                grouped = GetGrouped(fe).Clone();
            }

            public void Restore()
            {
                SetLeft(Element, left);
                SetTop(Element, top);
                Element.Width = width;
                Element.Height = height;
                SetZIndex(Element, zIndex);
                Element.RenderTransform = transform.Clone();
                SetGrouped(Element, grouped.Clone());
            }
        }
    }
}
