/*
 * String message-type constants that students send: screenshot sharing and answered.
 */
namespace IxvoRix.Helper.BWebSocket.Entity
{
    public class MsgConst
    {
        // 学生端：截屏分享的消息类型
        // 学生发送消息使用
        public const string MSG_TYPE_LIVE_COURSE_SCREENSHOT_STUDENT = "live_course_screenshot_student";
        public const string MSG_TYPE_LIVE_COURSE_ANSWERD_STUDENT = "live_course_answered_student";
    }
}
