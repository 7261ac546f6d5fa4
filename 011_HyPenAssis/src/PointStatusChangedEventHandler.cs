using HyPenAssis.Helper;

namespace HyPenAssis
{
    /// <summary>
    /// 像素点状态改变事件处理
    /// </summary>
    /// <param name="args">像素点状态改变参数</param>
    public delegate void PointStatusChangedEventHandler(OnPointStatusChangeEventArgs args);
}
