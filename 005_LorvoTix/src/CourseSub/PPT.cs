/*
 * Keeps one player view per opened slide file and pairs each slide page with its own drawing
 * canvas on a shared annotation surface. OpenFile looks up the file path among the files already
 * opened and either reuses the stored view through ChangePPT or builds a new one through AddPPT.
 * Both set the current file and view, which the pause, resume and focus calls act on. When the
 * player reports a page change, PPT_Change saves the current canvas and then switches to that
 * page's stored canvas or creates one, seeding it from a server drawing if the course resource
 * lists one for that page. The resource and surface from the latest OpenFile are shared by all
 * these steps.
 */
using ElreVio;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using jaltatro;
using jaltatro.Common;
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Help.Upload;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorvoTix.CourseSub
{
    public class PPT
    {
        /// <summary>
        /// Signature of the page-change notification; the argument is the page id reported by the
        /// player.
        /// </summary>
        public delegate void PptPageChangedHandler(nint pageid);

        private ILog logger = LogManager.GetLogger("PPT");

        /// <summary>
        /// Every file opened so far, matched by exact FilePath; entries stay until Remove, so
        /// reopening a file reuses its view and page canvases.
        /// </summary>
        private List<PptEntity> pptList = new List<PptEntity>();

        private PptEntity currPpt;

        private PptPageEntity currPage;

        /// <summary>
        /// View that the pause, resume and focus calls act on; null before the first file is opened
        /// and after the current file is removed.
        /// </summary>
        private ElreVio.PPTview currPptView;

        /// <summary>
        /// Annotation surface from the latest OpenFile; every canvas save, swap and load goes
        /// through it.
        /// </summary>
        private EvnevexCustomCanvas evnevexDw;

        /// <summary>
        /// Course resource from the latest OpenFile; its index is set to the current page id, and
        /// its drawing list seeds new page canvases.
        /// </summary>
        private CourseRes res;

        /// <summary>
        /// Raised after a positive page id has been handled, with that id.
        /// </summary>
        public event PptPageChangedHandler OnPptPageChanged;

        /// <summary>
        /// Returns the view to show for the resource's address, or null if any step throws. res and
        /// evnevexDw are assigned before the lookup because ChangePPT and AddPPT both read them.
        /// </summary>
        public ElreVio.PPTview OpenFile(CourseRes pptRes, EvnevexCustomCanvas dw)
        {
            try
            {
                res = pptRes;
                string filePath = pptRes.address;
                evnevexDw = dw;
                int index = pptList.FindIndex((PptEntity x) => x.FilePath == filePath);
                if (index >= 0)
                {
                    return ChangePPT(index);
                }

                return AddPPT(filePath);
            }
            catch (Exception ex)
            {
                logger.Error("OpenFile:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Each of these three calls does nothing while no file is current.
        /// </summary>
        public void PPTFocus()
        {
            currPptView?.PPTFocus();
        }

        public void PPTPause()
        {
            try
            {
                currPptView?.Pause();
            }
            catch (Exception ex)
            {
                logger.Error("PPTPause Error:" + ex.Message, ex);
            }
        }

        public void PPTContinuePlay()
        {
            try
            {
                currPptView?.ContinuePlay();
            }
            catch (Exception ex)
            {
                logger.Error("PPTPause Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reactivates a stored file. It restores the canvas of the page the file was last on; if
        /// that page has no canvas yet, for example because the file was reopened before any page
        /// event, it only saves the current canvas.
        /// </summary>
        private PPTview ChangePPT(int index)
        {
            try
            {
                currPpt = pptList[index];
                currPptView = currPpt.PPTview;
                int index2 = currPpt.PptPageEntities.FindIndex((PptPageEntity x) => x.PageId == currPpt.CurrPageId);
                if (index2 >= 0)
                {
                    ChangeCanvas(index2);
                }
                else
                {
                    evnevexDw.SaveCanvasToFile();
                }
                // Resumes playback once the reused view is shown again; the handler removes itself
                // when it runs.
                currPpt.PPTview.Loaded += PPTview_Loaded4Change_Once;
                evnevexDw.lastTimeRes = res;
                return currPpt.PPTview;
            }
            catch (Exception ex)
            {
                logger.Error("ChangePPT:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Waits one second on a worker thread, then resumes playback of the reused view.
        /// </summary>
        private void PPTview_Loaded4Change_Once(object sender, RoutedEventArgs e)
        {
            if ((sender as PPTview) is PPTview pv)
            {
                pv.Loaded -= PPTview_Loaded4Change_Once;
                Action action = delegate
                {
                    Thread.Sleep(1000);
                    pv.ContinuePlay();
                };
                Task.Run(action);
            }
        }

        /// <summary>
        /// Creates and registers the view for a new file. The name uses the count before adding, so
        /// the third file opened gets "pptView2". The entry starts with no pages, so each page's
        /// first event creates its canvas through AddCanvas.
        /// </summary>
        private PPTview AddPPT(string path)
        {
            try
            {
                PPTview pPTview = new PPTview(path);
                pPTview.Name = "pptView" + pptList.Count();
                pPTview.PPTChange += PPT_Change;
                // Playback starts only after the view is loaded, through the one-shot handler.
                pPTview.Loaded += PptView_Loaded_Once;
                pPTview.PPTViewKilled += PptView_PPTViewKilled;

                currPpt = new PptEntity();
                currPpt.FilePath = path;
                currPpt.PptPageEntities = new List<PptPageEntity>();
                currPpt.PPTview = pPTview;

                currPptView = pPTview;
                pptList.Add(currPpt);
                evnevexDw.lastTimeRes = res;
                return pPTview;
            }
            catch (Exception ex)
            {
                logger.Error("AddPPT:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Raised when the player component stops responding; shows a notice owned by the
        /// annotation surface, or by the main window if no surface has been set yet.
        /// </summary>
        private void PptView_PPTViewKilled(object sender, RoutedEventArgs e)
        {
            logger.Debug("PPT PptView_PPTViewKilled: Show Message");
            Window window = ((evnevexDw == null) ? Application.Current.MainWindow : evnevexDw);
            string message = "发现PPT播放组件无响应，可能是PPT文件不兼容导致，请检查PPT课件文件后再试！";

            EvnevexMessageBox.ShowOk(message, window, true);
        }

        /// <summary>
        /// Starts playback 200 ms after the view is loaded. The delay runs on a worker thread, and
        /// the play call is marshalled back to the UI dispatcher.
        /// </summary>
        private void PptView_Loaded_Once(object sender, RoutedEventArgs e)
        {
            if ((sender as PPTview) is PPTview pv)
            {
                pv.Loaded -= PptView_Loaded_Once;
                Task.Run(delegate
                {
                    Thread.Sleep(200);
                    App.Current.Dispatcher.BeginInvokeLogged(new Action(delegate
                    {
                        pv.PPTPlay();
                    }), "播放PPT");
                });
            }
        }

        /// <summary>
        /// A positive id saves the current canvas and switches to, or creates, the canvas for that
        /// page. It then records the page as the file's current page and the resource index, and
        /// raises OnPptPageChanged. An id of 0 saves and removes the canvas, and negative ids are
        /// ignored.
        /// </summary>
        private void PPT_Change(object sender, RoutedEventArgs e)
        {
            nint pageid = (e as ElreVio.ChangeEventArgs).pageid;
            if (pageid > 0)
            {
                logger.Info("翻页ppt,pageid:" + pageid.ToString());
                // Stored so ChangePPT can restore this page when the file is reopened.
                currPpt.CurrPageId = pageid;
                int index = currPpt.PptPageEntities.FindIndex((PptPageEntity x) => x.PageId == pageid);
                if (index >= 0)
                {
                    ChangeCanvas(index);
                }
                else
                {
                    AddCanvas(pageid);
                }
                // ToInt32 throws OverflowException for ids beyond the Int32 range.
                res.index = currPage.PageId.ToInt32();
                if (this.OnPptPageChanged != null)
                {
                    this.OnPptPageChanged(pageid);
                }
            }
            else if (pageid == 0)
            {
                evnevexDw.SaveCanvasToFile();
                evnevexDw.RemoveCanvas();
            }
        }

        /// <summary>
        /// Saves the canvas being left before swapping in the stored canvas of the page at index.
        /// </summary>
        private void ChangeCanvas(int index)
        {
            evnevexDw.SaveCanvasToFile();
            currPage = currPpt.PptPageEntities[index];
            evnevexDw.SetEvnevexCustomCanvas(currPage.CustomCanvas, null, null);
        }

        /// <summary>
        /// Creates a blank canvas for a page seen for the first time and stores it under the page
        /// id. If the resource lists a drawing whose page equals the id as text, it downloads that
        /// drawing under /canvas/&lt;res.id&gt;/ and loads it. FindLast means the latest matching
        /// entry wins, and an empty download result leaves the canvas blank.
        /// </summary>
        private void AddCanvas(nint pageId)
        {
            evnevexDw.SaveCanvasToFile();
            evnevexDw.NewEvnevexCustomCanvas();
            currPage = new PptPageEntity();
            currPage.CustomCanvas = evnevexDw.canvas;
            currPage.PageId = pageId;
            currPpt.PptPageEntities.Add(currPage);
            if (res.liveRoomDrawingBoardVo != null && res.liveRoomDrawingBoardVo.Count > 0)
            {
                LiveRoomDrawingBoardEntity liveRoomDrawingBoardEntity = res.liveRoomDrawingBoardVo.FindLast((LiveRoomDrawingBoardEntity b) => b.page == currPage.PageId.ToString());
                if (liveRoomDrawingBoardEntity != null)
                {
                    string text = HttpUploadDown.DownLoadFile(App.serverUrl, App.roomId, liveRoomDrawingBoardEntity.path, "/canvas/" + res.id + "/");
                    if (!string.IsNullOrEmpty(text))
                    {
                        evnevexDw.ReadFileToCanvas(text);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the change and killed handlers from the most recently added entry with this
        /// path, then closes and forgets it. If that entry was current, the current file and view
        /// are cleared. Returns true whether or not a match was found.
        /// </summary>
        public bool Remove(string delFilePath)
        {
            try
            {
                PptEntity pptEntity = pptList.FindLast((PptEntity p) => p.FilePath == delFilePath);
                if (pptEntity != null)
                {
                    pptEntity.PPTview.PPTViewKilled -= PptView_PPTViewKilled;
                    pptEntity.PPTview.PPTChange -= PPT_Change;
                    pptEntity.PPTview.PPTClose();
                    pptList.Remove(pptEntity);
                    if (pptEntity == currPpt)
                    {
                        currPpt = null;
                        currPptView = null;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Remove:" + ex.Message, ex);
                return true;
            }
        }
    }
}
