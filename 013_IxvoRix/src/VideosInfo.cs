/*
 * Plain data holders for the saved video list and for a video's details before its first cut; they
 * carry values and have no behaviour.
 */
using System.Collections.Generic;

namespace IxvoRix
{
    /// <summary>
    /// video/info.dat 与 tmpinfo.dat 中保存的视频列表
    /// </summary>
    public class VideosInfo
    {
        /// <summary>
        /// Starts as an empty list, so a new instance can be added to without a null check.
        /// </summary>
        public List<VideoInfoEntity> Videolist { get; set; } = new List<VideoInfoEntity>();
    }

    /// <summary>
    /// 第一次剪切前的原视频
    /// </summary>
    public class OriginalVideoInfo
    {
        public string OriginalFilePath { get; set; }
        public double EslipsTime { get; set; }
        public string VideoName { get; set; }
        public string VideoTime { get; set; }
        public double Length { get; set; }
        public string CreatTime { get; set; }
    }
}
