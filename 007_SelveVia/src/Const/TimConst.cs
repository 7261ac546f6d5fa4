/*
 * Status codes for the native IM calls. Zero is success and every failure is a distinct negative
 * number, so one check against TIM_SUCC separates success from all errors.
 */
namespace SelveVia.Const
{
    public class TimConst
    {
        //错误码定义

        /// <summary>
        /// 成功
        /// </summary>
        public const int TIM_SUCC = 0;

        /// <summary>
        /// SDK 还没 Init
        /// </summary>
        public const int TIM_ERR_SDKUNINIT = -1;

        /// <summary>
        /// 没登录
        /// </summary>
        public const int TIM_ERR_NOTLOGIN = -2;

        /// <summary>
        /// json 解析错误
        /// </summary>
        public const int TIM_ERR_JSON = -3;


        /// <summary>
        /// 参数错误
        /// </summary>
        public const int TIM_ERR_PARAM = -4;

        /// <summary>
        /// 找不到这个会话
        /// </summary>
        public const int TIM_ERR_CONV = -5;

        /// <summary>
        /// 找不到这个群
        /// </summary>
        public const int TIM_ERR_GROUP = -6;

    }
}
