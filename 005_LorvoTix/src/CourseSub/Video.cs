/*
 * Plays video courseware, keeping one player control and one drawing canvas per file path in two
 * dictionaries that are added to and removed from together. OpenFile hides every player, then
 * reuses or creates the one for the file and makes it the current player. The play, pause and
 * state methods act on that current player. Remove stops and closes a file's player and forgets
 * its canvas.
 */
using GarvoRo;
using JalbeLio;
using LorvoTix.Help;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace LorvoTix.CourseSub
{
    /// <summary>
    /// 视频课件：每个文件一个播放器（EvnevexPlayer），一个画布
    /// </summary>
    public class Video : UserControl
    {
        ILog logger = LogManager.GetLogger(nameof(Video));

        internal Grid gdVideo = new Grid();

        /// <summary>
        /// Keyed by file path; canvases uses the same keys, so every key in players has a matching
        /// canvas.
        /// </summary>
        private Dictionary<string, EvnevexPlayLiveVideoUserControl> players = new Dictionary<string, EvnevexPlayLiveVideoUserControl>();
        private Dictionary<string, CustomCanvas> canvases = new Dictionary<string, CustomCanvas>();
        private EvnevexPlayLiveVideoUserControl currPlayer;

        public Video()
        {
            Content = gdVideo;
        }

        /// <summary>
        /// 打开视频文件，已打开过的切回其播放器和画布
        /// </summary>
        public void OpenFile(string filePath, EvnevexCustomCanvas dw)
        {
            try
            {
                // Saves whatever canvas was showing before switching. After a video has been
                // opened, lastTimeRes is null, so this save does nothing.
                dw.SaveCanvasToFile();
                foreach (var player in players.Values)
                {
                    // All players stay in gdVideo; only the current one is made visible at the
                    // end.
                    player.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (players.TryGetValue(filePath, out currPlayer))
                {
                    dw.SetEvnevexCustomCanvas(canvases[filePath], null, null);
                }
                else
                {
                    currPlayer = new EvnevexPlayLiveVideoUserControl();
                    gdVideo.Children.Add(currPlayer);
                    // A new player is added to the grid and opened right away; it is then recorded
                    // under its path so later opens reuse it.
                    currPlayer.OpenRtmpFile(filePath, IntPtr.Zero);
                    players[filePath] = currPlayer;
                    dw.NewEvnevexCustomCanvas();
                    canvases[filePath] = dw.canvas;
                }
                currPlayer.Visibility = System.Windows.Visibility.Visible;
                // Clearing lastTimeRes stops SaveCanvasToFile from saving or uploading video
                // canvases, since that method returns when no course is set.
                dw.lastTimeRes = null;
            }
            catch (Exception ex)
            {
                logger.Error("OpenFile:" + ex.Message, ex);
            }
        }

        public void PlayCurrVideo()
        {
            currPlayer?.PlayEx();
        }

        public void PauseCurrVideo()
        {
            // Pausing is skipped while the player has no native video handle.
            if (currPlayer != null && currPlayer.videoHandle != IntPtr.Zero)
            {
                EvnevexPlayerApi.PauseEx(currPlayer.videoHandle);
            }
        }

        /// <summary>
        /// 播放器状态（2播放中，4暂停），没有播放器时为-1
        /// </summary>
        public int GetPlayerState()
        {
            // Returns -1 when no video has been opened or the current one was removed.
            return currPlayer == null ? -1 : currPlayer.StateEx(null, null);
        }

        /// <summary>
        /// 所有播放器换扬声器
        /// </summary>
        public void SetAllPlayerSpk(string spkName)
        {
            foreach (var player in players.Values)
            {
                player.SetSpeaker(spkName);
            }
        }

        /// <summary>
        /// 删除课件时关闭其播放器
        /// </summary>
        public bool Remove(string delFilePath)
        {
            // Returns false for a path that has no player.
            if (!players.TryGetValue(delFilePath, out EvnevexPlayLiveVideoUserControl player))
                return false;
            player.StopEx();
            // The native player is closed only when a handle exists; StopEx is called either way.
            if (player.videoHandle != IntPtr.Zero)
            {
                EvnevexPlayerApi.CloseEvnevexPlayerEx(player.videoHandle);
            }
            gdVideo.Children.Remove(player);
            players.Remove(delFilePath);
            canvases.Remove(delFilePath);
            // After removing the current video, play and pause do nothing and GetPlayerState
            // returns -1 until another file is opened.
            if (player == currPlayer) currPlayer = null;
            return true;
        }
    }
}
