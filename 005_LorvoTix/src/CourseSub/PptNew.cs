/*
 * Tracks per-page drawing canvases for slide files shown through a PptNewControl, which supplies
 * the file path and the page-change events. OpenFile moves the event subscription from the
 * previous control to the given one. It then reuses the stored entry for that path via ChangePPT
 * or registers a new one via AddPPT. On each page event, if the current course file still exists
 * on disk, the current canvas is saved and the page's stored canvas is shown or a new one is
 * created, seeded from a server drawing listed in res. A window message is sent afterwards.
 */
using EvnevexPptAssist;
using LorvoTix.CommonInfo;
using LorvoTix.Common;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Help.Upload;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace LorvoTix.CourseSub
{
    public class PptNew
    {
        private ILog logger = LogManager.GetLogger("PptNew");

        /// <summary>
        /// Opened files matched by path; each keeps its page canvases until Remove.
        /// </summary>
        private List<PptEntity> pptList = new List<PptEntity>();

        /// <summary>
        /// Initialized to empty objects, so they are not null before the first OpenFile.
        /// </summary>
        public PptEntity currPpt = new PptEntity();

        public PptPageEntity currPage = new PptPageEntity();

        /// <summary>
        /// Control whose page events are currently subscribed; replaced by each OpenFile.
        /// </summary>
        public PptNewControl ppt = new PptNewControl();

        private EvnevexCustomCanvas evnevexDw;

        public CourseRes res = new CourseRes();

        /// <summary>
        /// Returns true on success and false if any step throws. The handler is removed from the
        /// old control before being added to the new one, so calling this twice with the same
        /// control still leaves a single subscription.
        /// </summary>
        public bool OpenFile(PptNewControl p, EvnevexCustomCanvas dw)
        {
            try
            {
                currPpt = new PptEntity();
                currPage = new PptPageEntity();
                evnevexDw = dw;
                if (ppt != null)
                {
                    ppt.OnPptNewChange -= Ppt_OnPptNewChange;
                }
                ppt = p;
                ppt.OnPptNewChange += Ppt_OnPptNewChange;
                if (pptList.Any((PptEntity q) => q.FilePath == ppt.FilePath))
                {
                    int index = pptList.FindIndex((PptEntity x) => x.FilePath == ppt.FilePath);
                    return ChangePPT(index);
                }

                return AddPPT(ppt.FilePath, dw);
            }
            catch (Exception ex)
            {
                logger.Error("OpenFile:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A non-zero id switches to, or creates, that page's canvas; zero does nothing. The
        /// existence check uses the current course's address, and if that file is missing only a
        /// notice is shown.
        /// </summary>
        private void Ppt_OnPptNewChange(OnPptChangeEventArgs args)
        {
            var exsitFile = File.Exists(InteractiveInfo.CurrentCourse.address);
            if (exsitFile)
            {
                IntPtr value = args.wParam;
                Console.WriteLine("pageid:" + value);
                if (value != IntPtr.Zero)
                {
                    if (currPpt.PptPageEntities.Any((PptPageEntity q) => q.PageId == value))
                    {
                        int index = currPpt.PptPageEntities.FindIndex((PptPageEntity x) => x.PageId == value);
                        ChangeCanvas(index);
                    }
                    else
                    {
                        AddCanvas(value);
                    }

                    // A SendMessage result other than 0 is only logged; the page switch has
                    // already happened.
                    if (!0.Equals(WinMessageHelper.SendMessage()))
                    {
                        logger.Error("添加新画板消息发送失败！");
                    }
                }
            }
            else
            {
                EvnevexMessageBox.ShowOk("该文件已被删除", (Window)null, true);
            }
        }

        /// <summary>
        /// Reuses a stored file but shows the canvas of its first stored page, not the last page
        /// viewed; a file with no pages yet gets a fresh empty page entry.
        /// </summary>
        private bool ChangePPT(int index)
        {
            try
            {
                currPpt = pptList[index];
                currPage = currPpt.PptPageEntities.FirstOrDefault() ?? new PptPageEntity();
                evnevexDw.SetEvnevexCustomCanvas(currPage.CustomCanvas, null, null);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("ChangePPT:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Registers a new file with no pages; the canvas applied comes from currPage, which
        /// OpenFile has just reset to an empty entry.
        /// </summary>
        private bool AddPPT(string path, EvnevexCustomCanvas dw)
        {
            try
            {
                currPpt = new PptEntity();
                currPpt.FilePath = path;
                currPpt.PptPageEntities = new List<PptPageEntity>();
                pptList.Add(currPpt);
                evnevexDw.SetEvnevexCustomCanvas(currPage.CustomCanvas, null, null);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("AddPPT:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Besides swapping canvases, writes the page id into res.index and hands res to the
        /// surface.
        /// </summary>
        private void ChangeCanvas(int index)
        {
            evnevexDw.SaveCanvasToFile();
            currPage = currPpt.PptPageEntities[index];
            evnevexDw.SetEvnevexCustomCanvas(currPage.CustomCanvas, null, null);
            res.index = currPage.PageId.ToInt32();
            evnevexDw.lastTimeRes = res;
        }

        /// <summary>
        /// Seeds the new canvas from the drawing list in the same way as the other page handler,
        /// but checks res for null first. The page is added to the file's list only after the
        /// seeding step, so a throw during download leaves it unstored.
        /// </summary>
        private void AddCanvas(nint pageId)
        {
            evnevexDw.SaveCanvasToFile();
            evnevexDw.NewEvnevexCustomCanvas();
            currPage = new PptPageEntity();
            currPage.CustomCanvas = evnevexDw.canvas;
            currPage.PageId = pageId;
            if (res != null && res.liveRoomDrawingBoardVo != null && res.liveRoomDrawingBoardVo.Count > 0)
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

            res.index = currPage.PageId.ToInt32();
            evnevexDw.lastTimeRes = res;
            currPpt.PptPageEntities.Add(currPage);
        }

        /// <summary>
        /// Drops the latest entry with the same path as the given entity; nothing is closed or
        /// unsubscribed here, and true is returned even when nothing matched.
        /// </summary>
        public bool Remove(PptEntity entity)
        {
            try
            {
                PptEntity pptEntity = pptList.FindLast((PptEntity p) => p.FilePath == entity.FilePath);
                pptList.Remove(pptEntity);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Remove:" + ex.Message);
                return true;
            }
        }
    }
}
