/*
 * Carries a cookie key and value together with a live course code for creating a screenshot
 * record.
 */
using jaltatro.Entity.Room;
namespace ZaltaVex.ParamEntity {
    public class CreateScreenShotRecordParams {
        public string cookieKey { get; set; }

        public string cookieVal { get; set; }

        /// <summary>
        /// 直播课程编号
        /// </summary>
        public string liveCourseCode { get; set; }
    }
}
