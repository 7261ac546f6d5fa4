namespace HyPenAssis
{
    /// <summary>
    /// 签名笔状态改变事件处理
    /// </summary>
    /// <param name="args">签名笔状态改变事件参数</param>
    public delegate void PenStatusChangedEventHandler(OnPenStatusChangeEventArgs args);
}
