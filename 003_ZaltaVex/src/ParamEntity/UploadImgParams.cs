/*
 * Pairs a cookie key and value with a LocalImgEntity image, which stays null until set.
 */
using jaltatro.Entity.Room;
namespace ZaltaVex.ParamEntity {

    public class UploadImgParams {
        public string cookieKey { get; set; }

        public string cookieVal { get; set; }

        /// <summary>
        /// 图片实体
        /// </summary>
        public LocalImgEntity localImgEntity { get; set; }
    }
}
