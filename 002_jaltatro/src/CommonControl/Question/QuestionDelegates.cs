namespace jaltatro.CommonControl.Question
{
    public delegate void OnAddAndSubtractHandler(int Number);

    /// <summary>
    /// 题型
    /// </summary>
    public enum QuestionType : int
    {
        /// <summary>
        /// 单选
        /// </summary>
        Choose = 1,
        /// <summary>
        /// 判断
        /// </summary>
        Judge = 2,
        /// <summary>
        /// 自定义
        /// </summary>
        Custom = 3,
        /// <summary>
        /// 多选
        /// </summary>
        MultiChoose = 4,
        /// <summary>
        /// 填空
        /// </summary>
        Fill = 5
    }
}
