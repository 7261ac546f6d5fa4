/*
 * A borderless, transparent 30 by 30 button that shows a gray ✕ with a hand cursor. It sets only
 * its appearance in the constructor and adds no click behaviour of its own, so whatever it closes
 * is wired by its user.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AnswerQuestion.Styles
{
    /// <summary>
    /// 窗口右上角的关闭按钮（旧名 BztFunctionLoginCloseButton）
    /// </summary>
    public class EvnevexFunctionLoginCloseButton : Button
    {
        public EvnevexFunctionLoginCloseButton()
        {
            Content = "✕";
            Width = 30;
            Height = 30;
            FontSize = 16;
            Foreground = Brushes.Gray;
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            Cursor = Cursors.Hand;
        }
    }
}
