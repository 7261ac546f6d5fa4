/*
 * A small topmost window with play and pause buttons over one nested AudioPlayer, which wraps a
 * native EvnevexPlayer handle. The handle is created on the first OpenFile and then reused.
 * Opening a different file closes the current one first, while opening the same path again only
 * resumes playback. Closing the window never destroys it: it pauses, hides and sets IsHide, so the
 * same instance can be shown again.
 */
using JalbeLio;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorvoTix.HelpWindows
{
    /// <summary>
    /// 音频课件播放窗口：一个播放器（EvnevexPlayer），换文件时重新打开；关闭即隐藏
    /// </summary>
    public class AudioWindow : Window
    {
        ILog logger = LogManager.GetLogger(nameof(AudioWindow));

        /// <summary>
        /// Nothing in this class sets it back to false.
        /// </summary>
        public bool IsHide = true;

        public AudioPlayer audioPlayer = new AudioPlayer();

        public AudioWindow()
        {
            Width = 300;
            Height = 100;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            Button btnPlay = new Button { Content = "播放", Width = 80, Margin = new Thickness(10) };
            Button btnPause = new Button { Content = "暂停", Width = 80, Margin = new Thickness(10) };
            btnPlay.Click += (s, e) => audioPlayer.PlayEx();
            btnPause.Click += (s, e) => audioPlayer.PauseEx();
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(btnPlay);
            panel.Children.Add(btnPause);
            Content = panel;
            Closing += (s, e) =>
            {
                // Cancelling the close keeps the window and its player alive for reuse.
                e.Cancel = true;
                PauseCurrAudio();
                Hide();
                IsHide = true;
            };
        }

        /// <summary>
        /// 打开并播放音频文件
        /// </summary>
        public void OpenFile(string filePath)
        {
            try
            {
                // Errors from the native open or play calls, and a null path, are logged here
                // rather than thrown.
                audioPlayer.Open(filePath);
            }
            catch (Exception ex)
            {
                logger.Error("OpenFile:" + ex.Message, ex);
            }
        }

        public void PauseCurrAudio()
        {
            audioPlayer.PauseEx();
        }

        public void SetPlayerSpk(string spkName)
        {
            audioPlayer.SetSpeaker(spkName);
        }

        /// <summary>
        /// 删除课件：是正在播放的文件时关闭它，返回true（窗口应隐藏）
        /// </summary>
        public bool? Remove(string delFilePath)
        {
            // A null path, or one that differs from the open file, leaves playback alone and
            // returns false.
            if (delFilePath == null || !delFilePath.Equals(audioPlayer.FilePath))
                return false;
            audioPlayer.CloseFile();
            return true;
        }

        /// <summary>
        /// EvnevexPlayer 音频播放
        /// </summary>
        public class AudioPlayer
        {
            ILog logger = LogManager.GetLogger(nameof(AudioPlayer));
            private IntPtr playerHandle = IntPtr.Zero;
            /// <summary>
            /// Kept in a field so the callback delegate handed to native code stays referenced for
            /// as long as the player exists.
            /// </summary>
            private TPrintfMessage printfMessage;

            public string FilePath { get; private set; }

            public AudioPlayer()
            {
                printfMessage = (id, message) => logger.Info($"EvnevexPlayer {id}:{message}");
            }

            public void Open(string filePath)
            {
                // The native player is created once, on first use, and reused for every later
                // file.
                if (playerHandle == IntPtr.Zero)
                {
                    playerHandle = EvnevexPlayerApi.CreateEvnevexPlayerEx(printfMessage);
                }
                // Example: opening a.mp3 twice only calls PlayEx the second time; opening b.mp3
                // afterwards closes a.mp3 before loading b.mp3.
                if (!filePath.Equals(FilePath))
                {
                    CloseFile();
                    EvnevexPlayerApi.OpenAVFileEx(playerHandle, filePath);
                    FilePath = filePath;
                }
                EvnevexPlayerApi.PlayEx(playerHandle);
            }

            public void PlayEx()
            {
                Call(() => EvnevexPlayerApi.PlayEx(playerHandle));
            }

            public void PauseEx()
            {
                Call(() => EvnevexPlayerApi.PauseEx(playerHandle));
            }

            public void SetSpeaker(string speakerName)
            {
                Call(() => EvnevexPlayerApi.SetAudioDeviceEx(playerHandle, speakerName));
            }

            public void CloseFile()
            {
                // With no file open this does nothing, so a second call is a no-op.
                if (FilePath != null)
                {
                    Call(() => EvnevexPlayerApi.CloseAVFileEx(playerHandle));
                    FilePath = null;
                }
            }

            private void Call(Func<int> playerCall)
            {
                try
                {
                    // Before the first Open the handle is zero and every wrapped call is skipped
                    // silently; exceptions are logged, not rethrown.
                    if (playerHandle != IntPtr.Zero)
                        playerCall();
                }
                catch (Exception ex)
                {
                    logger.Error("EvnevexPlayer:" + ex.Message, ex);
                }
            }
        }
    }
}
