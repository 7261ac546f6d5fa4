using System.IO;

namespace IxvoRix.Entity
{
    public class BjyFileEntity
    {
        //帮助释义
        public void UploadFileHelp()
        {
            this.ContentType = "application/json;charset=UTF-8";
        }
        /// <summary>
        /// 参数名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 上传时的文件名
        /// </summary>
        public string Filename { get; set; }
        /// <summary>
        /// 描述头 mime
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// 文件流
        /// </summary>
        public Stream Stream { get; set; }
    }
}
