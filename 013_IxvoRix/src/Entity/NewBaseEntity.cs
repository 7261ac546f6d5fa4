/*
 * Response envelope with a nullable code, a message and paging details. Page starts as an empty
 * Page, so it is not null unless reassigned, and all its counts are strings.
 */
namespace IxvoRix.Entity
{
    public class NewBaseEntity
    {
        public int? code { get; set; } 
        public string msg { get; set; }
        public Page page { get; set; } = new Page() { };
    }
    public class Page
    {
        public string pageNo { get; set; }
        public string pageSize { get; set; }
        public string total { get; set; }
        public string totalPageCount { get; set; }
    }
}
