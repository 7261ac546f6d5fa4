/*
 * Shows one picture from a web address in a borderless window that can be dragged by its title
 * strip, capped at 80% of the primary screen. The constructor stores the address and sets the size
 * limits. On Loaded the window either reports an empty address, or subscribes to the UrlImage
 * control's completion and error callbacks and hands the address to that control. Those callbacks
 * go back through the dispatcher to recentre the window or to show a failure text. Saving copies
 * the file the control exposes through LocalFilePath to a place the user picks.
 */
using jaltatro.Common;
using jaltatro.CommonControl;
using jaltatro.ThemeDictionary;
using log4net;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace jaltatro.CommonWindow
{
    /// <summary>
    /// ImageShowWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImageShowWindow : Window
    {
        /// <summary>
        /// Set by the constructor and read once by the Loaded handler, so a change made after the
        /// window has loaded has no effect.
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Limits of 80% of the primary screen in device-independent units, e.g. 1536 by 864 on a
        /// 1920 by 1080 screen.
        /// </summary>
        private double maxWidth;
        private double maxHeight;
        /// <summary>
        /// Primary screen size, used to centre the window once the image size is known.
        /// </summary>
        private double screenWidth;
        private double screenHeight;

        ILog logger = LogManager.GetLogger("ImageShowWindow");

        public ImageShowWindow(string imgUrl)
        {
            InitializeComponent();
            ImageUrl = imgUrl;
            this.Loaded += ImageShowWindow_Loaded;

            screenWidth = SystemParameters.PrimaryScreenWidth;
            screenHeight = SystemParameters.PrimaryScreenHeight;

            maxWidth = SystemParameters.PrimaryScreenWidth * 0.8;
            maxHeight = SystemParameters.PrimaryScreenHeight * 0.8;

            this.MaxWidth = maxWidth;
            this.MaxHeight = maxHeight;
            imgMain.MaxWidth = maxWidth;
            // The image gets 36 less than the window height to leave room for the 36-high title
            // row.
            imgMain.MaxHeight = maxHeight - 36;
        }

        private void ImageShowWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // With no address the viewer shows a message instead of an image and never subscribes
            // to the image events.
            if (string.IsNullOrEmpty(ImageUrl))
            {
                txtInfo.Text = "图片地址为空";
                txtInfo.Visibility = Visibility.Visible;
                imgMain.Visibility = Visibility.Collapsed;
                spButtons.Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                // Handlers are attached before Url is set, so a completion or error raised by that
                // assignment is not missed.
                this.imgMain.OnImageSetCompleted += ImgMain_OnImageSetCompleted;
                this.imgMain.OnImageSetError += ImgMain_OnImageSetError;
                LoadImage();
            }
        }

        private void ImgMain_OnImageSetCompleted(UrlImage urlImage)
        {
            // The callback may arrive off the UI thread, so the work is queued on this window's
            // dispatcher before any control is touched.
            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
            {
                SetWindowPositionByImage();
            }), null);
        }

        private void SetWindowPositionByImage()
        {
            var imgWidth = imgMain.Width;
            var imgHeight = imgMain.Height;
            // Width and Height stay NaN until the control has sized itself; in that case the
            // window is left where it is and the loading text stays.
            if (double.IsNaN(imgWidth) || double.IsNaN(imgHeight))
            {
                return;
            }
            txtInfo.Visibility = Visibility.Collapsed;
            spButtons.Visibility = Visibility.Visible;

            var width = imgWidth;
            // Adds the 36-high title row to the image height.
            var height = imgHeight + 36;

            // Centres on the primary screen, clamped at the top-left corner: an 800 by 600 image
            // on a 1920 by 1080 screen gives left 560 and top 222, that is (1080 - 636) / 2.
            var left = screenWidth / 2 - width / 2;
            var top = screenHeight / 2 - height / 2;
            if (left < 0)
                left = 0;
            if (top < 0)
                top = 0;
            this.Left = left;
            this.Top = top;
        }

        /// <summary>
        /// Hides the image and the action buttons and shows a failure text, again on the
        /// dispatcher.
        /// </summary>
        private void ImgMain_OnImageSetError()
        {
            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
            {
                txtInfo.Text = "加载失败";
                txtInfo.Visibility = Visibility.Visible;
                imgMain.Visibility = Visibility.Collapsed;
                spButtons.Visibility = Visibility.Collapsed;
            }), null);
        }

        private void LoadImage()
        {
            try
            {
                txtInfo.Text = "加载中...";
                // Assigning Url starts the load, and the outcome arrives through the two callbacks
                // attached in the Loaded handler; an exception thrown by the assignment itself is
                // logged and shown as a failure.
                imgMain.Url = this.ImageUrl;
            }
            catch (Exception ex)
            {
                logger.Error("加载图片错误" + ex.Message, ex);
                ImgMain_OnImageSetError();
            }
        }

        private Size GetThumbSize(BitmapImage bmpImage)
        {
            Size size = new Size();
            int thumbWidth = bmpImage.PixelWidth;
            int thumbHeight = bmpImage.PixelHeight;
            size.Width = thumbWidth;
            size.Height = thumbHeight;

            if (thumbWidth >= thumbHeight)
            {
                if (thumbWidth > this.MaxWidth)
                {
                    double zoom = this.MaxWidth / thumbWidth;

                    double newHeight = thumbHeight * zoom;

                    size.Width = this.MaxWidth;

                    if (newHeight <= this.MaxHeight)
                    {
                        size.Height = newHeight;
                    }
                    else
                    {
                        zoom = this.MaxHeight / newHeight;
                        double newWidth = size.Width * zoom;
                        size.Height = this.MaxHeight;
                        size.Width = newWidth;

                    }
                }
                else if (thumbHeight > this.MaxHeight)
                {
                    double zoom = this.MaxHeight / thumbHeight;

                    double newWidth = size.Width * zoom;
                    size.Height = maxHeight;
                    size.Width = newWidth;
                }
            }
            else
            {
                if (thumbHeight > this.MaxHeight)
                {
                    double zoom = this.MaxHeight / thumbHeight;

                    double newWidth = thumbWidth * zoom;
                    size.Height = maxHeight;

                    if (newWidth <= this.MaxWidth)
                    {
                        size.Width = newWidth;
                    }
                    else
                    {
                        zoom = this.MaxWidth / newWidth;
                        double newHeight = size.Height * zoom;
                        size.Width = this.MaxWidth;
                        size.Height = newHeight;
                    }
                }
                else if (thumbWidth > this.MaxWidth)
                {
                    double zoom = this.MaxWidth / thumbWidth;

                    double newHeight = thumbHeight * zoom;

                    size.Width = this.MaxWidth;
                    size.Height = newHeight;

                }
            }
            return size;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnDownloadImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // LocalFilePath is the copy the control holds on disk; when it is empty or
                // missing, the button does nothing.
                var filePath = this.imgMain.LocalFilePath;
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    var fileInfo = new FileInfo(filePath);
                    string extension = fileInfo.Extension;

                    System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();

                    // Suggests a name built from a millisecond count from
                    // DateTimeUtils.GetTotalMilliseconds plus the source extension, and the filter
                    // limits the list to that extension.
                    sfd.FileName = "chat_image_" + DateTimeUtils.GetTotalMilliseconds(DateTime.Now) + extension;
                    sfd.Filter = "图片文件|*" + extension;
                    sfd.FilterIndex = 1;
                    // RestoreDirectory puts the process's current directory back after the dialog
                    // closes.
                    sfd.RestoreDirectory = true;

                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        var newFilePath = sfd.FileName;
                        // Overwrite is allowed because the save dialog already asks the user
                        // before replacing an existing file.
                        File.Copy(filePath, newFilePath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while picking or copying is logged and then reported with a modal
                // prompt owned by this window.
                logger.Error("下载图片异常", ex);
                EvnevexMessageBox.ShowDialog("保存图片时发生错误", this);
            }
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on the close button are excluded, so pressing it closes the window instead
            // of starting a drag.
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != this.btnClose)
            {
                this.DragMove();
            }
        }
    }
}
