/*
 * Parameters for a local recording: capture rectangle, target window handle, microphone and
 * speaker names, output file path and GPU-encoder choice.
 */
using System;

namespace jaltatro.Entity.Recorder
{
    public class LocalRecordParams
    {
        public Int32 Left { get; set; }//左边开始位置
        public Int32 Top { get; set; }//上边开始位置
        /// <summary>
        /// Width and Height have no default and stay 0 until set, unlike Left and Top, which are
        /// offsets.
        /// </summary>
        public Int32 Width { get; set; }
        public Int32 Height { get; set; }
        public String CurrentMicrophone { get; set; }
        public String CurrentSpeaker { get; set; }
        public Int32 WinHandle { get; set; }//视频采集目标应用程序的句柄
        public string OutputFilePath { get; set; }
        public Boolean IsUseGpuEncoder { get; set; }// 是否使用GPU加速
    }
}
