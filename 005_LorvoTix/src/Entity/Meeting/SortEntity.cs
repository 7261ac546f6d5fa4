/*
 * Two strings, Name and Value, for one option in a sort-order dropdown.
 */
namespace LorvoTix.Entity.Meeting
{
    /// <summary>
    /// 排序方式下拉项
    /// </summary>
    public class SortEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
