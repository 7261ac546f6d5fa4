/*
 * Converts between QuestionType values, four-letter type codes and Chinese display names. Each of
 * the five handled types has exactly one code and one name. Any other value maps to an empty
 * string in both directions outward, while unknown codes fall back to Choose. As a result, a round
 * trip through GetTypeCode and GetQuestionTypeFromCode returns the same value only for those five
 * types.
 */
using System;

namespace jaltatro.CommonControl.Question
{
    public class QuestionTypeEnumHelper
    {
        /// <summary>
        /// 获取题目类型字符串
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetTypeCode(QuestionType type)
        {
            // For a type outside the five cases, the result is an empty string, which
            // GetQuestionTypeFromCode would turn back into Choose.
            switch (type)
            {
                case QuestionType.Choose:
                    return "DANX";
                case QuestionType.MultiChoose:
                    return "DUOX";
                case QuestionType.Fill:
                    return "KGTK";
                case QuestionType.Judge:
                    return "PAND";
                case QuestionType.Custom:
                    return "ZHID";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 获取题目类型中文
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetTypeName(QuestionType type)
        {
            // Shares its case list with GetTypeCode, so a type added to one switch needs adding to
            // both.
            switch (type)
            {
                case QuestionType.Choose:
                    return "单选题";
                case QuestionType.MultiChoose:
                    return "多选题";
                case QuestionType.Fill:
                    return "填空题";
                case QuestionType.Judge:
                    return "判断题";
                case QuestionType.Custom:
                    return "自定义选择题";
                default:
                    return "";
            }
        }

        public static QuestionType GetQuestionTypeFromCode(string code) {
            // Upper-casing makes the match case-insensitive, so "danx" also yields Choose; a null
            // code throws before the switch is reached.
            switch (code.ToUpper()) {
                case "DANX":
                    return QuestionType.Choose;
                case "DUOX":
                    return QuestionType.MultiChoose;
                case "KGTK":
                    return QuestionType.Fill;
                case "PAND":
                    return QuestionType.Judge;
                case "ZHID":
                    return QuestionType.Custom;
                default:
                    // Unknown codes, including an empty string, become Choose, so the return value
                    // cannot tell an unknown code apart from a real single-choice code.
                    return QuestionType.Choose;
            }
        }
    }
}
