/*
 * Pairs a QuestionType value with its display name.
 */
using jaltatro.CommonControl.Question;

namespace jaltatro.Entity.AnswerCard {
    public class QuestionTypeEntity {
        public QuestionType QuestionType { get; set; }

        public string TypeName { get; set; }
    }
}
