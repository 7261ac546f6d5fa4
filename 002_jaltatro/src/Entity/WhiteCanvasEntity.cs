using GarvoRo;

namespace jaltatro.Entity
{
    public class WhiteCanvasEntity
    {
        /// <summary>
        /// 文件地址
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 文件画布
        /// </summary>
        public CustomCanvas CustomCanvas { get; set; }
    }
}
