/*
 * Deserialization shapes for question-set responses. QuestionRepEntity wraps a status code and
 * QuestionData, which nests set entries, each holding a Questionvo with its detail rows, so one
 * detail is reached as data.questionsetQuestionVos[i].questionVo.questionDetailVos[j].
 * NewQuestionRepEntity carries the same set header but drops flagSendMessage and replaces the
 * nested questions with a flat list of answer strings. The remaining small types describe answer
 * and option payloads.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.Question
{
    public class QuestionRepEntity
    {
        public int code { get; set; }
        /// <summary>
        /// Not initialized, so it is null until assigned or deserialized.
        /// </summary>
        public QuestionData data { get; set; }
    }   
    
    public class QuestionData 
    {
        public int id { get; set; }
        public string userCode { get; set; }
        public string questionsetCode { get; set; }
        public string questionsetType { get; set; }
        public int answerTime { get; set; }
        public int flagShowAnswer { get; set; }
        public string description { get; set; }
        public string gid { get; set; }
        public int pushCount { get; set; }
        public int submitCount { get; set; }
        /// <summary>
        /// Spelled as it stands; under default naming, the key must match this spelling.
        /// </summary>
        public float correcrRate { get; set; }
        public int flagSendMessage { get; set; }

        /// <summary>
        /// Nested collections and objects start empty rather than null, so walking from a set entry
        /// down to its detail rows does not fault on a newly created instance.
        /// </summary>
        public List<Questionsetquestionvo> questionsetQuestionVos { get; set; } = new List<Questionsetquestionvo>();
    }
    
    public class Questionsetquestionvo
    {
        public int id { get; set; }
        public string questionsetCode { get; set; }
        public string questionType { get; set; }
        public string questionCode { get; set; }
        public int dispOrder { get; set; }
        public Questionvo questionVo { get; set; } = new Questionvo();
    }
    
    public class Questionvo
    {
        public string questionCode { get; set; }
        public string questionType { get; set; }
        public int contentId { get; set; }
        public int contentWithAnswerId { get; set; }
        public int status { get; set; }
        public int flagSysEvaluate { get; set; }
        public string makeTime { get; set; }
        public string makerCode { get; set; }

        public List<Questiondetailvo> questionDetailVos { get; set; } = new List<Questiondetailvo>();
    }
    
    public class Questiondetailvo
    {
        public int questionDetailId { get; set; }
        public string questionCode { get; set; }
        public string typeCode { get; set; }
        public string typeAtomCode { get; set; }
        /// <summary>
        /// Options and answers each come as an id plus a text, and the text fields are plain
        /// strings that are not parsed here.
        /// </summary>
        public int optionTextId { get; set; }
        public string optionText { get; set; }
        public int groupOrder { get; set; }
        public int orderInGroup { get; set; }
        public int blankNum { get; set; }
        public int answerTextId { get; set; }
        public string answerText { get; set; }
        public int flagDelete { get; set; }
        public string modifier { get; set; }
        public string modifyTime { get; set; }
        public string modifierIP { get; set; }
    }
    public class NewQuestionRepEntity
    {
        public int code { get; set; }
        public NewQuestionData data { get; set; }
    }

    public class NewQuestionData
    {
        public int id { get; set; }
        public string userCode { get; set; }
        public string questionsetCode { get; set; }
        public string questionsetType { get; set; }
        public int answerTime { get; set; }
        public int flagShowAnswer { get; set; }
        public string description { get; set; }
        public string gid { get; set; }
        public int pushCount { get; set; }
        public int submitCount { get; set; }
        public float correcrRate { get; set; }

        /// <summary>
        /// Answers arrive as strings here, and nothing in this type parses them.
        /// </summary>
        public List<string> answerVos { get; set; } = new List<string>();// // 答案集合 字符串list
    }
    public class AnswerVo
    {
        public string answer { get; set; }// //考生答题的答案，JSON格式
        public string questionCode { get; set; }// //题干编码
        public int durationMS { get; set; }
        public int flagRight { get; set; }//答题是否回答正确,1正确0错误
    }

    public class AnswerDetailVo
    {
        /// <summary>
        /// Unlike AnswerText, this list is not initialized and stays null until set.
        /// </summary>
        public List<int> answer { get; set; }// //用于填空题，其中数字为选项的序号，如果填空题只有一个答案，那么list里只有一个数值
    }
    /// <summary>
    /// Has the same two members as OptionTextContent in the question-info types.
    /// </summary>
    public class OptionText
    {
        public int index { get; set; }
        public string content { get; set; }
    }

    public class AnswerText
    {
        public List<int> answer { get; set; } = new List<int>(); //用于填空题，其中数字为选项的序号，如果填空题只有一个答案，那么list里只有一个数值
    }

}
