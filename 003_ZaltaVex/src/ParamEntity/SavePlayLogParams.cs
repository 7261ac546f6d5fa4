namespace ZaltaVex.ParamEntity {

    public class SavePlayLogParams {
        public string cookieKey { get; set; }

        public string cookieVal { get; set; }

        /// <summary>
        /// 直播课程编号
        /// </summary>
        public string liveCourseCode { get; set; }

        /// <summary>
        /// 操作类型
        /// </summary>
        public int operateType { get; set; } = 1;

        /// <summary>
        /// 用户编号
        /// </summary>
        public string userCode { get; set; }

        /// <summary>
        /// 活动编号
        /// </summary>
        public string activityCode { get; set; }

        /// <summary>
        /// 活动详情编号
        /// </summary>
        public string activityDetailCode { get; set; }
    }
}
