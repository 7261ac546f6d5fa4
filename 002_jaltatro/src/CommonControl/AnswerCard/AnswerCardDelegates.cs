/*
 * Declares the answer-card work status codes, the two button codes of the naming dialog, and the
 * callback signatures that answer-card controls use to report delete, insert, item-operate,
 * save-name and rename actions.
 */
using jaltatro.Entity.AnswerCard;

namespace jaltatro.CommonControl.AnswerCard
{
    /// <summary>
    /// 答题卡状态
    /// </summary>
    public enum AcWorkStatus : int
    {
        /// <summary>
        /// 未发布
        /// </summary>
        NoPublish = 0,
        /// <summary>
        /// 已发布
        /// </summary>
        Published = 10,
        /// <summary>
        /// 作答中
        /// </summary>
        Answering = 11,
        /// <summary>
        /// 等待中
        /// </summary>
        Waiting = 12,
        /// <summary>
        /// 已完成
        /// </summary>
        Completed = 13,
        /// <summary>
        /// 已完成并公布答案
        /// </summary>
        CompletedPublishAnswer = 14,
        /// <summary>
        /// 停止作答
        /// </summary>
        StopAnswer = 20,
        /// <summary>
        /// 可编辑（未发布）
        /// </summary>
        Active = NoPublish,
        /// <summary>
        /// These names are aliases that share the numeric value of an earlier member, so a
        /// comparison treats EditNotPublish exactly like NoPublish and Active, and
        /// AnsweringIsCompleted exactly like Waiting.
        /// </summary>
        EditNotPublish = NoPublish,
        AnsweringInProgress = Answering,
        AnsweringIsCompleted = Waiting,
        IsCompletedNotPublish = Completed,
        PublishCompleted = CompletedPublishAnswer
    }

    /// <summary>
    /// 作业命名框的按钮
    /// </summary>
    public enum OnAcWorkSaveTestNameParm : int
    {
        Cancel = 0,
        Ok = 1
    }

    public delegate void DeleteQuestionClickHandler(AnswerCardStructureEntity question);

    public delegate void DeleteSubQuestionClickHandler(AnswerCardQuestionEntity subQues, AnswerCardStructureEntity parent);

    public delegate void OnAcWorkItemOperateClickHandler(AnswerCardWorkEntity work);

    /// <summary>
    /// The button arrives as a plain int, not as OnAcWorkSaveTestNameParm, whose members are Cancel
    /// 0 and Ok 1.
    /// </summary>
    public delegate void OnAcWorkSaveTestNameClickHandler(int type, string testName);

    public delegate void OnInsertQuestionClickHandler(AnswerCardStructureEntity newQuestion);

    /// <summary>
    /// This is the only handler here that returns a value, a bool, to whoever raises it.
    /// </summary>
    public delegate bool OnTestNameChangedHandler(AnswerCardWorkEntity testWork, string newName);
}
