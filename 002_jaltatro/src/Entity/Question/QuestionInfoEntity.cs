/*
 * Shapes for a question being shown or edited: QuestionInfoEntity carries type, timing, options
 * and a QuestionDetails. QuestionDetails in turn holds status flags, a list of Lsteditquestion
 * rows and a Completedetail.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.Question {
    public class QuestionInfoEntity {
        public string questionType { get; set; }
        public int answerTime { get; set; }
        public List<QuestionOptionEntity> optionList { get; set; }
        /// <summary>
        /// A bool here, whereas QuestionData carries flagShowAnswer as an int.
        /// </summary>
        public bool flagShowAnswer { get; set; }

        public string desc { get; set; }
        /// <summary>
        /// This is a public field, not a property, so serializers that bind only properties by
        /// default, such as System.Text.Json, skip it. It starts as an empty QuestionDetails.
        /// </summary>
        public QuestionDetails QuestionDetails = new QuestionDetails();
    }

    public class QuestionEntity {
    }


    public class QuestionDetails
    {
        public string questionCode { get; set; }
        public string typeCode { get; set; }
        public string preTextId { get; set; }
        public string preTextContent { get; set; }
        public string contentId { get; set; }
        public string contentWithAnswerId { get; set; }

        public int status { get; set; }
        public bool isCompleted { get; set; }
        public bool isEmpty { get; set; }
        public List<Lsteditquestion> lstEditQuestion { get; set; } = new List<Lsteditquestion>();
        public Completedetail completeDetail { get; set; } = new Completedetail();
    }      
        
   

    public class Lsteditquestion
    {
        public string id { get; set; }
        public string typeAtomCode { get; set; }
        public int blankNum { get; set; }
        public string bodyTextId { get; set; }
        public string optionTextId { get; set; }
        public string answerTextId { get; set; }
        public string analysisTextId { get; set; }
        public string bodyTextContent { get; set; }
        public string optionTextContent { get; set; }
        public string answerTextContent { get; set; }
        /// <summary>
        /// Typed as object, so it accepts any value, unlike the string-typed sibling members.
        /// </summary>
        public object analysisTextContent { get; set; }
        /// <summary>
        /// These three start at 1, not 0.
        /// </summary>
        public int operateType { get; set; } = 1;
        public int groupOrder { get; set; } = 1;
        public int orderInGroup { get; set; } = 1;
    }

    public class OptionTextContent
    {
        public int index { get; set; }
        public string content { get; set; }
    }

    public class AnswerTextContent
    {
        /// <summary>
        /// Also a field rather than a property, and it starts as an empty list.
        /// </summary>
        public List<int> answer = new List<int>();
    }

    public class Completedetail
    {
        public bool flagStem { get; set; }
        public bool flagOptions { get; set; }
        /// <summary>
        /// These two default to true, while flagStem and flagOptions default to false.
        /// </summary>
        public bool flagQuesScore { get; set; } = true;
        public bool flagRightAnswer { get; set; } = true;
    }
}
