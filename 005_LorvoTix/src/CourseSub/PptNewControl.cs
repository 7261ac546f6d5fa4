/*
 * Wraps a PPTview player in a user control. Assigning FilePath builds a new player for that file,
 * and an empty path clears the content. The player's page-change event is forwarded as
 * OnPptNewChange, carrying the page id in wParam.
 */
using ElreVio;
using System;
using System.Windows.Controls;

namespace EvnevexPptAssist
{
    public class OnPptChangeEventArgs : EventArgs
    {
        /// <summary>
        /// 翻到的页id
        /// </summary>
        public IntPtr wParam { get; set; }
    }

    public delegate void OnPptNewChangeHandler(OnPptChangeEventArgs args);

    /// <summary>
    /// 新版PPT播放控件：设置FilePath后用PPTview播放，翻页时通知页id
    /// </summary>
    public class PptNewControl : UserControl
    {
        public event OnPptNewChangeHandler OnPptNewChange;

        private string filePath;
        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                if (string.IsNullOrEmpty(value))
                {
                    Content = null;
                    return;
                }
                // Every assignment creates a fresh PPTview and replaces the previous one as
                // Content, even when the path is the same.
                PPTview pptView = new PPTview(value);
                pptView.PPTChange += (s, e) => OnPptNewChange?.Invoke(new OnPptChangeEventArgs { wParam = (e as ChangeEventArgs).pageid });
                Content = pptView;
            }
        }
    }
}
