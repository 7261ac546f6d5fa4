/*
 * Shows a list of attachment images one at a time, starting from the attachment whose id was
 * passed in, with a "position/count" label. The shown image is held in currImg, and its list
 * position is found again by reference on each step backward or forward. Each step resets
 * stretching to natural size, and the size-changed handler switches to uniform fit once the image
 * fills the grid.
 */
using AnswerQuestion.Entity;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace AnswerQuestion
{
    /// <summary>
    /// PreviewImgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewImgWindow : Window
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger("PreviewImgWindow");

        public List<AttachmentImgEntity> imageSources = new List<AttachmentImgEntity>();
        private ImageSource currImg;
        public PreviewImgWindow(List<AttachmentImgEntity> ImgSrcs, int AttachmentId)
        {
            InitializeComponent();
            Top = 0;
            Left = 0;
            imageSources = ImgSrcs;
            currImg = imageSources.Find(q => q.AttachmentId == AttachmentId).ImgSrc;
            img.Source = currImg;

            // The label is one-based, so index 0 of 4 images shows "1/4".
            var index = imageSources.FindIndex(a => a.ImgSrc == currImg);
            page.Text = (index + 1).ToString() + @"/" + imageSources.Count;
        }

        private void img_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reaching either the grid's height or its width is enough to switch to uniform
            // scaling.
            if (img.ActualHeight >= this.gridImg.ActualHeight || img.ActualWidth >= this.gridImg.ActualWidth)
            {
                img.Stretch = Stretch.Uniform;
            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var index = imageSources.FindIndex(a => a.ImgSrc == currImg);
                // On the first image this is index -1, so the list indexer throws, and the catch
                // logs the error and leaves the view unchanged.
                currImg = imageSources[index - 1].ImgSrc;
                img.Stretch = Stretch.None;
                this.img.Source = currImg;
                // The old zero-based index equals the new one-based position: stepping back from
                // index 2 of 5 shows "2/5".
                page.Text = index.ToString()+ @"/"+imageSources.Count;
                // Wheel calls pass a null event, hence the check. Marking a click handled stops it
                // bubbling to parent handlers.
                if (e != null)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                logger.Error(@"无图片资源");
            }
        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var index = imageSources.FindIndex(a => a.ImgSrc == currImg);
                currImg = imageSources[index + 1].ImgSrc;
                img.Stretch = Stretch.None;
                this.img.Source = currImg;
                // Stepping forward from index 0 of 5 gives index 1, shown as "2/5".
                page.Text = (index + 2).ToString() + @"/" + imageSources.Count;
                if (e != null)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                logger.Error(@"无图片资源");
            }
        }

        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta (wheel moved forward) goes to the previous image, and any other
            // delta goes to the next one.
            if (e.Delta > 0)
            {
                Image_MouseLeftButtonDown(null,null);
            }
            else
            {
                Image_MouseLeftButtonDown_1(null, null);
            }
        }
    }
}
