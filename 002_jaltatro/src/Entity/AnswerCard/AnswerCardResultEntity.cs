/*
 * Holds one student's submission row and formats its submit time and right rate as display text,
 * with empty text when a value is missing.
 */
using System;

namespace jaltatro.Entity.AnswerCard {
    public class AnswerCardResultEntity {
        public string StudentName { get; set; }

        public string OrgName { get; set; }

        public string ClassName { get; set; }

        public DateTime? SubmitTime { get; set; }

        public String SubmitTimeText {
            get {
                if (!SubmitTime.HasValue) {
                    return "";
                }

                return SubmitTime.Value.ToString("yyyy-MM-dd HH:mm");
            }
        }

        public double? RightRate { get; set; }

        public string RightRateText {
            get {
                if (!RightRate.HasValue) {
                    return "";
                }

                // RightRate is a fraction; it is scaled by 100 and floored, not rounded. For
                // example, 0.876 becomes 87.6, then 87, and the text is "87%".
                return Convert.ToString(Math.Floor((decimal)RightRate.Value * 100)) + "%";
            }
        }

        public bool IsSubmit { get; set; } = true;
    }
}
