/*
 * Numeric error codes that the server can return, each given a name so callers can compare against
 * it.
 */
namespace jaltatro.Common
{
    public class ServerErrorCodeConsts
    {
        /**
         *  口令码为空或者已过期 异常码
         */
        public const int SERVER_ERROR_CODE_JOIN_CODE_EXPIRE = 100100203;

        /**
         *  port 终端类型不支持异常码
         */
        public const int SERVER_ERROR_CODE_TERMINAL_UNSUPPORTED = 700300010;

        /**
         *  系统时间异常
         */
        public const int SERVER_ERROR_CODE_SYSTEM_TIME_ERROR = 700100003;
    }
}
