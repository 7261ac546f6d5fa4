/*
 * Holds one answer option's result data for a quiz: its text, its rate, whether it is correct and
 * its submit count. Content, Rate, IsRightAnswer and SubmitCount raise PropertyChanged only when the
 * new value differs, so assigning the same value again leaves bindings untouched. QuestionType never
 * notifies.
 */
using jaltatro.CommonControl.Question;
using System.ComponentModel;

namespace jaltatro.Entity.Question
{
    public class OptionAccuracyEntity : INotifyPropertyChanged
    {
        private string _content = "";

        private double _rate;

        private bool _isRightAnswer;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Content
        {
            get { return _content; }
            set
            {
                var isChange = _content != value;
                _content = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Content"));
                }
            }
        }

        public double Rate
        {
            get { return _rate; }
            set
            {
                // This is an exact double comparison, so any difference, however small, counts as
                // a change and notifies.
                var isChange = _rate != value;
                _rate = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Rate"));
                }
            }
        }

        public bool IsRightAnswer
        {
            get { return _isRightAnswer; }
            set
            {
                // A repeated true or false assignment is silent; only a flip fires IsRightAnswer.
                bool isChange = _isRightAnswer != value;
                this._isRightAnswer = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRightAnswer"));
                }
            }
        }

        private int _submitCount;

        public int SubmitCount
        {
            get { return _submitCount; }
            set
            {
                var isChange = _submitCount != value;
                _submitCount = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SubmitCount"));
                }
            }
        }

        /// <summary>
        /// 题型枚举，客观题只有单选和多选
        /// </summary>
        public QuestionType QuestionType { get; set; } = QuestionType.Choose;
        /// <summary>
        /// The argument overrides the Choose default from the property initializer, so each
        /// instance carries the type it was created with.
        /// </summary>
        public OptionAccuracyEntity(QuestionType quesType)
        {
            this.QuestionType = quesType;
        }

    }
}
