namespace SelveVia.Const
{
    public enum TIMConvType
    {
        /// <summary>
        /// 无效对话
        /// </summary>
        kTIMConv_Invalid = 0,
        /// <summary>
        /// 单聊对话
        /// </summary>
        kTIMConv_C2C = 1,
        /// <summary>
        /// 群聊对话
        /// </summary>
        kTIMConv_Group = 2,
        /// <summary>
        /// 系统通知对话
        /// </summary>
        kTIMConv_System = 3,
    }
}
