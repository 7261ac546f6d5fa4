using System;
using HyPenAssis.Helper;

namespace HyPenAssis
{
    /// <summary>
    /// 像素点状态更改事件参数
    /// </summary>
    public class OnPointStatusChangeEventArgs : EventArgs
    {
        /// <summary>
        /// 像素点坐标
        /// </summary>
        public System.Windows.Point Point { get; set; }
        /// <summary>
        /// 像素点当前状态
        /// </summary>
        public int Status { get; set; }
    }
}
