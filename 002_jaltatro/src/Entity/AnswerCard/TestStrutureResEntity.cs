/*
 * Describes a response with a success flag and a list of saved tests. Each TestInfo holds
 * placement ids and a QuestionInfo, whose lstEditQuestion lists sub-questions. Several ids that
 * are nullable ints in SubQuestionEdit are strings here, and options come as index/content objects
 * rather than one string. Lists start empty, so a new instance has no null collections.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.AnswerCard {
    /// <summary>
    /// Reports success as a bool instead of using the BaseEntity envelope the other responses
    /// share.
    /// </summary>
    public class TestInfoResEntity {
        public bool success { get; set; }

        public List<TestInfo> data { get; set; }
    }

    public class TestInfo {
        public string bizCode0 { get; set; }

        public int exerciseId { get; set; }

        public int testQuestionId { get; set; }

        public string testStructureCode { get; set; }

        public int testStructureId { get; set; }

        public QuestionInfo questionInfo { get; set; }

        public string questionCode { get; set; }
    }

    public class QuestionInfo {
        /// <summary>
        /// Sub-questions of the saved question, starting empty.
        /// </summary>
        public List<LstEditQuestion> lstEditQuestion { get; set; } = new List<LstEditQuestion>();

        public string questionCode { get; set; }

        /// <summary>
        /// Difficulty is a string here, while QuestionEdit and ExerciseQuestionContent hold it as a
        /// nullable int.
        /// </summary>
        public string difficultyCode { get; set; }

        public string typeCode { get; set; }

        public string preTextId { get; set; }

        public string preTextContent { get; set; }

        public string shareLevel { get; set; }

        public int contentId { get; set; }

        public int contentWithAnswerId { get; set; }

        public string canRandomInQuestion { get; set; }

        public string questionSysVersion { get; set; }

        public int status { get; set; }

        public string questionTypeSubject { get; set; }
    }

    public class LstEditQuestion {
        /// <summary>
        /// Options arrive already split into index/content pairs, the same shape as OptionEditInfo.
        /// SubQuestionEdit instead keeps optionTextContent as a single string.
        /// </summary>
        public List<OptionTextContent> optionTextContent { get; set; } = new List<OptionTextContent>();

        public int id { get; set; }

        public string typeAtomCode { get; set; }

        public string preTextId { get; set; }

        public int optionTextId { get; set; }

        public string bodyTextId { get; set; }

        public string bodyTextContent { get; set; }

        public int flagSysEvaluate { get; set; }

        public int blankNum { get; set; }

        public string answerTextId { get; set; }

        public string answerTextContent { get; set; }

        public string analysisTextId { get; set; }

        public string analysisTextContent { get; set; }

        /// <summary>
        /// operateType is a string here, while SubQuestionEdit holds it as a nullable int.
        /// </summary>
        public string operateType { get; set; }

        public string questionDetailSysVersion { get; set; }

        public int groupOrder { get; set; }

        public int orderInGroup { get; set; }

        public string isAnswerShowRichText { get; set; }
    }

    public class OptionTextContent {
        public int index { get; set; }

        public string content { get; set; }
    }
}
