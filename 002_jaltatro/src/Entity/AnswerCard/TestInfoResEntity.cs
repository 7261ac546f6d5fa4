/*
 * Describes the response to creating an exercise (a code, a message and the new test's code and
 * id) and the response listing exercises with their counts and audit fields.
 */
using System.Collections.Generic;
using jaltatro.CommonControl.AnswerCard;

namespace jaltatro.Entity.AnswerCard {
    /// <summary>
    /// Declares code and msg itself rather than deriving from BaseEntity as the list response does.
    /// </summary>
    public class CreateExerciseResEntity {
        public int code { get; set; }

        public string msg { get; set; }

        public Data data { get; set; }
    }

    public class Data {
        public string testCode { get; set; }

        public int testId { get; set; }
    }

    public class ExerciseListEntity : BaseEntity {
        /// <summary>
        /// Starts as an empty list, so a freshly built instance never has a null data.
        /// </summary>
        public List<Datum> data { get; set; } = new List<Datum>();
    }

    public class Datum {
        public string testCode { get; set; }

        public string testName { get; set; }

        public string makeTime { get; set; }

        public float correctRate { get; set; }

        public int questionCount { get; set; }

        public int id { get; set; }

        public int roomId { get; set; }

        public string userCode { get; set; }

        /// <summary>
        /// Status is typed as the AcWorkStatus enum, while most other numeric fields here are plain
        /// ints.
        /// </summary>
        public AcWorkStatus status { get; set; }

        public int flagDelete { get; set; }

        public string creator { get; set; }

        public string createTime { get; set; }

        public string creatorIP { get; set; }

        public string modifier { get; set; }

        public string modifyTime { get; set; }

        public string modifierIP { get; set; }

        public int publishedCopies { get; set; }

        public int submitedCopies { get; set; }
    }
}
