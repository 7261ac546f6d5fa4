using System;

namespace HyPenAssis
{
    /// <summary>
    /// 屏幕定位点更改事件参数
    /// </summary>
    public class OnScreenPointChangeEventArgs : EventArgs
    {
        /// <summary>
        /// 当前定位点位置
        /// </summary>
        public int curPtTop { get; set; }
        /// <summary>
        /// 当前定位点位置
        /// </summary>
        public int curPtLeft { get; set; }
        /// <summary>
        /// 定位点类型
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 水平偏移量
        /// </summary>
        public float offsetX { get; set; }
        /// <summary>
        /// 垂直偏移量
        /// </summary>
        public float offsetY { get; set; }
    }
}
