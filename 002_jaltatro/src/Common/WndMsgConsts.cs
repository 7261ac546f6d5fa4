/*
 * String prefixes for window messages. They are separated by "::" so they can be chained together.
 */
namespace jaltatro.Common
{
    public class WndMsgConsts
    {
        public const string WND_MSG_HEAD = "JALTATRO::";

        public const string WND_MSG_HEAD_LIVE_ASSIST = "LiveAssist::Main::";

        public const string WND_MSG_MODULE_TEACHER = "Teacher::";

        public const string WND_MSG_MODULE_RECORDER = "Recorder::";


    }
}
