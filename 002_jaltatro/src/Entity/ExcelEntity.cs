/*
 * Spreadsheet export reply that adds the file url and filename to BaseEntity's fields.
 */
namespace jaltatro.Entity
{
    public class ExcelEntity : BaseEntity
    {
        public string url { get; set; }

        public string filename { get; set; }
    }
}
