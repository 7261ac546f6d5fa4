namespace jaltatro.Entity.Room
{
    /// <summary>
    /// 本地图片实体
    /// </summary>
    public class LocalImgEntity
    {
        /// <summary>
        /// 图片id
        /// </summary>
        public string ImgID { get; set; }
        /// <summary>
        /// 本地文件路径
        /// </summary>
        public string LocalPath { get; set; }
        /// <summary>
        /// 讨论id
        /// </summary>
        public string ObjectId { get; set; }

        public string AttachmentName { get; set; }

        public string AttachmentId { get; set; }

        public string Suffix { get; set; }

        public string AttachmentSize { get; set; }
    }
}
