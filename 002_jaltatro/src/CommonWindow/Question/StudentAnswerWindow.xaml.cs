/*
 * Shows a pushed question to the student, collects the chosen options and reports them through
 * StudentSubMitClick. The constructor maps the question's type code to a QuestionType. On Loaded,
 * InitQuestionContent fills the bound properties and option collections. When an answer time is
 * given, a one-second DispatcherTimer counts down and submits automatically at zero. The student's
 * ticks live in the IsRightAnswer flag of copied options, while the real right answers come from
 * the original option list. DoSubmit ends answering, then reveals the right answer or closes, and
 * IsInAnswer with isRealClose decides whether Closing asks first.
 */
using jaltatro.CommonControl.Question;
using jaltatro.Entity.Question;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace jaltatro.CommonWindow.Question
{
    /// <summary>
    /// 学生端-答案呈现页面
    /// </summary>
    public partial class StudentAnswerWindow : Window
    {
        /// <summary>
        /// 在答题中依赖属性
        /// </summary>
        public static readonly DependencyProperty IsInAnswerProperty = DependencyProperty.Register("IsInAnswer", typeof(bool), typeof(StudentAnswerWindow), new PropertyMetadata(true));
        /// <summary>
        /// 答案显示的依赖属性
        /// </summary>
        public static readonly DependencyProperty IsShowRightAnswerProperty = DependencyProperty.Register("IsShowRightAnswer", typeof(bool), typeof(StudentAnswerWindow), new PropertyMetadata(false));
        /// <summary>
        /// 是否显示题干的依赖属性
        /// </summary>
        public static readonly DependencyProperty IsShowMenoProperty = DependencyProperty.Register("IsShowMeno", typeof(bool), typeof(StudentAnswerWindow), new PropertyMetadata(true));
        /// <summary>
        /// 题干内容的依赖属性
        /// </summary>
        public static readonly DependencyProperty MemoProperty = DependencyProperty.Register("Memo", typeof(string), typeof(StudentAnswerWindow), new PropertyMetadata(""));
        /// <summary>
        /// 计时时间内容的依赖属性
        /// </summary>
        public static readonly DependencyProperty TimerTextProperty = DependencyProperty.Register("TimerText", typeof(string), typeof(StudentAnswerWindow), new PropertyMetadata(""));
        /// <summary>
        /// 正确答案内容的依赖属性
        /// </summary>
        public static readonly DependencyProperty RightAnswerTextProperty = DependencyProperty.Register("RightAnswerText", typeof(string), typeof(StudentAnswerWindow), new PropertyMetadata(""));
        /// <summary>
        /// 是否显示自定义答案的依赖属性
        /// </summary>
        public static readonly DependencyProperty IsShowCustomRightAnswerProperty = DependencyProperty.Register("IsShowCustomRightAnswer", typeof(bool), typeof(StudentAnswerWindow), new PropertyMetadata(false));

        private log4net.ILog logger = log4net.LogManager.GetLogger("StudentAnswerWindow");

        #region 自定义属性区域

        /// <summary>
        /// Type code as received; compared directly with the judge code when limiting ticks in
        /// EditableCheckBox_CheckedChanged.
        /// </summary>
        public string CurrType = "DUOX";

        public QuestionType CurrQuestionType = QuestionType.Choose;
        /// <summary>
        /// Copies of the pushed options; IsRightAnswer on these copies means ticked by the student,
        /// not correct.
        /// </summary>
        public ObservableCollection<QuestionOptionEntity> OptionList { get; set; } = new ObservableCollection<QuestionOptionEntity>();

        /// <summary>
        /// Display split of OptionList into the first four options and the rest, filled by
        /// RefreshOptionView4TwoLine.
        /// </summary>
        public ObservableCollection<QuestionOptionEntity> OptionListFirst { get; set; } = new ObservableCollection<QuestionOptionEntity>();

        public ObservableCollection<QuestionOptionEntity> OptionListSecond { get; set; } = new ObservableCollection<QuestionOptionEntity>();

        /// <summary>
        /// Filled only for a custom question with more than one right answer, so each answer is
        /// listed separately instead of joined into RightAnswerText.
        /// </summary>
        public ObservableCollection<string> CustomRightAnswerList { get; set; } = new ObservableCollection<string>();

        #endregion 自定义属性区域

        #region 构造函数，初始化

        private QuestionInfoEntity questionInfo;
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Taken from the original pushed list, because the copies in OptionList start with
        /// IsRightAnswer cleared.
        /// </summary>
        private List<QuestionOptionEntity> lstRightAnswer;
        /// <summary>
        /// When true, Closing lets the window close without asking; only the teacher-stop path of
        /// DoSubmit sets it.
        /// </summary>
        private bool isRealClose;
        /// <summary>
        /// Answer time in seconds, 0 meaning no countdown; currSecond is the remaining time that
        /// the timer decrements and displays.
        /// </summary>
        private int totalSecond;
        private int currSecond;
        /// <summary>
        /// True only when the teacher allowed showing the answer and at least one right option
        /// exists.
        /// </summary>
        private bool canShowAnswer;

        public StudentAnswerWindow(QuestionInfoEntity question)
        {
            InitializeComponent();
            // Bindings without an explicit source resolve against the window, so its dependency
            // properties and collections are their sources.
            this.DataContext = this;
            //根据老师推送的内容初始化页面
            this.questionInfo = question;
            CurrType = question.questionType;
            CurrQuestionType = QuestionType.Choose;
            // Any other code, including the default one, is treated as a choice question.
            if (CurrType == "PAND")
            {
                CurrQuestionType = QuestionType.Judge;
            }
            else if (CurrType == "ZIDY")
            {
                CurrQuestionType = QuestionType.Custom;
            }

            this.Closing += StudentAnswerWindow_Closing;
            this.Loaded += StudentAnswerWindow_Loaded;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StudentAnswerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Content comes first because it sets totalSecond, which decides below whether a
                // timer starts.
                InitQuestionContent();
                this.IsShowRightAnswer = false;
                // Submit stays disabled until EditableCheckBox_CheckedChanged sees at least one
                // ticked option.
                this.btnSubmit.IsEnabled = false;
                this.IsInAnswer = true;
                if (totalSecond > 0)
                {
                    InitTimer();
                    StartTimer();
                }
            }
            catch (Exception ex)
            {
                logger.Error("AnsweringWindow_Loaded Error", ex);
            }
        }

        private void StudentAnswerWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only an unforced close during answering asks: Yes stops the timer and closes without
            // submitting, No or Cancel keeps the window open.
            if (isRealClose)
            {
                return;
            }
            else
            {
                if (IsInAnswer)
                {
                    MessageBoxResult result = EvnevexMessageBox.ShowDialog("答题正在进行中，是否放弃提交答案？", "询问", MessageBoxButton.YesNo, this);
                    if (result == MessageBoxResult.No || result == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        StopTimer();
                    }
                }
            }
        }

        /// <summary>
        /// 标题栏鼠标按下事件:用来移动窗口位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != this.btnClose)
            {
                DragMove();
            }
        }


        /// <summary>
        /// 根据不同的情况初始化界面
        /// </summary>
        private void InitQuestionContent()
        {
            #region 显示答题时间

            // Zero and negative times both mean no countdown, so the display starts at 00:00.
            if (questionInfo.answerTime <= 0)
            {
                totalSecond = 0;
                currSecond = 0;
            }
            else
            {
                totalSecond = questionInfo.answerTime;
                currSecond = totalSecond;
            }
            RefreshTimerText(currSecond);



            #endregion 显示答题时间

            #region 显示题干

            if (!string.IsNullOrEmpty(questionInfo.desc))
            {
                Memo = questionInfo.desc;
                IsShowMeno = true;
            }
            else
            {
                IsShowMeno = false;
            }

            #endregion 显示题干

            #region 显示答案选项

            if (questionInfo.optionList != null && questionInfo.optionList.Count > 0)
            {
                OptionList.Clear();
                foreach (QuestionOptionEntity op in questionInfo.optionList)
                {
                    // Copies start unticked, so the student begins with no selection and the
                    // teacher's right answers stay hidden in the options.
                    QuestionOptionEntity optionCopy = new QuestionOptionEntity(CurrQuestionType) { Index = op.Index, Content = op.Content, IsRightAnswer = false };
                    OptionList.Add(optionCopy);
                }
                RefreshOptionView4TwoLine();
            }

            #endregion 显示答案选项

            #region 是否显示正确答案

            // A null optionList yields an empty list, which keeps canShowAnswer false.
            lstRightAnswer = questionInfo.optionList?.FindAll(op => op.IsRightAnswer) ?? new List<QuestionOptionEntity>();
            canShowAnswer = questionInfo.flagShowAnswer && lstRightAnswer.Count > 0;
            if (canShowAnswer)
            {
                var lstStrRightAnswer = lstRightAnswer.ConvertAll(a => a.Content);
                // E.g. a custom question whose right contents are "x" and "y" lists them one per
                // entry, while a choice question with the same answers, or a custom one with a
                // single answer, shows them in RightAnswerText, here as "x y".
                if (CurrQuestionType == QuestionType.Custom && lstRightAnswer.Count > 1)
                {
                    RightAnswerText = "";
                    CustomRightAnswerList.Clear();
                    foreach (string str in lstStrRightAnswer)
                    {
                        CustomRightAnswerList.Add(str);
                    }
                    IsShowCustomRightAnswer = true;
                }
                else
                {
                    RightAnswerText = string.Join(" ", lstStrRightAnswer);
                    CustomRightAnswerList.Clear();
                    IsShowCustomRightAnswer = false;
                }
            }

            #endregion 是否显示正确答案
        }

        private void RefreshOptionView4TwoLine()
        {
            var lstOption = OptionList;
            OptionListFirst.Clear();
            OptionListSecond.Clear();
            // E.g. 3 options all go to the first row; 6 options give 4 in the first row and 2 in
            // the second, in list order.
            if (lstOption.Count <= 4)
            {
                foreach (QuestionOptionEntity op in lstOption)
                {
                    OptionListFirst.Add(op);
                }
            }
            else
            {

                for (int i = 0; i < lstOption.Count; i++)
                {
                    var op = lstOption[i];
                    if (i <= 3)
                    {
                        //控制第一行
                        OptionListFirst.Add(op);
                    }
                    else
                    {
                        //控制第二行
                        OptionListSecond.Add(op);
                    }
                }
            }
        }
        #endregion 构造函数，初始化

        #region 计时器设置
        /// <summary>
        /// 初始化计时器倒计时
        /// </summary>
        private void InitTimer()
        {
            // An existing timer is stopped before being replaced, so the old one cannot keep
            // ticking and submit again.
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
            this.dispatcherTimer = new DispatcherTimer();
            this.dispatcherTimer.Tick += new EventHandler(TimerInvoker);
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }

        private void StartTimer()
        {
            this.dispatcherTimer?.Start();
        }

        private void StopTimer()
        {
            this.dispatcherTimer?.Stop();
        }

        /// <summary>
        /// 计时器渐变调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerInvoker(object sender, EventArgs e)
        {
            // E.g. with currSecond 3, three ticks show 00:02, 00:01 and 00:00, and the fourth tick
            // submits automatically with isAuto true, so an empty selection is accepted.
            if (currSecond > 0)
            {
                currSecond--;
                RefreshTimerText(currSecond);
                return;
            }
            DoSubmit(true);
        }

        /// <summary>
        /// 刷新计时显示内容
        /// </summary>
        /// <param name="currSecond"></param>
        private void RefreshTimerText(int currSecond)
        {
            // Minutes are not capped at 59, e.g. 125 seconds gives 02:05 and 3600 gives 60:00.
            int min = currSecond / 60;
            int sec = currSecond % 60;
            TimerText = min.ToString().PadLeft(2, '0') + ":" + sec.ToString().PadLeft(2, '0');
        }

        #endregion 计时器设置

        #region 提交答案

        /// <summary>
        /// Handles a button submit, an automatic one from the timer (isAuto), and a stop by the
        /// teacher (isTeacherStop). The IsInAnswer check makes every call after the first do
        /// nothing, so a late tick, a second click or a teacher stop after submitting is ignored.
        /// </summary>
        public void DoSubmit(bool isAuto = false, bool isTeacherStop = false)
        {
            try
            {
                if (IsInAnswer)
                {
                    if (!isTeacherStop)
                    {
                        List<int> lstSelectedIndex = new List<int>();
                        // Selections are reported as zero-based positions in OptionList, not as
                        // the options' Index values.
                        for (int i = 0; i < OptionList.Count; i++)
                        {
                            if (OptionList[i].IsRightAnswer)
                            {
                                lstSelectedIndex.Add(i);
                            }
                        }
                        // A manual submit with nothing ticked only shows a message, leaving the
                        // timer running and answering open.
                        if (lstSelectedIndex.Count == 0 && !isAuto)
                        {
                            EvnevexMessageBox.ShowDialog("请选择答案后再提交", this);
                            return;
                        }
                        StopTimer();
                        // IsInAnswer must be cleared before the Close below, otherwise Closing
                        // would ask whether to abandon the answer.
                        IsInAnswer = false;
                        // An automatic submit with nothing ticked raises no event.
                        if (lstSelectedIndex.Count > 0)
                        {
                            this.StudentSubMitClick?.Invoke(lstSelectedIndex);
                        }

                        if (canShowAnswer)
                        {
                            this.IsShowRightAnswer = true;
                            // The close button is shown through a queued dispatcher call, so the
                            // student can leave after reading the right answer.
                            Action DelPushFile = new Action(delegate ()
                            {
                                this.btnClose.Visibility = Visibility.Visible;
                            });
                            Common.DispatcherExtension.BeginInvokeLogged(this.Dispatcher, DelPushFile, null);
                        }
                        else
                        {
                            Close();
                        }
                    }
                    else
                    {
                        // A teacher stop never raises StudentSubMitClick; it either switches to
                        // showing the right answer or closes at once.
                        if (canShowAnswer)
                        {
                            StopTimer();
                            Action DelPushFile = new Action(delegate ()
                            {
                                this.btnClose.Visibility = Visibility.Visible;
                            });
                            Common.DispatcherExtension.BeginInvokeLogged(this.Dispatcher, DelPushFile, null);
                            this.IsInAnswer = false;
                            this.IsShowRightAnswer = true;
                        }
                        else
                        {
                            // Forcing isRealClose skips the confirmation, which would otherwise
                            // appear because IsInAnswer is still true here.
                            isRealClose = true;
                            Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("提交答案异常：" + ex.Message, ex);
            }
        }


        /// <summary>
        /// 是否在答题中
        /// </summary>
        public bool IsInAnswer
        {
            get { return (bool)GetValue(IsInAnswerProperty); }
            set { SetValue(IsInAnswerProperty, value); }
        }
        /// <summary>
        /// 是否在显示答案中
        /// </summary>
        public bool IsShowRightAnswer
        {
            get { return (bool)GetValue(IsShowRightAnswerProperty); }
            set { SetValue(IsShowRightAnswerProperty, value); }
        }
        /// <summary>
        /// 是否可显示题干
        /// </summary>
        public bool IsShowMeno
        {
            get { return (bool)GetValue(IsShowMenoProperty); }
            set { SetValue(IsShowMenoProperty, value); }
        }
        /// <summary>
        /// 题干内容
        /// </summary>
        public string Memo
        {
            get { return (string)GetValue(MemoProperty); }
            set { SetValue(MemoProperty, value); }
        }
        /// <summary>
        /// 计时时间内容
        /// </summary>
        public string TimerText
        {
            get { return (string)GetValue(TimerTextProperty); }
            set { SetValue(TimerTextProperty, value); }
        }
        /// <summary>
        /// 正确答案显示
        /// </summary>
        public string RightAnswerText
        {
            get { return (string)GetValue(RightAnswerTextProperty); }
            set { SetValue(RightAnswerTextProperty, value); }
        }

        /// <summary>
        /// 是否显示自定义答案
        /// </summary>
        public bool IsShowCustomRightAnswer
        {
            get { return (bool)GetValue(IsShowCustomRightAnswerProperty); }
            set { SetValue(IsShowCustomRightAnswerProperty, value); }
        }
        /// <summary>
        /// 提交按钮事件
        /// </summary>
        public event StudentSubMitActionHandler StudentSubMitClick;


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Clearing isRealClose means a close during answering still goes through the
            // confirmation in Closing.
            this.isRealClose = false;
            Close();
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            DoSubmit();
        }

        /// <summary>
        /// 编辑多选框选中状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditableCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement element = sender as FrameworkElement;
                QuestionOptionEntity op = element.Tag as QuestionOptionEntity;
                // Ticked options are counted after the change; any tick enables submit and none
                // disables it.
                int optionCount = this.OptionList.Count(o => o.IsRightAnswer);

                if (optionCount > 0)
                {
                    this.btnSubmit.IsEnabled = true;
                    // A judge question allows only one tick: when a second appears, every option
                    // whose Index differs from the list position of the one just changed is
                    // unticked. This relies on each Index equalling its position, e.g. ticking
                    // position 1 while position 0 is ticked clears position 0.
                    if (CurrType == "PAND" && optionCount == 2)
                    {
                        int currOpIndex = this.OptionList.IndexOf(op);
                        foreach (QuestionOptionEntity qo in this.OptionList)
                        {
                            if (qo.Index != currOpIndex)
                            {
                                qo.IsRightAnswer = false;
                            }
                        }
                    }
                }
                else
                {
                    this.btnSubmit.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {

                logger.Error("EditableCheckBox_CheckedChanged:" + ex.Message, ex);
            }
        }
        #endregion 提交答案
    }
}
