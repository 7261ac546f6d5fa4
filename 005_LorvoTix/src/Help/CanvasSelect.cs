/*
 * Drawing-board tool choices; mouse is first, so the enum's default is mouse.
 */
namespace LorvoTix.Help
{
    /// <summary>
    /// 画板当前工具
    /// </summary>
    public enum CanvasSelect
    {
        mouse,
        pen,
        shape,
        eraser,
        undo,
        clear
    }
}
