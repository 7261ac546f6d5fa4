/*
 * Holds one question's answer: its doubtCode, whether it has been submitted, and the answer images
 * saved locally, a list that starts empty.
 */
using System.Collections.Generic;

namespace AnswerQuestion.Entity
{
    /// <summary>
    /// 一个问题的答案：画好的图片，是否已提交
    /// </summary>
    public class AnswerEntity
    {
        public string doubtCode { get; set; }

        public bool isSave { get; set; }

        public List<LocalImg> attachmentList { get; set; } = new List<LocalImg>();
    }
}
