/*
 * Names four kinds of on-screen anchor point as integer codes.
 */
namespace HyPenAssis
{
    /// <summary>
    /// 屏幕定位点类型（OnScreenPointChangeEventArgs.type）
    /// </summary>
    public enum curPtcontent
    {
        wrap = 0,
        first = 1,
        second = 2,
        wrapai = 3
    }
}
