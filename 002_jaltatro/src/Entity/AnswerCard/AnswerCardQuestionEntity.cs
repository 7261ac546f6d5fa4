/*
 * Holds one question on an answer card and turns its options into JSON strings for the editing
 * payloads. GetOptionsJson and GetAnswerJson both read OptionList and choose their output by
 * QuestionType. Choice and judge types give option and right-answer index lists, and fill type
 * gives accepted answers per blank. IsCompleted checks the same list, and
 * AnswerCardStructureEntity.IsCompleted calls it for every question in a section. Parent points
 * back to that owning section.
 */
using System.Collections.Generic;
using System.Linq;
using jaltatro.Common;
using jaltatro.CommonControl.Question;
using jaltatro.Entity.Question;

namespace jaltatro.Entity.AnswerCard {
    public class AnswerCardQuestionEntity {
        public int blankNum;
        public float Score { get; set; }

        public AnswerCardStructureEntity Parent { get; set; }

        public double Rate { get; set; }

        public int? QuestionId { get; set; }

        public string QuestionCode { get; set; }

        public int? TestQuestionSysVersion { get; set; }

        public int? OptionTextId { get; set; }

        public int? AnswerTextId { get; set; }

        public QuestionType QuestionType { get; set; } = QuestionType.Choose;

        public List<QuestionOptionEntity> OptionList { get; set; } = new List<QuestionOptionEntity>();

        public string AnswerTextContent { get; set; }

        /// <summary>
        /// Only choice, multi-choice and judge questions produce JSON; other types, or a choice
        /// question with no options, return null. Each option keeps its own Index, so gaps or
        /// reordering in OptionList carry straight into the output.
        /// </summary>
        public string GetOptionsJson() {
            if (QuestionType == QuestionType.Choose || QuestionType == QuestionType.MultiChoose ||
                QuestionType == QuestionType.Judge) {
                if (OptionList.Count == 0) {
                    return null;
                }

                List<OptionEditInfo> options = new List<OptionEditInfo>();
                foreach (QuestionOptionEntity entity in OptionList) {
                    OptionEditInfo info = new OptionEditInfo {
                        index = entity.Index,
                        content = entity.Content
                    };

                    options.Add(info);
                }

                return JsonHelper.ToJson(options);
            } else {
                return null;
            }
        }

        public string GetAnswerJson() {
            if (QuestionType == QuestionType.Choose || QuestionType == QuestionType.MultiChoose ||
                QuestionType == QuestionType.Judge) {
                // Collects the Index of every option flagged IsRightAnswer. For example, four
                // options with indices 0 to 3 where 1 and 3 are right give answer [1, 3]. With no
                // right option the list is empty but still serialized, so the result is not null.
                List<int> indexs = OptionList.FindAll(o => o.IsRightAnswer).ConvertAll(op => op.Index);
                RightAnswerOptionEditInfo vm = new RightAnswerOptionEditInfo();
                vm.answer = indexs;
                return JsonHelper.ToJson(vm);
            } else if (QuestionType == QuestionType.Fill) {
                RightAnswerFillEditInfo fillVm = new RightAnswerFillEditInfo();
                foreach (QuestionOptionEntity entity in OptionList) {
                    FillAnswerEditInfo answer = new FillAnswerEditInfo();
                    answer.index = entity.Index;
                    // Each fill option is one blank, and its Content holds the accepted answers
                    // separated by ';'. For example, "red;Red" becomes ["red", "Red"], and an
                    // empty Content becomes a single empty string.
                    string[] strs = entity.Content.Split(';');
                    answer.answer.AddRange(strs);
                    fillVm.answer.Add(answer);
                }

                return JsonHelper.ToJson(fillVm);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Returns false for a null or empty option list. Choice-like types need at least one
        /// option marked right, and fill questions need every blank to have non-empty content. Any
        /// other type counts as complete once it has an option.
        /// </summary>
        public bool IsCompleted() {
            if (OptionList == null || OptionList.Count == 0) {
                return false;
            }

            if (QuestionType == QuestionType.Choose || QuestionType == QuestionType.MultiChoose ||
                QuestionType == QuestionType.Judge) {
                bool o = OptionList.Any(o1 => o1.IsRightAnswer);
                return o;
            }

            if (QuestionType == QuestionType.Fill) {
                return OptionList.All(o => !string.IsNullOrEmpty(o.Content));
            }

            return true;
        }
    }
}
