/*
 * Lets the teacher set up a question before it is pushed. Three radio buttons choose the question
 * type, ctrOptions holds the options, and timing option controls pick or type an answer time in
 * seconds. The window also takes a memo and a show-answer choice. Radio and option events keep
 * ctrOptions' type and the show-answer buttons in step, while each timing event stores its value
 * in secondTens. CanStartAnswer checks that time and, for custom questions, the custom options.
 * GetQuestionInfo packs everything into a QuestionInfoEntity tagged with one of three type codes,
 * which StudentAnswerWindow maps back to a QuestionType.
 */
using jaltatro.CommonControl.Question;
using jaltatro.CommonWindow.Question;
using jaltatro.Entity.Question;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonWindow.Question
{
    /// <summary>
    /// SetQuestionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetQuestionWindow : Window
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger("SetQuestionWindow");


        /// <summary>
        /// Set by the caller before the window loads; the Loaded handler checks the matching radio
        /// button from it, and afterwards RbQuestiontType_Checked keeps it equal to
        /// ctrOptions.QuestionType.
        /// </summary>
        public QuestionType QuestionType { get; set; } = QuestionType.Choose;
        public int currnumMinTens;
        public int currnumMinUnits = 1;
        public int currnumSecondTens;
        public int currnumSecondUnits;
        public bool isStartAnswer;
        /// <summary>
        /// Holds the answer time in seconds despite its name, 30 by default; it is set by the
        /// timing option handlers, is -1 after an emptied edit, and is read by CanStartAnswer and
        /// GetQuestionInfo.
        /// </summary>
        private int secondTens = 30;
        public SetQuestionWindow()
        {
            InitializeComponent();
            this.Loaded += SetQuestionWindow_Loaded;
            this.MouseDown += SetQuestionWindow_MouseDown;
        }

        /// <summary>
        /// 单击空白处主要用于处理自定义答题时编辑保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetQuestionWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only custom options are edited in place, so a click on the window's blank area
                // calls ctrOptions.EndEdit to finish such an edit; for other types nothing
                // happens.
                if (QuestionType == QuestionType.Custom)
                {
                    this.ctrOptions.EndEdit();
                }
            }
            catch (Exception ex)
            {
                logger.Error("SetQuestionWindow_MouseDown Error", ex);
            }
        }

        private void SetQuestionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checking a button that was unchecked raises RbQuestiontType_Checked, which
                // copies the type into ctrOptions; RefreshShowAnswer is still called here because
                // no Checked event fires when the button was already checked.
                switch (this.QuestionType)
                {
                    case QuestionType.Choose:
                        {
                            this.rbChoose.IsChecked = true;
                            break;
                        }
                    case QuestionType.Judge:
                        {
                            this.rbJudge.IsChecked = true;
                            break;
                        }
                    case QuestionType.Custom:
                        {
                            this.rbCustom.IsChecked = true;
                            break;
                        }
                }
                RefreshShowAnswer();
            }
            catch (Exception ex)
            {
                logger.Error("SetQuestionWindow_Loaded Error", ex);
            }
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing: a closed WPF window cannot be shown again, while a hidden
            // one keeps its selections and can be reshown.
            this.Hide();
        }

        /// <summary>
        /// 标题栏鼠标按下事件:用来移动窗口位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button down, and excluding btnClose keeps a press on the
            // close button a click rather than the start of a drag.
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != this.btnClose)
            {
                DragMove();
            }
        }

        private void RbQuestiontType_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still building the window, before
            // ctrOptions is assigned, so such early calls are ignored.
            if (this.ctrOptions == null)
            {
                return;
            }
            if (this.rbChoose.IsChecked == true)
            {
                this.ctrOptions.QuestionType = QuestionType.Choose;
                QuestionType = QuestionType.Choose;
            }
            else if (this.rbJudge.IsChecked == true)
            {
                this.ctrOptions.QuestionType = QuestionType.Judge;
                QuestionType = QuestionType.Judge;
            }
            else if (this.rbCustom.IsChecked == true)
            {
                this.ctrOptions.QuestionType = QuestionType.Custom;
                QuestionType = QuestionType.Custom;
            }
            RefreshShowAnswer();
        }

        /// <summary>
        /// 选项选中改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CtrOptions_OptionItemCheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshShowAnswer();
            }
            catch (Exception ex)
            {
                logger.Error("选项选中改变时异常:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 选项集合数量发生变化时调用
        /// </summary>
        /// <param name="lstOptions"></param>
        private void CtrOptions_OnOptionListChanged(List<QuestionOptionEntity> lstOptions)
        {
            try
            {
                RefreshShowAnswer();
            }
            catch (Exception ex)
            {
                logger.Error("选项集合数量改变时异常:" + ex.Message, ex);
            }

        }

        /// <summary>
        /// A show-answer choice only applies when at least one option is marked right; with none,
        /// both buttons are disabled and No is forced, so GetQuestionInfo then reports
        /// flagShowAnswer as false.
        /// </summary>
        private void RefreshShowAnswer()
        {
            List<QuestionOptionEntity> lstRightOption = this.ctrOptions.GetRightAnswerOptionList();
            if (lstRightOption.Count > 0)
            {
                this.rbShowAnswerYes.IsEnabled = true;
                this.rbShowAnswerNo.IsEnabled = true;
            }
            else
            {
                this.rbShowAnswerYes.IsEnabled = false;
                this.rbShowAnswerNo.IsEnabled = false;
                this.rbShowAnswerNo.IsChecked = true;
            }
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {

        }

        public bool CanStartAnswer()
        {
            // The time must lie in 10..3600 seconds, e.g. 5 shows timeAnswer and 4000 shows
            // timeTips, both inside gdTrue, which SetVisi hides after two seconds; isStartAnswer
            // mirrors the returned value on every path.
            int totalSecond = this.secondTens;
            if (totalSecond < 10)
            {
                this.gdTrue.Visibility = Visibility.Visible;
                this.isStartAnswer = false;
                this.timeAnswer.Visibility = Visibility.Visible;
                SetVisi(this.timeAnswer);
                return false;
            }
            else if (totalSecond > 3600)
            {
                this.gdTrue.Visibility = Visibility.Visible;
                this.isStartAnswer = false;
                this.timeTips.Visibility = Visibility.Visible;
                SetVisi(this.timeAnswer);
                return false;
            }
            // Custom questions also need complete custom options: when CheckCustomOption passes,
            // AddCustomOptionToList is called before success is reported, otherwise a dialog is
            // shown and false is returned.
            if (this.ctrOptions.QuestionType == QuestionType.Custom)
            {
                if (this.ctrOptions.CheckCustomOption())
                {
                    this.ctrOptions.AddCustomOptionToList();
                }
                else
                {
                    this.isStartAnswer = false;
                    EvnevexMessageBox.ShowDialog("自定义选项内容没有定义完整", this);
                    return false;
                }
            }
            this.isStartAnswer = true;
            return true;
        }

        private void SetVisi(Label lab)
        {
            try
            {
                // The two-second wait runs on a thread-pool task, so the UI thread stays
                // responsive while the hint is visible; afterwards gdTrue, the given label and
                // timeTips are all collapsed.
                Action a = new Action(delegate ()
                {
                    Thread.Sleep(2000);
                    // WPF elements can only be changed on the thread that owns them, so the hide
                    // step is marshalled back through the window's Dispatcher.
                    this.Dispatcher.Invoke(new Action(delegate ()
                    {
                        this.gdTrue.Visibility = Visibility.Collapsed;
                        lab.Visibility = Visibility.Collapsed;
                        this.timeTips.Visibility = Visibility.Collapsed;
                    }));
                });
                System.Threading.Tasks.Task.Run(a);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 获取当前页面的设置信息
        /// </summary>
        /// <returns></returns>
        public QuestionInfoEntity GetQuestionInfo()
        {
            int totalSecond = this.secondTens;
            // A time of -1, left by an emptied edit, is reported as 0; StudentAnswerWindow treats
            // 0 or less as no countdown.
            if (totalSecond < 0)
            {
                totalSecond = 0;
            }
            string memo = this.tbMemo.Text.Trim();
            bool isshowAnswer = this.rbShowAnswerYes.IsChecked == true;

            QuestionDetails questionDetails = new QuestionDetails();

            List<Lsteditquestion> lstEditqu = new List<Lsteditquestion>();


            Lsteditquestion _Lsteditquestion = new Lsteditquestion();

            List<OptionTextContent> _OptionTextContents = new List<OptionTextContent>();
            Entity.Question.AnswerTextContent _AnswerTextContent = new Entity.Question.AnswerTextContent();

            // One pass over a snapshot of the options records each Index and Content and collects
            // the Index of every option marked right, e.g. options with Index 0, 1, 2 where 1 and
            // 2 are right give an answer list of 1 and 2.
            foreach (QuestionOptionEntity _QuestionOptionEntity in this.ctrOptions.OptionList.ToList())
            {
                OptionTextContent _OptionTextContent = new OptionTextContent();
                _OptionTextContent.index = _QuestionOptionEntity.Index;
                _OptionTextContent.content = _QuestionOptionEntity.Content;
                _OptionTextContents.Add(_OptionTextContent);
                if (_QuestionOptionEntity.IsRightAnswer)
                {
                    _AnswerTextContent.answer.Add(_QuestionOptionEntity.Index);
                }
            }
            // These fixed codes are what StudentAnswerWindow compares against; the first one is
            // also the fallback when QuestionType matches none of the branches.
            string typeAtomCode = "DUOX";
            if (QuestionType == QuestionType.Choose)
            {
                typeAtomCode = "DUOX";

            }
            else if (QuestionType == QuestionType.Judge)
            {
                typeAtomCode = "PAND";
            }
            else if (QuestionType == QuestionType.Custom)
            {
                typeAtomCode = "ZIDY";
            }
            // Options and answers travel as JSON strings inside a single Lsteditquestion entry,
            // while optionList below carries the option objects as well.
            _Lsteditquestion.optionTextContent = Common.JsonHelper.ToJson(_OptionTextContents);
            _Lsteditquestion.answerTextContent = Common.JsonHelper.ToJson(_AnswerTextContent);
            _Lsteditquestion.typeAtomCode = typeAtomCode;
            lstEditqu.Add(_Lsteditquestion);

            questionDetails.lstEditQuestion = lstEditqu;
            questionDetails.typeCode = typeAtomCode;

            QuestionInfoEntity questionInfo = new QuestionInfoEntity();
            questionInfo.questionType = typeAtomCode;
            questionInfo.QuestionDetails = questionDetails;

            questionInfo.desc = memo;
            questionInfo.answerTime = totalSecond;
            questionInfo.flagShowAnswer = isshowAnswer;
            // ToList gives a separate list, so later additions or removals in the control's
            // collection do not change the list handed out.
            questionInfo.optionList = this.ctrOptions.OptionList.ToList();
            return questionInfo;
        }

        public void Reset()
        {

        }

        private void timingOptionControl_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The last character of Content is dropped before conversion, e.g. "300s" gives
                // 300 seconds; an empty Content leaves secondTens unchanged in this handler.
                TimingOptionsControl timingOpt = sender as TimingOptionsControl;
                string time = timingOpt.Content;
                if (!string.IsNullOrEmpty(time))
                {
                    // Non-numeric text, or a one-character Content that leaves an empty string,
                    // makes Convert.ToInt32 throw; the catch logs it and secondTens keeps its
                    // previous value.
                    this.secondTens = Convert.ToInt32(time.Substring(0, time.Length - 1));
                }
            }
            catch (Exception ex)
            {

                logger.Error("选中答题计时异常:" + ex.Message, ex);
            }
        }

        private void timingOptionControl_EditEnd(object sender, RoutedEventArgs e)
        {
            try
            {
                TimingOptionsControl timingOpt = sender as TimingOptionsControl;
                string time = timingOpt.Content;
                if (!string.IsNullOrEmpty(time))
                {
                    this.secondTens = Convert.ToInt32(time.Substring(0, time.Length - 1));
                }
                else
                {
                    // Unlike the Checked handler, clearing the edited time stores -1, so
                    // CanStartAnswer rejects it instead of keeping the old value.
                    this.secondTens = -1;
                }
            }
            catch (Exception ex)
            {

                logger.Error("选中答题计时编辑异常:" + ex.Message, ex);
            }
        }
    }
}
