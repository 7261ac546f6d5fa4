/*
 * Event data that carries answer values and a question type as strings to change handlers.
 */
using System;

namespace AnswerQuestion
{
    public class OnStartChangeEventArgs:EventArgs
    {
        /// <summary>
        /// Each answer value starts as the string 0, so handlers never see null.
        /// </summary>
        public string AnswerHand { set; get; } = "0";
        public string AnswerWidth { set; get; } = "0";
        public string AnswerHeight { set; get; } = "0";
        public string AnswerPx { set; get; } = "0";
        public string AnswerPy { set; get; } = "0";
    }
    public class OnTypeChangeEventArgs : EventArgs
    {
        public string Type { set; get; } = "";
    }
}
