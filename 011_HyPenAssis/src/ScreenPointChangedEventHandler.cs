namespace HyPenAssis
{
    /// <summary>
    /// 屏幕定位点更改事件处理
    /// </summary>
    /// <param name="args">屏幕定位点更改事件参数</param>
    public delegate void ScreenPointChangedEventHandler(OnScreenPointChangeEventArgs args);
}
