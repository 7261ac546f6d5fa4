/*
 * Lists the students of an exercise with their rate, status, submit time and per-student test id,
 * all as non-nullable values.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.AnswerCard {
    public class ExerciseStudentEntity : BaseEntity {
        public List<ExerciseStudent> data { get; set; }
    }

    public class ExerciseStudent {
        public string studentCode { get; set; }

        public string studentName { get; set; }

        public double correctRate { get; set; }

        public int status { get; set; }

        /// <summary>
        /// Submit time stays a string here, whereas AnswerCardResultEntity holds a DateTime.
        /// </summary>
        public string submitTime { get; set; }

        public int studentTestId { get; set; }
    }
}
