namespace LorvoTix.Help
{
    /// <summary>
    /// 上一个图形的几何信息
    /// </summary>
    public class LastShapeGeometryInfo
    {
    }
}
