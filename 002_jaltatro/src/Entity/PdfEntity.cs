/*
 * A PDF document's path, name and update time, plus one PdfPageEntity per page, kept in a list
 * that starts empty rather than null.
 */
using System.Collections.Generic;

namespace jaltatro.Entity
{
    public class PdfEntity
    {
        public string Path { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileUpdateTime { get; set; }
        public List<PdfPageEntity> PdfPageEntities { get; set; } = new List<PdfPageEntity>();
    }
}
