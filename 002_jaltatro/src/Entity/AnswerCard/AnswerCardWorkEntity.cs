/*
 * Most setters store the value and raise PropertyChanged under the property's own name only when
 * the value really changes, so a bound view gets no repeated notices. CanEdit and UnsubmitCount
 * are worked out when read: CanEdit from the work status, and UnsubmitCount from the published and
 * submitted counts. Equals, GetHashCode and both operators compare Id alone, so they give the same
 * answer in sets, dictionaries and lookups.
 */
using jaltatro.CommonControl.AnswerCard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace jaltatro.Entity.AnswerCard
{
    public class AnswerCardWorkEntity : INotifyPropertyChanged,IEquatable<AnswerCardWorkEntity>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private AcWorkStatus workStatus;
        private string workName = "";
        private bool canEdit = true;
        private int roomId;
        private int questionCount;
        private int submitCount;
        private int publishedCopies;
        private int unsubmitCount;
        private double rightRatePencent;
        private int waitTime = 15;
        /// <summary>
        /// Starts as an empty collection, so QuestionList is not null unless a caller assigns null.
        /// </summary>
        private ObservableCollection<AnswerCardStructureEntity> questionList = new ObservableCollection<AnswerCardStructureEntity>();

        /// <summary>
        /// Id and TestCode raise no change notice, so a bound view does not see later assignments
        /// to them.
        /// </summary>
        public int Id { get; set; }
        public string TestCode { get; set; }
        /// <summary>
        /// Also raises a notice for CanEdit, because the CanEdit getter reads WorkStatus and a
        /// bound view would otherwise keep the old value after a status change.
        /// </summary>
        public AcWorkStatus WorkStatus { get => workStatus; set { var isChange = workStatus != value; workStatus = value; if (isChange) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WorkStatus")); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanEdit")); } } }
        public string WorkName { get => workName; set { var isChange = workName != value; workName = value; if (isChange) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WorkName")); } } }
        /// <summary>
        /// Reads false whenever the status is not Active, whatever the stored flag holds. Setting
        /// it while inactive only stores the flag, and the flag shows once the status becomes
        /// Active.
        /// </summary>
        public bool CanEdit { get => WorkStatus == AcWorkStatus.Active ? canEdit : false; set { var isChange = canEdit != value; canEdit = value; if (isChange) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanEdit")); } } }
        /// <summary>
        /// Unlike the other setters, this one raises a notice on every assignment, even when the
        /// value is the same.
        /// </summary>
        public int RoomId { get => roomId; set { roomId = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomId")); } }
        public int QuestionCount { get => questionCount; set { var isChange = questionCount != value; questionCount = value; if (isChange) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("QuestionCount")); } } }
        public int SubmitCount
        {
            get => submitCount;
            set
            {
                var isChange = submitCount != value;
                submitCount = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SubmitCount"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnsubmitCount"));
                }
            }
        }
        public int PublishedCopies
        {
            get => publishedCopies;
            set
            {
                var isChange = publishedCopies != value;
                publishedCopies = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PublishedCopies"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnsubmitCount"));
                }
            }
        }
        public int UnsubmitCount
        {
            get
            {
                try
                {
                    // Worked out again on every read, written back to the field and kept at zero
                    // or above. For example, 30 published and 25 submitted gives 5, while 20
                    // published and 25 submitted gives 0, not -5.
                    unsubmitCount = publishedCopies - submitCount > 0 ? publishedCopies - submitCount : 0;
                    return unsubmitCount;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            // The next read replaces a value set here with one worked out from the two counts.
            set { var isChange = unsubmitCount != value; unsubmitCount = value; if (isChange) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnsubmitCount")); } }
        }
        public double RightRatePencent
        {
            get => rightRatePencent;
            set
            {
                var isChange = rightRatePencent != value;
                rightRatePencent = value;
                if (isChange)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RightRatePencent"));
                }
            }
        }
        public int WaitTime { get => waitTime; set { var isChange = waitTime != value; waitTime = value; if (isChange) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WaitTime")); } } }
        /// <summary>
        /// Only replacing the whole collection raises this notice; adding or removing questions is
        /// reported by the collection itself.
        /// </summary>
        public ObservableCollection<AnswerCardStructureEntity> QuestionList { get => questionList; set { var isChange = questionList != value; questionList = value; if (isChange) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("QuestionList")); } } }

        public override bool Equals(object obj)
        {
            return Equals(obj as AnswerCardWorkEntity);
        }

        public bool Equals(AnswerCardWorkEntity other)
        {
            // Compares Id only, so two instances with the same Id are equal even if their names or
            // counts differ.
            return other != null && Id == other.Id;
        }

        public override int GetHashCode()
        {
            // Depends only on Id, like Equals, so equal works always give equal hash codes.
            return 2108858624 + Id.GetHashCode();
        }

        public static bool operator ==(AnswerCardWorkEntity entity1, AnswerCardWorkEntity entity2)
        {
            // The default comparer handles null on either side: two nulls are equal and one null
            // is not. Otherwise it calls Equals(AnswerCardWorkEntity). Its own null checks do not
            // call this operator, so the call does not loop back here.
            return EqualityComparer<AnswerCardWorkEntity>.Default.Equals(entity1, entity2);
        }

        public static bool operator !=(AnswerCardWorkEntity entity1, AnswerCardWorkEntity entity2)
        {
            return !(entity1 == entity2);
        }
    }
}
