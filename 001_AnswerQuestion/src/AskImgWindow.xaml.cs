/*
 * Shows one attachment image filling the work area with that image's ink canvas laid over it, and
 * saves the image plus ink as a PNG answer attachment. The constructor takes the chosen entity's
 * own canvas and the caller's image and answer lists, so edits to strokes and answers land on
 * objects the caller holds. ImgSizeChanged sizes gridBd and the canvas to the displayed image and
 * moves the canvas into gridBd. CreatePic then renders gridBd to a file under App.BASE_ANSWER_PATH
 * and updates or creates the matching AnswerEntity.
 */
using AnswerQuestion.Entity;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
 
using Ink = System.Windows.Ink;
using BztCustomCanvas;
using System.IO;

namespace AnswerQuestion
{
    /// <summary>
    /// AskImgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AskImgWindow : Window
    {
        private static readonly ILog logger = LogManager.GetLogger("AskImgWindow");
        /// <summary>
        /// Replaced in the constructor by the selected entity's canvas, so strokes belong to that
        /// entity rather than to this window.
        /// </summary>
        public BztInkCanvas currBztInkCanvas = new BztInkCanvas();
        public List<AttachmentImgEntity> imgEntities = new List<AttachmentImgEntity>();
        public AttachmentImgEntity currimgEntity = new AttachmentImgEntity();
        public List<AnswerEntity> answerList = new List<AnswerEntity>();


        public AskImgWindow(List<AttachmentImgEntity> _ImgEntity, int AttachmentId, List<AnswerEntity> _answersList)
        {
            InitializeComponent();
            this.Height = SystemParameters.WorkArea.Size.Height;
            this.Width = SystemParameters.WorkArea.Size.Width;
            this.Top = 0;
            this.Left = 0;
            this.imgEntities = _ImgEntity;
            //取出选中的img
            this.currimgEntity = imgEntities.Find(q => q.AttachmentId == AttachmentId);
            currBztInkCanvas = currimgEntity.BztInkCanvas;
            this.answerList = _answersList;

            img.Source = imgEntities.Find(q => q.AttachmentId == AttachmentId).ImgSrc;
          
            // The page index is found by canvas reference; for example, the third of five entities
            // shows "3/5".
            int pagenumber=imgEntities.FindIndex(a=>a.BztInkCanvas==currBztInkCanvas);
            page.Text = (pagenumber+1)+ "/" + imgEntities.Count;
        }

        private void rbBlack_Click(object sender, RoutedEventArgs e)
        {
            // Every toolbar handler acts only on currBztInkCanvas, the canvas of the image being
            // shown.
            currBztInkCanvas.BlackPencil(null);
        }

        private void rbRed_Click(object sender, RoutedEventArgs e)
        {
            currBztInkCanvas.RedPencil(null);
        }

        private void rbBlue_Click(object sender, RoutedEventArgs e)
        {
            currBztInkCanvas.BluePencil(null);
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            currBztInkCanvas.UndoCommand();
        }

        private void btnEarse_Click(object sender, RoutedEventArgs e)
        {
            currBztInkCanvas.EarseCommand();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // The canvas is cleared only when the user answers Yes.
            if (MessageBox.Show("是否清空画板？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                currBztInkCanvas.ClearCommand();
            }
        }



        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
           CreatePic();
        }


        public void CreatePic()
        {
            try
            {
                // With no strokes, any PNG saved earlier for this page is deleted and its
                // attachment entry removed, and the answer is marked unsaved.
                if (!currBztInkCanvas.inkCanvas.Strokes.Any())
                {
                    MessageBox.Show("画板内容为空，答案为空", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The path uses the same formula as the save branch so that it finds the
                    // earlier file; for DoubtCode "D1" at list index 1 it is
                    // BASE_ANSWER_PATH\D1_2_img.png.
                    string imgLoaclpath = App.BASE_ANSWER_PATH + "\\" + currimgEntity.DoubtCode + "_" + (imgEntities.IndexOf(currimgEntity) + 1) + "_img.png";

                    if (File.Exists(imgLoaclpath))
                    {
                        File.Delete(imgLoaclpath);
                    }
                    if (answerList.Any(q => q.doubtCode == currimgEntity.DoubtCode))
                    {
                        AnswerEntity answerEntity = answerList.Find(q => q.doubtCode == currimgEntity.DoubtCode);
                        answerEntity.isSave = false;

                        LocalImg img = null;
                        img = answerEntity.attachmentList.Find(a => a.localPath == imgLoaclpath);
                        if (img != null)
                        {
                            answerEntity.attachmentList.Remove(img);
                        }

                    }

                }
                else if (currBztInkCanvas.IsChanged)
                {
                    // A file is written only when strokes exist and IsChanged is set; an unchanged
                    // canvas falls through with no message.
                    string imgLoaclpath = App.BASE_ANSWER_PATH + "\\" + currimgEntity.DoubtCode + "_" + (imgEntities.IndexOf(currimgEntity) + 1) + "_img.png";

                    if (File.Exists(imgLoaclpath))
                    {
                        File.Delete(imgLoaclpath);
                    }

                    using (FileStream stream = new FileStream(imgLoaclpath, FileMode.Create))
                    {
                        // The render covers gridBd, which holds both the image and the ink canvas,
                        // so the PNG contains both. Its actual size is truncated to int, and 96
                        // DPI makes pixels equal device-independent units.
                        RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)gridBd.ActualWidth, (int)gridBd.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                        renderTargetBitmap.Render(gridBd);
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                        encoder.Save(stream);
                        stream.Close();
                    }

                    // Reset so that a second save without new edits skips writing.
                    currBztInkCanvas.IsChanged = false;
                    LocalImg _img = new LocalImg
                    {
                        localPath = imgLoaclpath,
                        attachmentName = (imgEntities.IndexOf(currimgEntity) + 1).ToString() + "_img",
                        suffix = ".png",
                        attachmentSize = new FileInfo(imgLoaclpath).Length
                    };

                    // Creates an answer entry for this DoubtCode if none exists. Otherwise the
                    // existing entry is marked unsaved and gets the attachment only when its path
                    // is not already listed, so repeated saves of the same page add one entry.
                    if (answerList.Where(q => q.doubtCode == currimgEntity.DoubtCode).Count() == 0)
                    {
                        AnswerEntity answerEntity = new AnswerEntity
                        {
                            doubtCode = currimgEntity.DoubtCode,
                            isSave = false
                        };
                        answerEntity.attachmentList.Add(_img);
                        answerList.Add(answerEntity);
                    }
                    else
                    {
                        AnswerEntity answerEntity = answerList.Find(q => q.doubtCode == currimgEntity.DoubtCode);
                        answerEntity.isSave = false;

                        if (answerEntity.attachmentList.Where(a => a.localPath == _img.localPath).Count() == 0)
                        {
                            answerEntity.attachmentList.Add(_img);
                        }

                    }

                    MessageBox.Show("保存成功！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception e)
            {
                // Set back to true after a failure so the next save attempt writes the file again.
                currBztInkCanvas.IsChanged = true;
                MessageBox.Show("保存失败，请重试！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                logger.Error("创建答疑的图片的画板" + e.Message, e);
            }
        }


        private void ImgSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Stretch becomes Uniform once the image reaches or exceeds the container in either
            // dimension; nothing here switches it back.
            if (img.ActualHeight >= gridImg.ActualHeight || img.ActualWidth >= gridImg.ActualWidth)
            {
                img.Stretch = Stretch.Uniform;
            }

            // gridBd takes the image's size, then each side is clamped to gridImg. For example, a
            // 1200x800 image in a 1000x900 gridImg gives a gridBd of 1000x800.
            gridBd.Width = img.ActualWidth;
            gridBd.Height = img.ActualHeight;

            if (gridBd.Width > gridImg.ActualWidth)
            {
                gridBd.Width = gridImg.ActualWidth;
            }

            if (gridBd.Height > gridImg.ActualHeight)
            {
                gridBd.Height = gridImg.ActualHeight;
            }

            // The canvas takes the image's full size even when gridBd was clamped smaller.
            currBztInkCanvas.Width = img.ActualWidth;
            currBztInkCanvas.Height = img.ActualHeight;
            try
            {
                // Every size change resets the pen to black and the ink background to transparent
                // so the image shows through.
                currBztInkCanvas.BlackPencil(null);
                currBztInkCanvas.inkCanvas.Background = Brushes.Transparent;
                // A WPF element can have only one parent, so the canvas is removed from its
                // previous Panel before being added to gridBd. The check skips this when the
                // canvas is already in gridBd.
                if (currBztInkCanvas.Parent != gridBd)
                {
                    (currBztInkCanvas.Parent as Panel)?.Children.Remove(currBztInkCanvas);
                    gridBd.Children.Add(currBztInkCanvas);
                }
            }
            catch (Exception ex)
            {
                logger.Error("ImgSizeChanged Error:" + ex.Message, ex);
            }
        }
    }
}
