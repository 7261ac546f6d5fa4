/*
 * Request bodies for submitting answers: PostQuestionEntity sends a list of answers for one
 * question set, and PostAnswerVo wraps a single answer.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.Question
{
    public class PostQuestionEntity
    {
        public string questionsetCode { get; set; }
        public List<PostAnswerList> answerList { get; set; } = new List<PostAnswerList>();
    }

    public class PostAnswerVo
    {
        /// <summary>
        /// Despite its name, this holds one PostAnswerList, not a list.
        /// </summary>
        public PostAnswerList answerList { get; set; } = new PostAnswerList();
    }

    public class PostAnswerList
    {
        public string answer { get; set; }
        public string questionCode { get; set; }
        public string resCode { get; set; }
        public int durationMS { get; set; }
        public int flagRight { get; set; }
        /// <summary>
        /// 不为空则判错
        /// </summary>
        public string blankRightText { get; set; }
    }
}
