/*
 * Groups the questions of one answer-card section under a name, score and structure ids. The
 * section counts as complete only when it has at least one question and each question's own
 * IsCompleted returns true.
 */
using System.Collections.ObjectModel;
using System.Linq;
using jaltatro.CommonControl.Question;

namespace jaltatro.Entity.AnswerCard {
    public class AnswerCardStructureEntity {
        public string Name { get; set; } = "";

        public ObservableCollection<AnswerCardQuestionEntity> SubQuestionList { get; set; } =
            new ObservableCollection<AnswerCardQuestionEntity>();

        public float Score { get; set; }

        public int? TestStructureId { get; set; }

        public string TestStructureCode { get; set; }

        public int? TestStructureSysVersion { get; set; }

        public QuestionType QuestionType { get; set; } = QuestionType.Choose;

        /// <summary>
        /// An empty or null question list gives false, so an empty section never counts as
        /// finished.
        /// </summary>
        public bool IsCompleted() {
            if (SubQuestionList != null && SubQuestionList.Count > 0) {
                return SubQuestionList.All(sub => sub.IsCompleted());
            } else {
                return false;
            }
        }
    }
}
