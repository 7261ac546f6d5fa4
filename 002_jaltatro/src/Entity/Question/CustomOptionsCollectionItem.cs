/*
 * Wraps a list of quiz answer options and shows them as one slash-joined display string.
 * PropertyChanged for that string is raised whenever the list is replaced or RefreshText is
 * called.
 */
using jaltatro.CommonControl.Question;
using System.Collections.Generic;
using System.ComponentModel;

namespace jaltatro.Entity.Question
{
    public class CustomOptionsCollectionItem : INotifyPropertyChanged
    {
        private List<QuestionOptionEntity> _OptionList;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<QuestionOptionEntity> OptionList
        {
            get { return _OptionList; }
            set
            {
                _OptionList = value;
                // Announces OptionsText rather than OptionList. Edits to items inside the same
                // list raise nothing until RefreshText is called.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OptionsText"));
            }
        }

        public string OptionsText
        {
            get
            {
                if (OptionList == null || OptionList.Count == 0)
                {
                    return "";
                }
                // For options with contents A, B and C this yields "A/B/C".
                var arr = OptionList.ConvertAll((QuestionOptionEntity op) => op.Content);
                return string.Join("/", arr);
            }
        }

        public void RefreshText()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OptionsText"));
        }
    }
}
