using System;
using System.Collections.Generic;
using HyPenAssis.Helper;

namespace HyPenAssis
{
    /// <summary>
    /// 保存定位点事件参数
    /// </summary>
    public class OnSavePointChangeEventArgs : EventArgs
    {
        /// <summary>
        /// 签名图像宽度
        /// </summary>
        public int imgWidth;
        /// <summary>
        /// 签名图像高度
        /// </summary>
        public int imgHeight;
        /// <summary>
        /// 签名图像上边距
        /// </summary>
        public int imgTop;
        /// <summary>
        /// 签名图像左边距
        /// </summary>
        public int imgLeft;
        /// <summary>
        /// 签名区域上边界
        /// </summary>
        public double SignViewAreaTop;
        /// <summary>
        /// 签名区域下边界
        /// </summary>
        public double SignViewAreaBottom;
        /// <summary>
        /// 保存的压感板定位点
        /// </summary>
        public List<POINT> tabletPts = new List<POINT>();
        /// <summary>
        /// 保存的屏幕定位点
        /// </summary>
        public List<POINT> screenPts = new List<POINT>();
    }
}
