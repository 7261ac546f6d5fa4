/*
 * The answer board laid over a question image: a WPF InkCanvas with black, red and blue pens, an
 * eraser, undo of the last stroke change and clear. IsChanged turns true on every stroke change,
 * and the answer window sets it back to false once it has saved the picture.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace BztCustomCanvas
{
    public class BztInkCanvas : Grid
    {
        public InkCanvas inkCanvas = new InkCanvas();

        /// <summary>
        /// 画板内容在上次保存后是否改变
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// 每次笔迹变化（加入、擦除、清空）依次入栈，撤销时倒回
        /// </summary>
        private readonly Stack<StrokeCollectionChangedEventArgs> history = new Stack<StrokeCollectionChangedEventArgs>();
        private bool undoing;

        public BztInkCanvas()
        {
            Children.Add(inkCanvas);
            inkCanvas.Strokes.StrokesChanged += Strokes_StrokesChanged;
        }

        private void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            IsChanged = true;
            if (!undoing)
                history.Push(e);
        }

        public void BlackPencil(object o)
        {
            SetPencil(Colors.Black);
        }

        public void RedPencil(object o)
        {
            SetPencil(Colors.Red);
        }

        public void BluePencil(object o)
        {
            SetPencil(Colors.Blue);
        }

        private void SetPencil(Color color)
        {
            inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            inkCanvas.DefaultDrawingAttributes.Color = color;
        }

        public void UndoCommand()
        {
            if (history.Count == 0)
                return;
            StrokeCollectionChangedEventArgs last = history.Pop();
            undoing = true;
            inkCanvas.Strokes.Remove(last.Added);
            inkCanvas.Strokes.Add(last.Removed);
            undoing = false;
        }

        public void EarseCommand()
        {
            inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
        }

        public void ClearCommand()
        {
            inkCanvas.Strokes.Clear();
        }
    }
}
