namespace HyPenAssis
{
    /// <summary>
    /// 签名笔位置改变事件处理
    /// </summary>
    /// <param name="args">签名笔位置改变事件参数</param>
    public delegate void PenLocationChangedEventHandler(OnPenLocationChangeEventArgs args);
}
