/*
 * Shows a pre-session warm-up screen as either a video or a still image with an optionally
 * preloaded hidden video. StartWarm picks the mode, hooks the player's events and opens the file.
 * From then on the player's own events drive a loop: opening sets the volume and plays, and
 * closing reopens the same file, after a ten-second delay if an error was flagged. CloseWarm stops
 * the player and unhooks the handlers so the loop ends.
 */
namespace jaltatro.CommonControl.WarmField
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using jaltatro.Help;

    /// <summary>
    /// WarmFieldContorl
    /// </summary>
    public partial class WarmFieldContorl : UserControl, IComponentConnector
    {
        private int warmFieldType = 21;
        /// <summary>
        /// Reapplied on every file open, so each looped replay starts at this level.
        /// </summary>
        private int volume = 100;
        /// <summary>
        /// Kept so the closed handler can reopen the same file without the caller passing it again.
        /// </summary>
        private string videoFilePath = "";
        private log4net.ILog logger = log4net.LogManager.GetLogger("WarmFieldContorl");
        private bool isEnd;
        /// <summary>
        /// Set once a video has been opened; CloseWarm only touches the player when it is true, and
        /// it is never reset here.
        /// </summary>
        private bool isPlayerUse;
        /// <summary>
        /// Set by OnError and cleared by OnPlay; it decides whether a close leads to an immediate
        /// or a delayed reopen.
        /// </summary>
        private bool isError;
        /// <summary>
        /// Advanced by CloseWarm so a delayed reopen scheduled before the close is skipped.
        /// </summary>
        private int warmSession;

        public WarmFieldContorl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Type 30 shows the video and hides the image, type 21 shows the image (or hides it on an
        /// empty path) and may preload the video, and any other value only stores the type.
        /// Exceptions are logged, not rethrown, so a bad path leaves the control partly set up.
        /// </summary>
        public void StartWarm(int warmFieldType, string imgPath, string videoPath)
        {
            try
            {
                this.warmFieldType = warmFieldType;
                if (30.Equals(warmFieldType))
                {
                    //视频预热
                    imgWarmField.Visibility = Visibility.Collapsed;
                    videoWarmField.Visibility = Visibility.Visible;
                    videoFilePath = videoPath;
                    // Handlers are attached before OpenFile so the OnFileOpened that triggers
                    // playback is not missed.
                    AddPlayerEvent(videoWarmField);
                    videoWarmField.InitBztPlay();
                    videoWarmField.OpenFile(videoFilePath, BztCaptureApi.GetPushMusic());
                    isPlayerUse = true;
                }
                else if (21.Equals(warmFieldType))
                {
                    if (!string.IsNullOrEmpty(imgPath))
                    {
                        //图文预热
                        BitmapImage bitmap = new BitmapImage(new Uri(imgPath, UriKind.RelativeOrAbsolute));
                        imgWarmField.Source = bitmap;
                        imgWarmField.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        imgWarmField.Visibility = Visibility.Collapsed;
                    }
                    if (!string.IsNullOrEmpty(videoPath))
                    {
                        //切屏回答时，预热视频需要提前加载
                        videoFilePath = videoPath;
                        AddPlayerEvent(videoWarmField);
                        videoWarmField.InitBztPlay();
                        videoWarmField.OpenFile(videoFilePath, BztCaptureApi.GetPushMusic());
                        // The video is opened but collapsed; if the player raises OnFileOpened,
                        // the handler still starts playback while it is hidden.
                        videoWarmField.Visibility = Visibility.Collapsed;
                        isPlayerUse = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("StartWarm Error:" + ex.Message, ex);
            }
        }
        public void CloseWarm()
        {
            try
            {
                warmSession++;
                if (isPlayerUse)
                {
                    // Handlers are removed only after the player is closed, and from then on no
                    // player event reaches the reopen logic.
                    videoWarmField.ClosePlayer();
                    RemovePlayerEvent(videoWarmField);
                    videoWarmField.Visibility = Visibility.Collapsed;
                }
                if (imgWarmField.Visibility.Equals(Visibility.Visible))
                    imgWarmField.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                logger.Error("CloseWarm Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// AddPlayerEvent
        /// </summary>
        /// <param name="player"></param>
        private void AddPlayerEvent(JalbeLio.BztVideoWindow player)
        {
            // Returns quietly on null, so no handler is attached and the player never starts on
            // its own.
            if (player == null) return;

            player.OnFileOpened += Player_OnFileOpened;
            player.OnPlay += Player_OnPlay;
            player.OnClosed += Player_OnClosed;
            player.OnError += Player_OnError;
        }

        /// <summary>
        /// RemovePlayerEvent
        /// </summary>
        /// <param name="player"></param>
        private void RemovePlayerEvent(JalbeLio.BztVideoWindow player)
        {
            if (player == null) return;

            player.OnFileOpened -= Player_OnFileOpened;
            player.OnPlay -= Player_OnPlay;
            player.OnClosed -= Player_OnClosed;
            player.OnError -= Player_OnError;
        }
        /// <summary>
        /// Player_OnError
        /// </summary>
        private void Player_OnError()
        {
            try
            {
                // Only records the failure; the retry delay happens in the closed handler.
                isError = true;
            }
            catch (Exception ex)
            {
                logger.Error("Player_OnError Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Player_OnClosed
        /// </summary>
        /// <param name="isClosing"></param>
        private void Player_OnClosed(bool isClosing)
        {
            try
            {
                isEnd = true;
                // When isClosing is false, the same file is reopened, which repeats the video.
                if (!isClosing)
                {
                    if (!isError)
                    {
                        videoWarmField.OpenFile(videoFilePath, BztCaptureApi.GetPushMusic());
                    }
                    else
                    {
                        // Sleeping on a pool thread keeps the UI responsive, and BeginInvoke
                        // brings the reopen back to the control's dispatcher thread. For example,
                        // an error then a close at t gives a reopen at t+10 s, and another failure
                        // starts the cycle again.
                        int session = warmSession;
                        System.Threading.Tasks.Task.Run(() =>
                         {
                             System.Threading.Thread.Sleep(10000);
                             this.Dispatcher.BeginInvoke(new Action(() =>
                             {
                                 if (session != warmSession) return;
                                 videoWarmField.OpenFile(videoFilePath, BztCaptureApi.GetPushMusic());
                             }));
                         });
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Player_OnClosed Error:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Player_OnPlay
        /// </summary>
        private void Player_OnPlay()
        {
            // A successful play clears the error flag, so the next close reopens immediately
            // rather than after the delay.
            isEnd = false;
            isError = false;
        }
        /// <summary>
        /// Player_OnFileOpened
        /// </summary>
        /// <param name="totalTime"></param>
        private void Player_OnFileOpened(int totalTime)
        {
            try
            {
                logger.Info("id=30");
                // Volume is set before PlayEx so playback starts at the stored level.
                videoWarmField.VolumeEx(volume);     //设置视频音量
                videoWarmField.PlayEx();
            }
            catch (Exception ex)
            {
                logger.Error("Player_OnFileOpened Error:" + ex.Message, ex);
            }
        }
    }
}
