/*
 * Captures a screen region into a per-page PNG and composes a scaled image onto a fixed-size white
 * page. GetScreenSnapshot checks the doc and page ids with IsFileNamePart before they become part
 * of the file name. CreateNewImg chains ImageUtils scaling with a second drawing pass through two
 * temp paths held on App.
 */
using IxvoRix.Helper;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Drawing.Rectangle;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        //屏幕截图方法
        private void GetScreenSnapshot(dynamic data)
        {
            string docid = data.docid;
            string pageid = data.pageid;
            int left = Convert.ToInt32(data.area.left);
            int top = Convert.ToInt32(data.area.top);
            int width = Convert.ToInt32(data.area.width);
            int height = Convert.ToInt32(data.area.height);

            // Ids containing characters not allowed in file names, such as path separators, are
            // rejected before any file is touched.
            if (!IsFileNamePart(docid) || !IsFileNamePart(pageid))
            {
                logger.Error("屏幕截图文件名无效：" + docid + "_" + pageid);
                return;
            }

            if (!Directory.Exists(App.WHITEBOARD_SAVE_PATH))
            {
                Directory.CreateDirectory(App.WHITEBOARD_SAVE_PATH);
            }
            // The name is built by plain concatenation, so WHITEBOARD_SAVE_PATH has to end with a
            // separator. Capturing the same doc and page again replaces the earlier file.
            string savePicFileNameAndPath = App.WHITEBOARD_SAVE_PATH + App.WHITEBOARD_SAVE_TIMER + "_" + docid + "_" + pageid + ".png";
            //每一页截图时删除磁盘之前的图片
            if (File.Exists(savePicFileNameAndPath))
            {
                File.Delete(savePicFileNameAndPath);
            }
            try
            {
                // The capture starts 22 pixels below the requested top. For example, area left
                // 100, top 50, width 800 and height 600 copies an 800×600 rectangle whose top-left
                // corner is screen point (100, 72).
                Rectangle rect = new Rectangle(left, top + 22, width, height);
                Bitmap bmp = new Bitmap(rect.Width, rect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                using (Graphics gp = Graphics.FromImage(bmp))
                {
                    // 获取屏幕内容到上述截取图片大小的对象
                    gp.CopyFromScreen(rect.X, rect.Y, 0, 0, rect.Size, CopyPixelOperation.SourceCopy);
                }
                bmp.Save(savePicFileNameAndPath);
                bmp.Dispose();


                logger.Info("GetScreenSnapshot图片保存" + savePicFileNameAndPath + "时间：" + DateTime.Now);

            }
            catch (Exception ex)
            {

                logger.Error("屏幕截图错误" + ex.Message, ex);
            }
        }

        private static bool IsFileNamePart(string value)
        {
            return value == null || value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }



        private void CreateNewImg(string filePath)
        {

            // The original image is disposed in finally whether scaling succeeds or not. If
            // scaling fails, a dialog is shown and nothing is written to tutorA4TmpPath.
            System.Drawing.Image image = System.Drawing.Image.FromFile(filePath); //原始图片

            try
            {
                ImageUtils.SaveScaledImage(image, App.tutorDownYasuoPath, 40, "png", 700, 1754);
            }
            catch (Exception e)
            {
                MessageBox.Show("压缩出错" + e.Message);
                return;
            }
            finally
            {
                image.Dispose();
            }

            Thread.Sleep(200);

            // The scaled file is loaded again and drawn at its own size, 10 pixels from the top of
            // a white 1241×1754 canvas, which is then saved to tutorA4TmpPath.
            System.Drawing.Image picImge = System.Drawing.Image.FromFile(App.tutorDownYasuoPath);


            System.Drawing.Bitmap map = new System.Drawing.Bitmap(picImge);
            int width = 1241;
            int height = 1754;

            Bitmap map2 = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(map2);
            g.FillRectangle(System.Drawing.Brushes.White, new System.Drawing.Rectangle(0, 0, width, height));
            g.DrawImage(map, 0, 10, picImge.Width, picImge.Height);
            map.Dispose();
            g.Dispose();
            picImge.Dispose();
            map2.Save(App.tutorA4TmpPath);
            map2.Dispose();
        }
    }
}
