namespace HyPenAssis
{
    /// <summary>
    /// 保存定位点事件处理
    /// </summary>
    /// <param name="args">保存定位点事件参数</param>
    public delegate void SavePointChangedEventHandler(OnSavePointChangeEventArgs args);
}
