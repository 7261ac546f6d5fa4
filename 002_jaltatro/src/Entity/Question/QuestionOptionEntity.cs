/*
 * Represents one editable answer option of a quiz question: its text, its position, whether it is
 * a correct answer, and the question type fixed at construction. Content and IsRightAnswer notify
 * bound views only on an actual change. Index and QuestionType are plain properties that raise no
 * notification.
 */
using jaltatro.CommonControl.Question;
using System.ComponentModel;

namespace jaltatro.Entity.Question
{
    public class QuestionOptionEntity : INotifyPropertyChanged
    {
        private string _content = "";
        private bool _isRightAnswer;

        public event PropertyChangedEventHandler PropertyChanged;

        public QuestionType QuestionType { get; set; }

        public QuestionOptionEntity(QuestionType quesType)
        {
            this.QuestionType = quesType;
        }

        public int Index { get; set; }

        public string Content
        {
            get { return _content; }
            set
            {
                // Because the values are compared before storing, assigning the same text twice
                // fires PropertyChanged only once.
                var isChange = _content != value;
                _content = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Content"));
                }
            }
        }

        public bool IsRightAnswer
        {
            get { return _isRightAnswer; }
            set
            {
                // The field is stored whether or not it changed, but the event goes out only for a
                // real flip.
                bool isChange = _isRightAnswer != value;
                this._isRightAnswer = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRightAnswer"));
                }
            }
        }

    }
}
