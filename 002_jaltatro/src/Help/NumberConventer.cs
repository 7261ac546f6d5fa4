/*
 * Spells integers as Chinese numerals up to 999 and returns larger numbers as plain digits.
 */
namespace jaltatro.Help
{
    public class NumberConventer
    {
        private static readonly string[] DIGITS = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };

        /// <summary>
        /// 数字转中文，如 12 → 十二，105 → 一百零五
        /// </summary>
        public static string NumberToChinese(int number)
        {
            if (number < 10) return number < 0 ? "负" + NumberToChinese(-number) : DIGITS[number];
            if (number < 20) return "十" + (number % 10 == 0 ? "" : DIGITS[number % 10]);
            if (number < 100) return DIGITS[number / 10] + "十" + (number % 10 == 0 ? "" : DIGITS[number % 10]);
            // Teens after a hundred gain 一: 115 gives 一百 plus 一 plus 十五, that is 一百一十五, and 105
            // gives 一百零五.
            if (number < 1000) return DIGITS[number / 100] + "百" + (number % 100 == 0 ? "" : (number % 100 < 10 ? "零" + DIGITS[number % 100] : (number % 100 < 20 ? "一" : "") + NumberToChinese(number % 100)));
            return number.ToString();
        }
    }
}
