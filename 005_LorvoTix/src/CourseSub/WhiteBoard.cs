/*
 * Shows a white background for whiteboard courseware and keeps one drawing canvas per whiteboard,
 * matched by the course's address. OpenWhiteBoard saves the outgoing canvas, then switches back to
 * the whiteboard's canvas or creates one. A new canvas is seeded from the first saved board the
 * course lists on the server.
 */
using jaltatro.Entity;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorvoTix.CourseSub
{
    /// <summary>
    /// 白板课件：白底，每块白板一个画布
    /// </summary>
    public class WhiteBoard : UserControl
    {
        /// <summary>
        /// Remove deletes entries here by address.
        /// </summary>
        private List<WhiteCanvasEntity> whiteCanvasList = new List<WhiteCanvasEntity>();

        public WhiteBoard()
        {
            Background = Brushes.White;
        }

        /// <summary>
        /// 打开白板，已打开过的切回其画布
        /// </summary>
        public void OpenWhiteBoard(CourseRes res, EvnevexCustomCanvas dw)
        {
            dw.SaveCanvasToFile();
            WhiteCanvasEntity white = whiteCanvasList.Find(w => w.FilePath == res.address);
            if (white != null)
            {
                dw.SetEvnevexCustomCanvas(white.CustomCanvas, null, null);
            }
            else
            {
                dw.NewEvnevexCustomCanvas();
                whiteCanvasList.Add(new WhiteCanvasEntity { FilePath = res.address, CustomCanvas = dw.canvas });
                // Unlike PDF pages, a whiteboard loads only the first listed board, whatever its
                // page value.
                if (res.liveRoomDrawingBoardVo != null && res.liveRoomDrawingBoardVo.Count > 0)
                {
                    string text = jaltatro.Help.Upload.HttpUploadDown.DownLoadFile(App.serverUrl, App.roomId, res.liveRoomDrawingBoardVo[0].path, "/canvas/" + res.id + "/");
                    if (!string.IsNullOrEmpty(text))
                    {
                        dw.ReadFileToCanvas(text);
                    }
                }
            }
            // Uses the control's explicit Width and Height. If these are unset they are NaN, which
            // leaves the canvas sized to its content.
            dw.canvas.Width = Width;
            dw.canvas.Height = Height;
            // A whiteboard is always page 0, so its canvas saves as 0.xaml and is registered as
            // page 0.
            res.index = 0;
            dw.lastTimeRes = res;
        }

        /// <summary>
        /// 删除白板时移除其画布
        /// </summary>
        public bool Remove(string delFilePath)
        {
            return whiteCanvasList.RemoveAll(w => w.FilePath == delFilePath) > 0;
        }
    }
}
