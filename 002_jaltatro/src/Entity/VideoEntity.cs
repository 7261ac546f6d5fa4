/*
 * Holds a video file's path, name, update time, canvas, volume and length values, and its own
 * BztVideoWindow.
 */
using JalbeLio;
using GarvoRo;

namespace jaltatro.Entity
{
    public class VideoEntity
    {
        /// <summary>
        /// A public field set in its initializer, so each new VideoEntity creates its own
        /// BztVideoWindow.
        /// </summary>
        public BztVideoWindow bztVideoWindow= new BztVideoWindow();
        /// <summary>
        /// longTime starts at 1 and vol at 20; longTime1 is a separate string and is not derived
        /// from longTime.
        /// </summary>
        public int longTime { get; set; } = 1;
        public int vol { get; set; } = 20;
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileUpdateTime { get; set; }
        public CustomCanvas CustomCanvas { get; set; }
        /// <summary>
        /// 记录视频播放时长
        /// </summary>
        public string longTime1 { get; set; }
        public int tag { get; set; }
    }
}
