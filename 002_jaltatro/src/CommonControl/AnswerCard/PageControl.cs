/*
 * Paging bar with previous and next buttons around a "current/total" label. LoadPage sets the
 * total and goes back to page 1 without raising OnChangeCurrentSize. Only a button click that
 * lands inside 1..totalPage moves the page, refreshes the label and raises the event with the new
 * page number.
 */
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// 分页：上一页、当前页/总页数、下一页；换页时触发 OnChangeCurrentSize(当前页)
    /// </summary>
    public class PageControl : UserControl
    {
        public delegate void OnChangeCurrentSizeHandler(int currentSize);
        public event OnChangeCurrentSizeHandler OnChangeCurrentSize;

        private int currentPage = 1;
        private int totalPage = 1;
        private TextBlock txtPage = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 10, 0) };

        public PageControl()
        {
            Button btnPrevious = new Button { Content = "上一页", Padding = new Thickness(6, 2, 6, 2) };
            Button btnNext = new Button { Content = "下一页", Padding = new Thickness(6, 2, 6, 2) };
            btnPrevious.Click += (s, e) => ChangePage(currentPage - 1);
            btnNext.Click += (s, e) => ChangePage(currentPage + 1);
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(btnPrevious);
            panel.Children.Add(txtPage);
            panel.Children.Add(btnNext);
            Content = panel;
            ShowPage();
        }

        /// <summary>
        /// 载入分页，回到第一页
        /// </summary>
        public void LoadPage(int totalPage)
        {
            // A total of zero or less is clamped to 1, so the label reads "1/1" and never "1/0".
            this.totalPage = totalPage < 1 ? 1 : totalPage;
            currentPage = 1;
            ShowPage();
        }

        private void ChangePage(int page)
        {
            // Clicks past either end are ignored. On page 1 the previous button asks for page 0,
            // which returns here, so no event fires.
            if (page < 1 || page > totalPage) return;
            currentPage = page;
            ShowPage();
            OnChangeCurrentSize?.Invoke(currentPage);
        }

        private void ShowPage()
        {
            txtPage.Text = currentPage + "/" + totalPage;
        }
    }
}
