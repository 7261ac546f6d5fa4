/*
 * Describes the response for an exercise's question list, nested from the test header through
 * chapters and structures to individual questions. Each ExerciseQuestionEntity carries its full
 * content as a JSON string, contentWithAnswer. QuestionContent parses that string on demand into
 * ExerciseQuestionContent. ChapterResponseEntity returns the structure list directly, without the
 * test header or chapters.
 */
using System.Collections.Generic;
using jaltatro.Common;

namespace jaltatro.Entity.AnswerCard {
    /// <summary>
    /// The payload sits in data; the rest of the envelope comes from BaseEntity.
    /// </summary>
    public class ExerciseQuestionListResponseEntity : BaseEntity {
        public ExerciseQuestionListResponseData data { get; set; }
    }

    public class ExerciseQuestionListResponseData {
        public string testCode { get; set; }

        public string testName { get; set; }

        public string makeTime { get; set; }

        public float correctRate { get; set; }

        public int? questionCount { get; set; }

        /// <summary>
        /// Each chapter only wraps a list of structures, so a question is reached through
        /// data.chapterList[i].testStructureList[j].testQuestionList[k].
        /// </summary>
        public List<ChapterEntity> chapterList { get; set; }

        public int? id { get; set; }

        public int? roomId { get; set; }

        public string userCode { get; set; }

        public int? status { get; set; }

        public int? flagDelete { get; set; }

        public string publishTime { get; set; }

        public int? publishedCopies { get; set; }

        public int? submitedCopies { get; set; }
    }

    public class ChapterEntity {
        public List<TestStructureEntity> testStructureList { get; set; }
    }

    public class ChapterResponseEntity : BaseEntity {
        public List<TestStructureEntity> data { get; set; }
    }

    public class TestStructureEntity {
        public int? testStructureId { get; set; }

        public int? testId { get; set; }

        public string testCode { get; set; }

        public string testStructureCode { get; set; }

        public int? testStructureSysVersion { get; set; }

        public int? orderInTest { get; set; }

        /// <summary>
        /// Question type arrives here as a string, unlike the QuestionType enum used by the
        /// answer-card entities; nothing in these classes converts between them.
        /// </summary>
        public string questionType { get; set; }

        public string questionTypeName { get; set; }

        public List<ExerciseQuestionEntity> testQuestionList { get; set; }

        public int? flagDelete { get; set; }
    }

    public class ExerciseQuestionEntity {
        /// <summary>
        /// Cache for the parsed contentWithAnswer, filled on the first successful read of
        /// QuestionContent.
        /// </summary>
        private ExerciseQuestionContent _questionContent;

        public int? testQuestionId { get; set; }

        public string questionType { get; set; }

        public string questionTypeName { get; set; }

        public int? testId { get; set; }

        public string testCode { get; set; }

        public int? testStructureId { get; set; }

        public string testStructureCode { get; set; }

        public int? questionId { get; set; }

        public string questionCode { get; set; }

        public int? orderInTest { get; set; }

        public int? orderInType { get; set; }

        public int? contentId { get; set; }

        public int? contentWithAnswerId { get; set; }

        public string contentWithAnswer { get; set; }

        public int? flagSysEvaluate { get; set; }

        public string makeTime { get; set; }

        public string makerCode { get; set; }

        public int? status { get; set; }

        public int? flagDelete { get; set; }

        public int? testQuestionSysVersion { get; set; }

        public float? score { get; set; }

        public float? correctRate { get; set; }

        /// <summary>
        /// Parses lazily and keeps the result. Once cached, later changes to contentWithAnswer are
        /// not seen. An empty string, or a parse that throws or yields null, leaves the cache
        /// unset, so the next read tries again. A thrown exception is swallowed and reported as
        /// null.
        /// </summary>
        public ExerciseQuestionContent QuestionContent {
            get {
                try {
                    if (_questionContent == null && !string.IsNullOrEmpty(contentWithAnswer)) {
                        _questionContent = JsonHelper.ToObject<ExerciseQuestionContent>(contentWithAnswer);
                    }

                    return _questionContent;
                } catch (System.Exception) {
                    return null;
                }
            }
        }
    }

    public class ExerciseQuestionContent {
        public string questionCode { get; set; }

        public int? difficultyCode { get; set; }

        public string typeCode { get; set; }

        public int? preTextId { get; set; }

        public string preTextContent { get; set; }

        public string shareLevel { get; set; }

        public int? contentId { get; set; }

        public int? contentWithAnswerId { get; set; }

        public int? canRandomInQuestion { get; set; }

        public string questionSysVersion { get; set; }

        public int? status { get; set; }

        public string questionTypeSubject { get; set; }

        /// <summary>
        /// Uses the same SubQuestionEdit type as QuestionEdit, so parsed content can be handed to
        /// the editing payload in the same shape.
        /// </summary>
        public List<SubQuestionEdit> lstEditQuestion { get; set; }
    }
}
