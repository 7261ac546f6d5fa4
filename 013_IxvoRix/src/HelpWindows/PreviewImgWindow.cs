/*
 * Shows a bitmap for preview, lets the user turn it in 90-degree steps through the image control's
 * render transform, and on save hands the original pixels, the total angle and
 * App.tutorDownChangeImgPath to ImageUtils.Rotate. Each turn flips `type` so that RefreshSize
 * alternately fits the sideways image into the grid and restores the size it saved. Closing resets
 * that path to App.tutorDownImgPath when no file exists there.
 */
using System;
using log4net;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using IxvoRix.Helper;

namespace IxvoRix.HelpWindows
{
    /// <summary>
    /// PreviewImgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewImgWindow : Window
    {
		 private ILog logger = LogManager.GetLogger("PreviewImgWindow");
        BitmapImage currimg = null;
        /// <summary>
        /// Sign flips on each turn: -1 after an odd number of quarter turns, 1 after an even
        /// number.
        /// </summary>
        int type = 1;
        /// <summary>
        /// Running total in degrees, never wrapped: four right clicks give 360, left then right
        /// gives 0.
        /// </summary>
        int angle = 0;
        /// <summary>
        /// Saved before fitting and restored on the next turn; the initial 1 is overwritten before
        /// any use.
        /// </summary>
        double oldWith = 1,oldHeight=1;
        public PreviewImgWindow(BitmapImage cimg)
        {
            InitializeComponent();
            this.img.Source = cimg;
            this.currimg = cimg;
            this.Closing += new CancelEventHandler(PreviewImgWindow_Closing);
        }

        void PreviewImgWindow_Closing(object sender, CancelEventArgs e)
        {
            // When no rotated file was written, the original path is used instead.
            if (!File.Exists(App.tutorDownChangeImgPath))
            {
                App.tutorDownChangeImgPath = App.tutorDownImgPath;
            }
            this.DialogResult = true;
        }
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TranImg(Bitmap b)
        {
            // The preview source is never rotated itself, so the total angle is applied to the
            // original pixels.
            ImageUtils.Rotate(b, App.tutorDownChangeImgPath, angle);
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            angle -= 90;
            RotateAngle(this.img);
        }
        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            angle += 90;
            RotateAngle(this.img);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close runs only if saving succeeds; on failure the message is shown and the
                // window stays open.
                using (Bitmap bmp = ImageUtils.ToBitmap((this.img.Source as BitmapImage)))
                {
                    TranImg(bmp);
                }
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void RotateAngle(System.Windows.Controls.Image img)
        {
            // Edits a modifiable copy, which is assigned back below.
            TransformGroup tg = (img.RenderTransform as TransformGroup).CloneCurrentValue();
            if (tg != null)
            {
                // The group's third child is taken as the rotation; the centre origin turns the
                // image in place.
                RotateTransform rt = tg.Children[2] as RotateTransform;
                img.RenderTransformOrigin = new System.Windows.Point(.5, .5);
                rt.Angle = angle;
            }
           
            img.RenderTransform = tg;
            type = type * (-1);
            RefreshSize(img);
            
        }

        private void RefreshSize(FrameworkElement i)
        {
            if (type == 1)
            {
                i.Height = oldHeight;
                i.Width = oldWith;
                return;
            }
            oldHeight = i.ActualHeight;
            oldWith = i.ActualWidth;
            // After a quarter turn the width lies vertically, so it is capped by the grid's
            // height.
            if (i.ActualWidth > this.gridImg.ActualHeight)
            {
                i.Width = gridImg.ActualHeight;
            }
            if (i.ActualHeight > this.gridImg.ActualHeight)
            {
                i.Height = gridImg.ActualHeight;
            }
        }
    }
}
