/*
 * Carries board images: the four fields of an upload request, and the name and address of an image
 * already uploaded.
 */
namespace IxvoRix
{
    /// <summary>
    /// 待上传的板书图片
    /// </summary>
    public class WhiteBoardUploadEntity
    {
        public string ChunkFile { get; set; }
        public string FileName { get; set; }
        public string Module { get; set; }
        public string Ext { get; set; }
    }

    /// <summary>
    /// 已上传的板书图片
    /// </summary>
    public class WhiteBoardInfoEntity
    {
        public string coursewareName { get; set; }
        public string imgAddress { get; set; }
    }
}
