/*
 * Reacts to course-resource switches in the home window. One handler takes the previous and new
 * resource when the user selects a course. The other takes an operation code to hide, show, delete
 * or clear entries. Each path saves or hides what was on screen and shows the new resource through
 * ShowCourse. It keeps the audio window, isAudio and coursePrevious in step, and rebinds the
 * course list when an entry is dropped. Both paths end by closing the busy indicator on the UI
 * thread after two seconds when a PPT was opened and one second otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using System.Management;
using System.Drawing.Imaging;
using System.IO;
using jaltatro;
using jaltatro.Common;
using LorvoTix.Help;
using LorvoTix.Entity;
using System.Threading;
using LorvoTix.CommonInfo;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Drawing.Drawing2D;
using log4net;
using log4net.Config;
using System.Threading.Tasks;
using System.Windows.Media.Effects;
using jaltatro.Entity;
using LorvoTix.Entity.Room;
using System.Windows.Ink;
using jaltatro.CommonWindow;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using WebSocketSharp;
using Xceed.Wpf.Toolkit;
using LorvoTix.CommonControl;
using System.Windows.Shell;
using System.Windows.Controls.Primitives;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        #region 事件

        /// <summary>
        /// 切换课件事件
        /// </summary>
        private void OnSwitchedCourse(CourseRes prevRes, CourseRes currRes, bool isNew)
        {
	       // Runs on a pool thread so the 500 ms wait does not freeze the UI; all real work is
	       // then marshalled back with Dispatcher.Invoke because it touches controls and windows.
	       Task.Run(() =>
	       {
	        Thread.Sleep(500);
                Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        bool isOpenPpt = false;
                        if (prevRes != null)
                        {
                            //1.上一节课保存、隐藏
                            drawWindow.SaveCanvasToFile();
                            // The previous canvas is always saved, but it is removed and the
                            // previous resource hidden only when the new resource exists and is
                            // not audio, so switching to audio leaves the previous course on
                            // screen while the audio plays.
                            if (currRes != null && currRes.resType != "Audio")
                            {
                                drawWindow.RemoveCanvas();
                                HideCourseRes(prevRes);
                            }
                        }
                        if (currRes != null)
                        {
                            // Whiteboards have no backing file, so only other types are checked on
                            // disk. The busy indicator is closed here because this early return
                            // skips the delayed close at the end.
                            if (currRes.resType != "Whiteboard" && !File.Exists(currRes.address))
                            {
                                busyWindow?.HideBusyIndicator();
                                EvnevexMessageBox.ShowOk("该文件已被删除", this, true);
                                return;
                            }
                            // Moving to an audio resource pauses whatever audio or video the
                            // previous resource was playing, so only one player runs at a time.
                            if (currRes.resType == "Audio" && prevRes != null)
                            {
                                if (prevRes.resType == "Audio")
                                {
                                    audioWin.PauseCurrAudio();
                                }
                                else if (prevRes.resType == "Video")
                                {
                                    ucVideo.PauseCurrVideo();
                                }
                            }
                            // When ShowCourse reports failure the entry is deleted locally and
                            // online rather than left in the list; on success a PPT selects the
                            // longer busy delay and SetBing runs.
                            bool res = ShowCourse(99, isNew);
                            if (!res)
                            {
                                //删除课件
                                ucCourse.DoDeleteCourseResAndOnline(currRes);

                            }
                            else
                            {
                                if (currRes.resType == "PPT")
                                {
                                    isOpenPpt = true;
                                }
                                SetBing();
                            }
                        }
                        // Waits on another task and then closes the indicator with BeginInvoke, so
                        // the delay never blocks the UI thread: 2000 ms after opening a PPT, 1000
                        // ms otherwise.
                        Task.Factory.StartNew(() =>
                        {
                            if (isOpenPpt)
                            {
                                Thread.Sleep(2000);
                            }
                            else
                            {
                                Thread.Sleep(1000);
                            }
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                busyWindow?.HideBusyIndicator();
                            }));
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure anywhere in the switch still closes the busy indicator, so the
                        // window is not left blocked, then logs and tells the user.
                        logger.Error("选择课件时发生错误：" + ex.Message, ex);
                        busyWindow?.HideBusyIndicator();
                        EvnevexMessageBox.ShowOk("选择课件时发生错误", this, true);
                    }
                }));
            });
        }


        /// <summary>
        /// 切换课件事件
        /// </summary>
        /// <param name="operation">操作类型，0：隐藏，1：显示，2：删除，3：清除所有</param>
        /// <param name="entity">课件对象</param>
        private void OnSwitchedCourse(int operation, CourseRes entity)
        {
            // isOpenPpt chooses the 2000 ms instead of the 1000 ms busy-indicator delay at the end
            // of this method.
            bool isOpenPpt = false;
            switch (operation)
            {
                case 0: //隐藏
                    // Hide path: DeleteOrHideCourse is told whether the entity is audio. Any audio
                    // that was playing is then paused and isAudio cleared; it is raised again
                    // below only if this entity is audio.
                    DeleteOrHideCourse(operation, "Audio".Equals(entity.resType));
                    if (isAudio)
                    {
                        audioWin.PauseCurrAudio();
                    }
                    isAudio = false;
                    if (entity != null && !string.IsNullOrEmpty(entity.LocalId))
                    {

                        // Resources without a LocalId are not shown. If ShowCourse fails the entry
                        // is removed, and ItemsSource is set to null before the same collection is
                        // reassigned, which makes the list control rebuild its items.
                        if (!ShowCourse(operation, false))
                        {
                            CommonInfo.InteractiveInfo.CourseList.Remove(entity);
                            ucCourse.lstCourse.ItemsSource = null;
                            ucCourse.lstCourse.ItemsSource = CommonInfo.InteractiveInfo.CourseList;
                        }
                        else if (CommonInfo.InteractiveInfo.CurrentCourse.resType == "PPT")
                        {
                            isOpenPpt = true;
                        }
                    }

                    // coursePrevious only tracks non-audio resources because audio plays in its
                    // own window; audio just raises isAudio so the next switch knows to pause it.
                    if (!"Audio".Equals(entity.resType))
                    {
                        coursePrevious = entity;
                    }
                    else
                    {
                        isAudio = true;
                    }
                    break;
                case 1: //显示
                    // An entry still transferring is refused with a message, but the break still
                    // reaches SetBing and the delayed busy-indicator close after the switch.
                    if (entity.isUploading)
                    {
                        EvnevexMessageBox.ShowOk("该文件正在下载中", this, true);
                        break;
                    }
                    if (File.Exists(entity.address) || entity.resType == "Whiteboard")
                    {

                        DeleteOrHideCourse(operation, "Audio".Equals(entity.resType));
                        if (isAudio)
                        {
                            audioWin.PauseCurrAudio();
                        }
                        isAudio = false;
                        // Audio is played in audioWin, which is shown again first if it was
                        // hidden; the main course area is left unchanged for audio.
                        if ("Audio".Equals(entity.resType))
                        {
                            if (audioWin.IsHide)
                            {
                                audioWin.Show();
                                audioWin.IsHide = false;
                            }
                            audioWin.Activate();
                            audioWin.OpenFile(entity.address);
                        }
                        else
                        {
                            // A failed show also removes the entry and calls DeleteOrHideCourse
                            // with the delete code 2 to clear what was partly shown.
                            if (!ShowCourse(operation, false))
                            {
                                CommonInfo.InteractiveInfo.CourseList.Remove(entity);
                                ucCourse.lstCourse.ItemsSource = null;
                                ucCourse.lstCourse.ItemsSource = CommonInfo.InteractiveInfo.CourseList;
                                DeleteOrHideCourse(2, false);
                            }
                            else if (CommonInfo.InteractiveInfo.CurrentCourse.resType == "PPT")
                            {
                                isOpenPpt = true;
                            }
                        }
                        if (!"Audio".Equals(entity.resType))
                        {
                            coursePrevious = entity;
                        }
                        else
                        {
                            isAudio = true;
                        }
                        // When the pen tool is selected its size and colour are pushed to
                        // drawWindow again, so the newly shown canvas draws with the current
                        // settings.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            if (currentCanvasSelect == CanvasSelect.pen)
                            {
                                drawWindow.SetSizeAndColorPencil(currPencilSize, CurrPencilColor);
                            }
                        }));
                    }
                    else
                    {
                        EvnevexMessageBox.ShowOk("该文件已被删除", this, true);
                    }
                    break;
                case 2: //删除
                    // Delete path: the entry removed is the last one flagged IsDelete, not
                    // necessarily entity; entity's type only decides whether the audio window or
                    // the course area and its canvas are torn down. prevRes2 is captured first so
                    // its canvas can be deleted and it can become coursePrevious.
                    CourseRes prevRes2 = CommonInfo.InteractiveInfo.CourseList.ToList().FindLast(c => c.IsDelete);
                    if ("Audio".Equals(entity.resType))
                    {
                        audioWin.PauseCurrAudio();
                        audioWin.Hide();
                        audioWin.IsHide = true;
                        isAudio = false;
                    }
                    else
                    {
                        DeleteOrHideCourse(operation, false);
                        DeleteCanvas(prevRes2);
                    }
                    CommonInfo.InteractiveInfo.CourseList.Remove(CommonInfo.InteractiveInfo.CourseList.ToList().FindLast(c => c.IsDelete));
                    ucCourse.lstCourse.ItemsSource = null;
                    ucCourse.lstCourse.ItemsSource = CommonInfo.InteractiveInfo.CourseList;
                    if (!"Audio".Equals(entity.resType))
                    {
                        coursePrevious = prevRes2;
                    }
                    else
                    {
                        isAudio = false;
                    }
                    break;
                case 3: //清除所有
                    // Clear-all path handles one flagged entry per call. The last IsDelete entry
                    // becomes coursePrevious before DeleteOrHideCourse runs, and if it is audio
                    // the audio window is paused and hidden.
                    CourseRes tempRes = CommonInfo.InteractiveInfo.CourseList.ToList().FindLast(c => c.IsDelete);
                    coursePrevious = tempRes;
                    DeleteOrHideCourse(operation, false);
                    if ("Audio".Equals(tempRes.resType))
                    {
                        audioWin.PauseCurrAudio();
                        audioWin.Hide();
                        audioWin.IsHide = true;
                    }
                    CommonInfo.InteractiveInfo.CourseList.Remove(tempRes);
                    ucCourse.lstCourse.ItemsSource = null;
                    ucCourse.lstCourse.ItemsSource = CommonInfo.InteractiveInfo.CourseList;
                    break;
            }
            // Runs after every operation, including the early breaks for uploading or missing
            // files.
            SetBing();
            // Same delayed close as in the selection handler: sleep on a pool thread, then hide
            // the indicator on the dispatcher.
            Task.Run(() =>
            {
                if (isOpenPpt)
                {
                    Thread.Sleep(2000);
                }
                else
                {
                    Thread.Sleep(1000);
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    busyWindow.HideBusyIndicator();
                }));
            });
        }

        #endregion


    }
}
