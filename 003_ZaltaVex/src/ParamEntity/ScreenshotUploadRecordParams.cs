/*
 * Groups a cookie key and value with the live course code, screenshot batch number and image URL.
 * All are plain settable strings with no defaults or checks.
 */
namespace ZaltaVex.ParamEntity {
    public class ScreenshotUploadRecordParams {
        public string cookieKey { get; set; }

        public string cookieVal { get; set; }

        /// <summary>
        /// 直播课程编号
        /// </summary>
        public string liveCourseCode { get; set; }

        /// <summary>
        /// 截图批次号
        /// </summary>
        public string screenshotBatch { get; set; }

        /// <summary>
        /// 截图url
        /// </summary>
        public string imgUrl { get; set; }
    }
}
