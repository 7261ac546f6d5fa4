namespace SelveVia.Const
{
    public enum TIMElemType
    {
        /// <summary>
        /// 无效元素
        /// </summary>
        kTIMElem_Invalid = -1,
        /// <summary>
        /// 自定义消息（custom_elem_data 为 CustomElemDataEntity）
        /// </summary>
        kTIMElem_Custom = 3,
    }
}
