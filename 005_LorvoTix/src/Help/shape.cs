/*
 * Shapes the drawing board can draw; round is an alias of circular.
 */
namespace LorvoTix.Help
{
    /// <summary>
    /// 画板上的图形
    /// </summary>
    public enum shape
    {
        none,
        line,
        rectangle,
        circular,
        //工具箱的“圆”与circular为同一图形
        round = circular,
        triangle
    }
}
