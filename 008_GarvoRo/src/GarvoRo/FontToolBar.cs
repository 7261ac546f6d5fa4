/*
 * The small font bar TextAdorner shows above a text box while it is edited: larger, smaller,
 * bold and italic, each applied to the whole text box. Its buttons take no focus, so typing goes
 * on in the text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GarvoRo
{
    public class FontToolBar : StackPanel
    {
        public FontToolBar(TextBox textBox)
        {
            Orientation = Orientation.Horizontal;
            Background = Brushes.White;
            Height = 26;
            MinWidth = 4 * 26;
            AddButton("A+", () => textBox.FontSize += 2);
            AddButton("A-", () => textBox.FontSize = System.Math.Max(8, textBox.FontSize - 2));
            AddButton("B", () => textBox.FontWeight = textBox.FontWeight == FontWeights.Bold ? FontWeights.Normal : FontWeights.Bold);
            AddButton("I", () => textBox.FontStyle = textBox.FontStyle == FontStyles.Italic ? FontStyles.Normal : FontStyles.Italic);
        }

        private void AddButton(string content, System.Action action)
        {
            Button button = new Button() { Content = content, Width = 26, Height = 26, Focusable = false };
            button.Click += (s, e) => action();
            Children.Add(button);
        }
    }
}
