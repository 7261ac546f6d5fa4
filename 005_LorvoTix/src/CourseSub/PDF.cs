/*
 * Shows a PDF courseware file as one page image at a time, with previous and next buttons, and
 * keeps a separate drawing canvas for each page on the shared EvnevexCustomCanvas window. OpenFile
 * finds the file in the pdfList cache or calls RenderPages, which writes every page as a PNG into
 * a new temp folder, and then shows page 0. ShowPage saves the outgoing canvas first. It then
 * loads and sizes the page image and either creates the page's canvas, loading its last saved
 * board from the server, or switches back to the canvas kept on the page entity. Rendered files
 * stay cached by path until Remove drops them.
 */
using Docnet.Core;
using Docnet.Core.Models;
using jaltatro.Entity;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorvoTix.CourseSub
{
    /// <summary>
    /// PDF课件：每页渲染成图片显示，每页一个画布
    /// </summary>
    public class PDF : UserControl
    {
        ILog logger = LogManager.GetLogger(nameof(PDF));

        internal ScrollViewer srcPdf;
        internal Image imgPdf;
        private TextBlock tbPage;

        /// <summary>
        /// One entry per file path; OpenFile removes the old entry before adding a re-rendered one,
        /// so a path is never listed twice.
        /// </summary>
        private List<PdfEntity> pdfList = new List<PdfEntity>();
        private PdfEntity currPdf;
        /// <summary>
        /// The page currently shown; TurnPage finds its position in the page list to step from it.
        /// </summary>
        public PdfPageEntity currentPage;
        private CourseRes res;
        private EvnevexCustomCanvas drawWindow;

        public PDF()
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            imgPdf = new Image { Stretch = Stretch.Fill };
            srcPdf = new ScrollViewer { Content = imgPdf, Background = Brushes.White, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            grid.Children.Add(srcPdf);
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            Grid.SetRow(bar, 1);
            Button btnPrev = new Button { Content = "上一页", Margin = new Thickness(4) };
            btnPrev.Click += (s, e) => TurnPage(-1);
            tbPage = new TextBlock { Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
            Button btnNext = new Button { Content = "下一页", Margin = new Thickness(4) };
            btnNext.Click += (s, e) => TurnPage(1);
            bar.Children.Add(btnPrev);
            bar.Children.Add(tbPage);
            bar.Children.Add(btnNext);
            grid.Children.Add(bar);
            Content = grid;
        }

        /// <summary>
        /// 打开PDF课件，isNew为真时重新渲染
        /// </summary>
        public bool OpenFile(CourseRes pdfRes, EvnevexCustomCanvas dw, bool isNew)
        {
            try
            {
                res = pdfRes;
                drawWindow = dw;
                // The cache is matched on the local file path, not on the course id.
                currPdf = pdfList.Find(p => p.FilePath == res.address);
                if (currPdf == null || isNew)
                {
                    if (currPdf != null) pdfList.Remove(currPdf);
                    currPdf = RenderPages(res.address);
                    pdfList.Add(currPdf);
                }
                // A PDF with no pages shows nothing and reports failure, leaving the previous page
                // and canvas in place.
                if (currPdf.PdfPageEntities.Count == 0)
                    return false;
                currentPage = null;
                ShowPage(0);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while rendering or showing the file is logged and reported as false
                // rather than thrown.
                logger.Error("OpenFile:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 把每页渲染为临时目录下的png
        /// </summary>
        private PdfEntity RenderPages(string path)
        {
            PdfEntity pdf = new PdfEntity { FilePath = path, FileName = Path.GetFileNameWithoutExtension(path), FileUpdateTime = new FileInfo(path).LastWriteTime.ToString() };
            // A new GUID folder per render means re-rendering never overwrites PNGs from an
            // earlier render of the same file.
            pdf.Path = Path.Combine(App.TEMP_PATH ?? Path.GetTempPath(), "pdf", Guid.NewGuid().ToString());
            Directory.CreateDirectory(pdf.Path);
            // Docnet is asked to render pages at 1920 by 1920 page dimensions; the actual pixel
            // size is read back from each page reader.
            using (var doc = DocLib.Instance.GetDocReader(path, new PageDimensions(1920, 1920)))
            {
                for (int i = 0; i < doc.GetPageCount(); i++)
                {
                    using (var page = doc.GetPageReader(i))
                    {
                        int width = page.GetPageWidth(), height = page.GetPageHeight();
                        byte[] bgra = page.GetImage();
                        // 透明处铺白底
                        for (int j = 0; j < bgra.Length; j += 4)
                        {
                            // Blends each pixel over white and makes it opaque. For example, with
                            // alpha 128 and a channel of 100: 100*128/255 is 50 in integer
                            // arithmetic, plus 255-128 gives 177. Alpha 0 gives 255 (white), and
                            // alpha 255 leaves the channel unchanged.
                            int a = bgra[j + 3];
                            for (int c = 0; c < 3; c++) bgra[j + c] = (byte)(bgra[j + c] * a / 255 + 255 - a);
                            bgra[j + 3] = 255;
                        }
                        // Page files are named by zero-based page index, e.g. 0.png, 1.png.
                        string file = Path.Combine(pdf.Path, i + ".png");
                        using (FileStream fs = new FileStream(file, FileMode.Create))
                        {
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            // The stride is width*4 because Bgra32 uses four bytes per pixel.
                            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, bgra, width * 4)));
                            encoder.Save(fs);
                        }
                        pdf.PdfPageEntities.Add(new PdfPageEntity { Page = i, ImagePath = file, ImgWidth = width, ImgHeight = height });
                    }
                }
            }
            return pdf;
        }

        private void TurnPage(int step)
        {
            // When no page is shown yet, IndexOf returns -1, so "next" lands on page 0 and
            // "previous" asks for -2, which ShowPage ignores.
            if (currPdf != null)
                ShowPage(currPdf.PdfPageEntities.IndexOf(currentPage) + step);
        }

        /// <summary>
        /// 显示第index页，并切到该页画布
        /// </summary>
        private void ShowPage(int index)
        {
            // Out-of-range indexes are ignored, so pressing previous on the first page or next on
            // the last page does nothing.
            if (currPdf == null || index < 0 || index >= currPdf.PdfPageEntities.Count)
                return;
            // This must run before currentPage and res.index change, because the save uses the
            // canvas and page recorded on drawWindow.lastTimeRes for the page being left.
            drawWindow.SaveCanvasToFile();
            currentPage = currPdf.PdfPageEntities[index];
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            // OnLoad reads the whole PNG into memory and releases the file instead of keeping it
            // open.
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.UriSource = new Uri(currentPage.ImagePath);
            src.EndInit();
            imgPdf.Source = src;
            // Before layout, ActualWidth is 0, so the page's own pixel width is used instead. The
            // height keeps the aspect ratio: a 1920x1080 page in a 960-wide viewer gets 960x540.
            double width = srcPdf.ActualWidth > 0 ? srcPdf.ActualWidth : currentPage.ImgWidth;
            imgPdf.Width = width;
            imgPdf.Height = currentPage.ImgHeight * width / currentPage.ImgWidth;
            srcPdf.ScrollToVerticalOffset(0);
            tbPage.Text = (index + 1) + "/" + currPdf.PdfPageEntities.Count;

            if (currentPage.CustomCanvas == null)
            {
                drawWindow.NewEvnevexCustomCanvas();
                currentPage.CustomCanvas = drawWindow.canvas;
                // Saved boards are matched by their page string against the zero-based index. When
                // several boards share a page, FindLast picks the one listed last.
                LiveRoomDrawingBoardEntity board = res.liveRoomDrawingBoardVo?.FindLast(b => b.page == index.ToString());
                if (board != null)
                {
                    // ReadFileToCanvas reads the returned string as a file path; an empty result
                    // leaves the new canvas blank.
                    string text = jaltatro.Help.Upload.HttpUploadDown.DownLoadFile(App.serverUrl, App.roomId, board.path, "/canvas/" + res.id + "/");
                    if (!string.IsNullOrEmpty(text))
                    {
                        drawWindow.ReadFileToCanvas(text);
                    }
                }
                if (!0.Equals(Common.WinMessageHelper.SendMessage())) { logger.Error("添加新画板消息发送失败！"); }
            }
            else
            {
                drawWindow.SetEvnevexCustomCanvas(currentPage.CustomCanvas, currentPage.scale, null);
            }
            // The canvas is given the displayed image size so strokes line up with the page
            // beneath them.
            drawWindow.canvas.Width = imgPdf.Width;
            drawWindow.canvas.Height = imgPdf.Height;
            // This records the current page and course on the board window, so the next
            // SaveCanvasToFile stores this canvas as this page.
            res.index = index;
            drawWindow.lastTimeRes = res;
        }

        /// <summary>
        /// 删除课件时移除对应PDF
        /// </summary>
        public bool Remove(string delFilePath)
        {
            // Returns false when the path was never opened. Otherwise the entry is dropped, and if
            // it was the one on screen, the image and current page are cleared.
            PdfEntity pdf = pdfList.Find(p => p.FilePath == delFilePath);
            if (pdf == null)
                return false;
            pdfList.Remove(pdf);
            if (pdf == currPdf)
            {
                currPdf = null;
                currentPage = null;
                imgPdf.Source = null;
            }
            return true;
        }
    }
}
