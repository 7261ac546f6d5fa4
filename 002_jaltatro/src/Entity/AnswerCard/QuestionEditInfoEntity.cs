/*
 * Defines the payload for editing questions. Each entry pairs where a question sits in a test
 * (TestEditInfo) with its content (QuestionEdit), whose lstEditQuestion holds the sub-questions.
 * The small option and answer classes at the end are the shapes that AnswerCardQuestionEntity
 * serializes in GetOptionsJson and GetAnswerJson. Lists start empty so items can be added without
 * null checks.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.AnswerCard {
    public class QuestionEditInfoEntity {
        public List<QuestionEditInfo> questionEditInfoList { get; set; } = new List<QuestionEditInfo>();
    }

    public class QuestionEditInfo {
        public TestEditInfo testInfo { get; set; }

        public QuestionEdit questionEdit { get; set; }
    }

    public class TestEditInfo {
        public int? exerciseId { get; set; }

        public string typeDesc { get; set; } = "";

        public string testStructureCode { get; set; } = "";

        public string questionTypeSubject { get; set; }

        public string questionTypeSubjectName { get; set; }

        public string questionTypeSubjectOrg { get; set; }
        
        public string questionTypeSubjectOrgName { get; set; }

        public int? testStructureId { get; set; }

        public int? testStructureSysVersion { get; set; }

        public int? testQuestionId { get; set; }

        public int? testQuestionSysVersion { get; set; }

        public float? score { get; set; }
    }

    public class QuestionEdit {
        /// <summary>
        /// A new question starts with difficulty 50 unless the caller sets another value.
        /// </summary>
        public int? difficultyCode { get; set; } = 50;

        /// <summary>
        /// Sub-questions of this question; ExerciseQuestionContent uses the same element type.
        /// </summary>
        public List<SubQuestionEdit> lstEditQuestion { get; set; } = new List<SubQuestionEdit>();

        public int? exerciseId { get; set; }

        public string questionCode { get; set; }

        public string typeCode { get; set; }

        public int? preTextId { get; set; }

        public string preTextContent { get; set; }

        public bool isCompleted { get; set; }

        public int status { get; set; }

        public string questionTypeSubject { get; set; }

        public string questionTypeSubjectOrg { get; set; }

        public float? questionSource { get; set; }
        
        public float? currQuesScore { get; set; } //当前题目小题总和课堂分数
    }

    public class SubQuestionEdit {
        public int? operateType { get; set; } = 1;

        public string questionDetailSysVersion { get; set; } = "";

        public int? id { get; set; }

        public string typeAtomCode { get; set; }

        public int? groupOrder { get; set; }

        public int? orderInGroup { get; set; }

        public int? bodyTextId { get; set; }

        /// <summary>
        /// Body, option, answer and analysis each pair a text id with a content string. The content
        /// is plain text, not a structured list; LstEditQuestion in TestStrutureResEntity.cs holds
        /// options as objects instead.
        /// </summary>
        public string bodyTextContent { get; set; }

        public int? optionTextId { get; set; }

        public string optionTextContent { get; set; }

        public int? answerTextId { get; set; }

        public string answerTextContent { get; set; }

        public int? analysisTextId { get; set; }

        public string analysisTextContent { get; set; }

        public int? flagSysEvaluate { get; set; } = 1;

        /// <summary>
        /// Nullable here, while AnswerCardQuestionEntity keeps blankNum as a plain int field.
        /// </summary>
        public int? blankNum { get; set; } = 0;
    }

    /// <summary>
    /// One option as written by GetOptionsJson: its position index and display content.
    /// </summary>
    public class OptionEditInfo {
        public int index { get; set; }

        public string content { get; set; }
    }

    /// <summary>
    /// Indices of the right options; it starts null, and GetAnswerJson always assigns it before
    /// serializing.
    /// </summary>
    public class RightAnswerOptionEditInfo {
        public List<int> answer { get; set; }
    }

    /// <summary>
    /// One entry per blank; starts empty so GetAnswerJson can Add to it directly.
    /// </summary>
    public class RightAnswerFillEditInfo {
        public List<FillAnswerEditInfo> answer { get; set; } = new List<FillAnswerEditInfo>();
    }

    public class FillAnswerEditInfo {
        public int index { get; set; }

        /// <summary>
        /// Accepted answers for one blank, filled from Content split on ';'.
        /// </summary>
        public List<string> answer { get; set; } = new List<string>();
    }
}
