namespace ZaltaVex.ParamEntity {

    public class ChangeClassStateParams {
        public string cookieKey { get; set; }

        public string cookieVal { get; set; }

        /// <summary>
        /// 0/课前,1/上课,2/下课,3/结束
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// 教室ID
        /// </summary>
        public string roomId { get; set; }

        /// <summary>
        /// 活动详情编号
        /// </summary>
        public string activityDetailCode { get; set; }

        /// <summary>
        /// 活动编号
        /// </summary>
        public string activityCode { get; set; }
    }
}
