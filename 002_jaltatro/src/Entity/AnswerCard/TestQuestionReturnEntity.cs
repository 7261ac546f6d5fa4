/*
 * Describes the response to saving questions. Each item carries the test info and question info as
 * strings, plus the question code.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.AnswerCard {
    public class SaveQuestionReturnEntity : BaseEntity {
        public List<SaveQuestionReturnData> data { get; set; }
    }

    public class SaveQuestionReturnData {
        public string testInfo { get; set; }

        public string questionInfo { get; set; }

        public string questionCode { get; set; }
    }
}
