/*
 * Confirmation dialog that only enables its OK button once the typed text matches ConfirmText, so
 * the caller gets a true DialogResult only after that phrase has been entered.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorvoTix.CommonWindow
{
    /// <summary>
    /// 熔断二次确认：输入“确认熔断”后才可确定
    /// </summary>
    public class FusingConfirmDialog : Window
    {
        private const string ConfirmText = "确认熔断";

        public FusingConfirmDialog()
        {
            Title = "熔断确认";
            Width = 320;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel { Margin = new Thickness(15) };
            panel.Children.Add(new TextBlock { Text = "请输入“" + ConfirmText + "”以确定熔断：", TextWrapping = TextWrapping.Wrap });
            TextBox tbConfirm = new TextBox { Margin = new Thickness(0, 10, 0, 10) };
            panel.Children.Add(tbConfirm);
            Button btnOk = new Button { Content = "确定", Height = 30, IsEnabled = false };
            // Leading and trailing spaces are ignored, but any other difference keeps OK disabled.
            tbConfirm.TextChanged += (s, e) => btnOk.IsEnabled = tbConfirm.Text.Trim() == ConfirmText;
            btnOk.Click += (s, e) => DialogResult = true;
            panel.Children.Add(btnOk);
            // IsCancel lets Esc or this button close the dialog without a true result.
            Button btnCancel = new Button { Content = "取消", Height = 30, Margin = new Thickness(0, 10, 0, 0), IsCancel = true };
            panel.Children.Add(btnCancel);
            Content = panel;
        }
    }
}
