/*
 * Runs one live classroom question: it shows a countdown, how many students picked each option
 * with its share of the class, and, when any option is marked right, the share of students who
 * answered correctly. The constructor stores the room connection values, builds a RoomService and
 * maps the question type, while the Loaded handler fills the option rows and the right answers and
 * starts a one-second countdown when the question has a time limit. Results arrive either through
 * the OnStudentSubmit overloads, which add to the counts one submission at a time, or through
 * StartGetQuestionTimer, which polls the question report every three seconds and recounts on the
 * UI thread. Answering ends when the countdown runs out, when GetFinishQuestion is called, or when
 * the teacher confirms ending, which shows a progress overlay before EndAnswering runs. The
 * isRealClose and NeedSetQuestion flags decide whether closing prompts and tell the caller how the
 * window was left.
 */
using jaltatro.Common;
using jaltatro.CommonControl.Question;
using jaltatro.Entity.Question;
using jaltatro.Service;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace jaltatro.CommonWindow.Question
{
    /// <summary>
    /// AnsweringWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AnsweringWindow : Window
    {
        /// <summary>
        /// Set to null when a report request fails; the question data the rest of the window reads
        /// is held in questionInfo.
        /// </summary>
        private QuestionInfoEntity quesInfo;
        private ILog logger = LogManager.GetLogger("AnsweringWindow");

        #region 依赖属性
        /// <summary>
        /// Defaults to true and is set true again on load; EndAnswering sets it false, and both the
        /// Closing handler and the end button branch on it.
        /// </summary>
        public static readonly DependencyProperty IsInAnswerProperty =
        DependencyProperty.Register("IsInAnswer", typeof(bool), typeof(AnsweringWindow), new PropertyMetadata(true));
        public bool IsInAnswer
        {
            get { return (bool)GetValue(IsInAnswerProperty); }
            set { SetValue(IsInAnswerProperty, value); }
        }

        /// <summary>
        /// Set in InitQuestionContent from whether any option is marked right; it gates the
        /// correctness checks and every TotalRate update.
        /// </summary>
        public static readonly DependencyProperty HasRightAnswerProperty =
            DependencyProperty.Register("HasRightAnswer", typeof(bool), typeof(AnsweringWindow), new PropertyMetadata(false));

        public bool HasRightAnswer
        {
            get { return (bool)GetValue(HasRightAnswerProperty); }
            set { SetValue(HasRightAnswerProperty, value); }
        }

        /// <summary>
        /// Holds the mm:ss string built by RefreshTimerText.
        /// </summary>
        public static readonly DependencyProperty TimerTextProperty =
            DependencyProperty.Register("TimerText", typeof(string), typeof(AnsweringWindow), new PropertyMetadata(""));

        public string TimerText
        {
            get { return (string)GetValue(TimerTextProperty); }
            set { SetValue(TimerTextProperty, value); }
        }

        /// <summary>
        /// Grows by one per accepted OnStudentSubmit call, but SetQuestionInfo overwrites it with
        /// the number of answers in the polled report.
        /// </summary>
        public static readonly DependencyProperty SubmitStudentCountProperty =
            DependencyProperty.Register("SubmitStudentCount", typeof(int), typeof(AnsweringWindow), new PropertyMetadata(0));

        public int SubmitStudentCount
        {
            get { return (int)GetValue(SubmitStudentCountProperty); }
            set { SetValue(SubmitStudentCountProperty, value); }
        }

        /// <summary>
        /// Comes from the constructor and divides each option's count in both counting paths; the
        /// division is in double, so a zero total gives infinity or NaN rather than an exception.
        /// </summary>
        public static readonly DependencyProperty TotalStudentCountProperty =
            DependencyProperty.Register("TotalStudentCount", typeof(int), typeof(AnsweringWindow), new PropertyMetadata(0));

        public int TotalStudentCount
        {
            get { return (int)GetValue(TotalStudentCountProperty); }
            set { SetValue(TotalStudentCountProperty, value); }
        }

        //存在答案才行
        public static readonly DependencyProperty RightAnswerTextProperty =
            DependencyProperty.Register("RightAnswerText", typeof(string), typeof(AnsweringWindow), new PropertyMetadata(""));

        /// <summary>
        /// Holds the right options' contents joined with "/", for example "A/C"; it stays empty for
        /// a custom question with several right answers.
        /// </summary>
        public string RightAnswerText
        {
            get { return (string)GetValue(RightAnswerTextProperty); }
            set { SetValue(RightAnswerTextProperty, value); }
        }

        //存在答案才行
        public static readonly DependencyProperty TotalRateProperty =
            DependencyProperty.Register("TotalRate", typeof(double), typeof(AnsweringWindow), new PropertyMetadata(0D));

        /// <summary>
        /// A fraction from 0 to 1; OnStudentSubmit divides by TotalStudentCount, whereas
        /// SetQuestionInfo divides by the number of submitters.
        /// </summary>
        public double TotalRate
        {
            get { return (double)GetValue(TotalRateProperty); }
            set { SetValue(TotalRateProperty, value); }
        }

        public static readonly DependencyProperty IsShowCustomRightAnswerProperty =
            DependencyProperty.Register("IsShowCustomRightAnswer", typeof(bool), typeof(AnsweringWindow), new PropertyMetadata(false));

        /// <summary>
        /// True only for a custom-type question with more than one right answer; the answers are
        /// then shown from CustomRightAnswerList instead of RightAnswerText.
        /// </summary>
        public bool IsShowCustomRightAnswer
        {
            get { return (bool)GetValue(IsShowCustomRightAnswerProperty); }
            set { SetValue(IsShowCustomRightAnswerProperty, value); }
        }
        #endregion

        /// <summary>
        /// 是否设置问题
        /// </summary>
        public bool NeedSetQuestion { get; set; }

        /// <summary>
        /// Set to false once the teacher confirms ending an answer in progress and back to true
        /// when the prompt is declined.
        /// </summary>
        public bool IsCanCelOverSubmit = true;
        /// <summary>
        /// A System.Threading.Timer, so its callbacks run on a thread-pool thread and results must
        /// be marshalled to the Dispatcher.
        /// </summary>
        private Timer getQuestionTimer;
        private RoomService service;
        private string serverUrl;
        private string roomId;
        private string partnerId;
        private string appKey;
        private string currQuestionSetCode;

        /// <summary>
        /// Holds one entry per question option in the same order, so a submitted option index
        /// addresses both this list and questionInfo.optionList.
        /// </summary>
        public ObservableCollection<OptionAccuracyEntity> OptionList { get; set; } = new ObservableCollection<OptionAccuracyEntity>();
        /// <summary>
        /// The two row lists share the entry objects in OptionList, so a count changed through
        /// OptionList also shows in its row.
        /// </summary>
        public ObservableCollection<OptionAccuracyEntity> OptionListFirst { get; set; } = new ObservableCollection<OptionAccuracyEntity>();
        public ObservableCollection<OptionAccuracyEntity> OptionListSecond { get; set; } = new ObservableCollection<OptionAccuracyEntity>();

        public ObservableCollection<string> CustomRightAnswerList { get; set; } = new ObservableCollection<string>();
        private Timer proTimer;
        /// <summary>
        /// The overlay's progress value, counted from 0 up to 100 by proTimer.
        /// </summary>
        private int provalue = 0;
        private string joinCode;
        private QuestionInfoEntity questionInfo;
        private DispatcherTimer dispatcherTimer;
        private List<QuestionOptionEntity> lstRightAnswer;
        /// <summary>
        /// Counts only correct submissions received through OnStudentSubmit; the polled report
        /// counts correct students separately.
        /// </summary>
        private int answerRightStudentCount = 0;
        private int totalSecond = 0;
        private int currSecond = 0;
        /// <summary>
        /// -1 starts the countdown at the full answer time; a value of 0 or more resumes the
        /// countdown from that second.
        /// </summary>
        private int currSecondStart = -1;
        /// <summary>
        /// When true, the Closing handler lets the window close without asking.
        /// </summary>
        public bool isRealClose;
        private QuestionType quesType = QuestionType.Choose;

        /// <summary>
        /// Raised with 1 when the countdown runs out and when the teacher confirms ending.
        /// </summary>
        public event StopAnswerActionHandler StopAnswerClick;//教师答题结束动作触发时间

        public AnsweringWindow(string serverUrl, string currQuestionSetCode, QuestionInfoEntity quesInfo, int totalCount, string roomId, string partnerId, string appKey, string joinCode,int currSecondStart=-1)
        {
            InitializeComponent();
            this.serverUrl = serverUrl;
            this.roomId = roomId;
            this.partnerId = partnerId;
            this.appKey = appKey;
            this.joinCode = joinCode;
            service = new RoomService(this.serverUrl, this.roomId, this.partnerId, this.appKey);

            DataContext = this;
            questionInfo = quesInfo;
            this.currSecondStart = currSecondStart;
            this.currQuestionSetCode = currQuestionSetCode;
            // The three type codes pick the matching QuestionType; any other code keeps the Choose
            // default.
            if (quesInfo.questionType == "DANX")
            {
                quesType = QuestionType.Choose;
            }
            else if (quesInfo.questionType == "PAND")
            {
                quesType = QuestionType.Judge;
            }
            else if (quesInfo.questionType == "ZIDY")
            {
                quesType = QuestionType.Custom;
            }
            SubmitStudentCount = 0;
            TotalStudentCount = totalCount;

            // Options, answers and the countdown are set up only once the window has loaded, not
            // in the constructor.
            Loaded += AnsweringWindow_Loaded;
            Closing += AnsweringWindow_Closing;
            // The report poll is disposed on every close, whichever path caused it.
            Closed += (s, e) => DisGetQuestionTimer();
        }

        private void AnsweringWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closes started by BtnCloseAnswer_Click or EndAnswering(false) pass straight through.
            if (isRealClose)
            {
                return;
            }
            if (IsInAnswer)//答题未结束，关闭需要询问
            {
                // Confirming queues EndAnswering(false) instead of running it inline, so it runs
                // after this handler returns; it then sets isRealClose and calls Close, which
                // passes the check above.
                var r = EvnevexMessageBox.ShowDialog("答题正在进行中，是否需要结束答题并关闭？", "询问", MessageBoxButton.YesNo, this);
                if (r == MessageBoxResult.Yes || r == MessageBoxResult.OK)
                {
                    DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                       {
                           EndAnswering(false);
                       }), null);
                    IsCanCelOverSubmit = false;
                }
                else
                {
                    IsCanCelOverSubmit = true;
                    // Declining keeps the window open and the answer running.
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// 选择答题
        /// </summary>
        private void SelectAnswer()
        {
            // Stops the countdown, notifies listeners and shows the overlay; proTimer then reaches
            // 100 after about five seconds, hides the overlay and ends answering.
            StopTimer();
            StopAnswerClick?.Invoke(1);
            SelectGd.Visibility = Visibility.Visible;
            StartProTimer();
        }

        private void AnsweringWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must run first because it sets totalSecond, which decides whether a countdown
                // starts at all.
                InitQuestionContent();
                IsInAnswer = true;
                answerRightStudentCount = 0;

                // With no time limit no timer is created, so answering ends only through the end
                // button or GetFinishQuestion.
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

        /// <summary>
        /// 学生提交
        /// </summary>
        /// <param name="opContents">提交的选项内容</param>
        public void OnStudentSubmit(List<string> opContents)
        {
            // Maps each submitted text to the index of the first option whose trimmed content
            // matches, so [" B "] against options A, B gives [1]. One unknown text drops the whole
            // submission, and an empty list changes nothing.
            List<int> lstOpIndexs = new List<int>();

            //先进行参数格式判断
            foreach (var content in opContents)
            {
                int opIndex = questionInfo.optionList.FindIndex((op) => op.Content.Trim() == content.Trim());
                if (opIndex >= 0)
                {
                    lstOpIndexs.Add(opIndex);
                }
                else
                {
                    logger.Error("学生提交答案内容不正确：" + content);
                    return;
                }
            }
            if (lstOpIndexs.Count > 0)
            {
                OnStudentSubmit(lstOpIndexs);
            }
        }

        /// <summary>
        /// 学生提交，index表示选项顺序下标
        /// </summary>
        /// <param name="opIndexs"></param>
        public void OnStudentSubmit(List<int> opIndexs)
        {
            List<QuestionOptionEntity> lstSubmitOption = new List<QuestionOptionEntity>();

            //先进行参数格式判断
            foreach (var opIndex in opIndexs)
            {
                // An index at or past the option count rejects the whole submission before any
                // counter changes.
                if (opIndex >= questionInfo.optionList.Count)
                {
                    logger.Error("学生提交答案的Index不正确：" + opIndex);
                    return;
                }
            }

            bool isRight = true;
            //提交数量和正确数量不同，一定错误
            if (HasRightAnswer)
            {
                // A submission is right only if it picks as many options as there are right
                // answers and every pick is a right option. With right answers A and C, [0,2] is
                // right, [0] fails on the count and [0,1] fails on B; a repeated index counts
                // twice toward both the length and the option count.
                isRight = opIndexs.Count == lstRightAnswer.Count;
            }
            foreach (var opIndex in opIndexs)
            {
                //计数自增，百分比计算
                OptionAccuracyEntity entity = OptionList[opIndex];
                entity.SubmitCount++;
                // For example, 3 picks in a class of 40 give 0.075; this path does not cap the
                // rate at 1.
                entity.Rate = entity.SubmitCount / (double)TotalStudentCount;
                //判断答案的话，就要自增正确学生
                if (HasRightAnswer)
                {
                    var tmpOp = questionInfo.optionList[opIndex];
                    if (isRight && !tmpOp.IsRightAnswer)
                    {
                        isRight = false;
                    }
                }
            }
            if (HasRightAnswer && isRight)
            {
                answerRightStudentCount++;
                TotalRate = answerRightStudentCount / (double)TotalStudentCount;
            }
            // Counts every accepted submission, right or wrong.
            SubmitStudentCount++; //提交数量自增
        }

        /// <summary>
        /// 设置问题内容
        /// </summary>
        private void InitQuestionContent()
        {
            // A time of zero or less means no countdown, and the display shows 00:00.
            if (questionInfo.answerTime <= 0)
            {
                totalSecond = 0;
                currSecond = 0;
            }
            else
            {
                totalSecond = questionInfo.answerTime;
                currSecond = totalSecond;
                // A resume point is used as given, with no check against the full answer time.
                if (currSecondStart >= 0)
                {
                    currSecond = currSecondStart;
                }
            }
            RefreshTimerText(currSecond);

            // The option list is rebuilt only when the question has options; otherwise the
            // existing rows are left unchanged.
            if (questionInfo.optionList != null && questionInfo.optionList.Count > 0)
            {
                OptionList.Clear();
                foreach (var op in questionInfo.optionList)
                {
                    OptionAccuracyEntity tmp = new OptionAccuracyEntity(quesType)
                    {
                        Content = op.Content,
                        IsRightAnswer = op.IsRightAnswer
                    };
                    OptionList.Add(tmp);
                }
                //刷新为两行
                RefreshOptionView4TwoLine();
            }

            #region 设置正确答案
            // A null option list gives an empty list, so HasRightAnswer is false and no
            // right-answer text is set.
            lstRightAnswer = questionInfo.optionList?.FindAll((op) => op.IsRightAnswer == true) ?? new List<QuestionOptionEntity>();
            HasRightAnswer = lstRightAnswer.Count > 0;
            if (HasRightAnswer)
            {
                // A custom question with several right answers lists them one per item; every
                // other case joins them into a single string and clears the list.
                if (questionInfo.questionType == "ZIDY" && lstRightAnswer.Count > 1)//自定义多选
                {
                    RightAnswerText = "";
                    CustomRightAnswerList.Clear();
                    foreach (var op in lstRightAnswer)
                    {
                        CustomRightAnswerList.Add(op.Content);
                    }
                    IsShowCustomRightAnswer = true;
                }
                else
                {
                    var strContents = lstRightAnswer.ConvertAll((a) => a.Content);
                    RightAnswerText = string.Join("/", strContents);
                    IsShowCustomRightAnswer = false;
                    CustomRightAnswerList.Clear();
                }
            }
            #endregion
        }

        /// <summary>
        /// 初始化计时器
        /// </summary>
        private void InitTimer()
        {
            // The previous timer is stopped before it is replaced so two countdowns never tick at
            // once.
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += TimerInvoker;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);//1s回调一次
        }

        /// <summary>
        /// 开始计时
        /// </summary>
        private void StartTimer()
        {
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Start();
            }
        }
        /// <summary>
        /// 停止计时
        /// </summary>
        private void StopTimer()
        {
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
            }
        }
        /// <summary>
        /// 每秒回调计时函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerInvoker(object sender, EventArgs e)
        {
            // Each tick takes off one second and refreshes the display. Starting from 2, the ticks
            // show 00:01 and then 00:00, and the third tick ends answering, so 00:00 stays on
            // screen for one second.
            if (currSecond > 0)
            {
                currSecond--;
                RefreshTimerText(currSecond);
            }
            else
            {
                StopAnswerClick?.Invoke(1);
                // The normal end stops the countdown and the report poll but leaves the window
                // open with the results.
                EndAnswering(true);//答题结束
            }
        }
        /// <summary>
        /// 刷新倒计时显示
        /// </summary>
        /// <param name="currSecond"></param>
        private void RefreshTimerText(int currSecond)
        {
            // For example, 125 seconds gives 2 and 5, shown as "02:05"; PadLeft only pads, so 100
            // minutes or more shows three digits.
            int totalMinutes = currSecond / 60;
            int secondes = currSecond % 60;
            this.TimerText = totalMinutes.ToString().PadLeft(2, '0') + ":" + secondes.ToString().PadLeft(2, '0');
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // isRealClose is cleared so the Closing handler still asks while answering is in
            // progress.
            isRealClose = false;
            NeedSetQuestion = false;
            Close();
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses that start on the close button are excluded so DragMove does not swallow its
            // click.
            if (e.LeftButton == MouseButtonState.Pressed
                && e.OriginalSource != btnClose)
            {
                DragMove();
            }
        }
        private void BtnEndAnswering_Click(object sender, RoutedEventArgs e)
        {
            if (IsInAnswer)
            {
                var r = EvnevexMessageBox.ShowDialog("答题正在进行中，是否需要结束答题？", "询问", MessageBoxButton.YesNo, this);
                if (r == MessageBoxResult.Yes || r == MessageBoxResult.OK)
                {
                    // IsInAnswer is checked again because the countdown keeps ticking while the
                    // modal dialog is open and may have ended answering already.
                    if (IsInAnswer)
                    {
                        SelectAnswer();
                        IsCanCelOverSubmit = false;
                    }
                    else
                    {
                        IsCanCelOverSubmit = true;
                    }
                }
            }
            else
            {
                // After answering has ended this stops the countdown and the report poll again and
                // keeps the window open.
                EndAnswering();
            }
        }

        /// <summary>
        /// 结束答题
        /// </summary>
        private void EndAnswering(bool isNormal = true)
        {
            // With isNormal true the window stays open and only the poll stops; with false the
            // close is marked real so the Closing handler does not ask.
            StopTimer();
            IsInAnswer = false;
            if (isNormal)
            {
                DisGetQuestionTimer();
            }
            else
            {
                isRealClose = true;
                Close();
            }
        }
        /// <summary>
        /// 发布问题完成
        /// </summary>
        public void GetFinishQuestion()
        {
            // Does the same as SelectAnswer but does not raise StopAnswerClick.
            StopTimer();
            SelectGd.Visibility = Visibility.Visible;
            StartProTimer();
        }
        private void BtnSetQuestion_Click(object sender, RoutedEventArgs e)
        {
            // isRealClose is left unchanged, so the Closing prompt can still appear while
            // answering runs.
            NeedSetQuestion = true;
            Close();
        }

        public void BtnCloseAnswer_Click(object sender, RoutedEventArgs e)
        {
            // Closes without the prompt and tells the caller no new question is wanted.
            isRealClose = true;
            NeedSetQuestion = false;
            Close();
        }

        public void StartGetQuestionTimer()
        {
            // Any running poll is disposed first, so only one poll runs at a time.
            if (getQuestionTimer != null)
            {
                DisGetQuestionTimer();
            }
            int interval = 3000;
            // The first request goes out after one second and then one every three seconds; each
            // callback starts an async request and returns at its first await, so a slow request
            // can overlap the next one.
            this.getQuestionTimer = new Timer(ConnectGetQuestionTimerInvoker, null, 1000, interval);
        }
        private void ConnectGetQuestionTimerInvoker(object obj)
        {
            // Reads the question set code and join code fields on every tick.
            GetQuestionAnswer(currQuestionSetCode, joinCode);
        }
        /// <summary>
        /// 释放获取问题详情计时器
        /// </summary>
        private void DisGetQuestionTimer()
        {
            try
            {
                // The field is cleared after Dispose so a later call or restart sees no timer.
                if (getQuestionTimer != null)
                {
                    getQuestionTimer.Dispose();
                    getQuestionTimer = null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("释放获取问题详情计时器失败" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Runs off the UI thread as async void, so every failure is caught and logged here. Only a
        /// response with code 1 is applied, by queueing SetQuestionInfo on the Dispatcher.
        /// </summary>
        private async void GetQuestionAnswer(string currQuestionSetCode, string joinCode)
        {
            try
            {
                NewQuestionRepEntity entity = await service.GetQuestionReport(currQuestionSetCode, joinCode);
                logger.Info("GetQuestionAnswer:" + JsonHelper.ToJson(entity));
                if (entity.code == 1)
                {
                    DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
                    {
                        SetQuestionInfo(entity);
                    }), null);
                   
                }
                else
                {
                    quesInfo = null;
                    logger.Error("GetQuestionAnswer Failed!");
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetQuestionAnswer" + ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds all option counts from the full report instead of adding to them, so polling
        /// replaces counts gathered through OnStudentSubmit. An empty or missing answer list leaves
        /// every value unchanged.
        /// </summary>
        private void SetQuestionInfo(NewQuestionRepEntity entity)
        {
            try
            {
                if (entity.data != null && entity.data.answerVos != null && entity.data.answerVos.Count > 0)
                {
                    var lstAnswer = entity.data.answerVos;
                    SubmitStudentCount = lstAnswer.Count;
                    int rightStudCount = 0;
                    foreach (var op in OptionList)
                    {
                        op.SubmitCount = 0;
                    }
                    foreach (var temp in lstAnswer)
                    {
                        // Each report entry is deserialized into a list of AnswerVo, and only its
                        // first element is used; an entry whose flagRight is 1 counts as a correct
                        // student.
                        List<AnswerVo> lstAnswerVo = JsonHelper.ToObject<List<AnswerVo>>(temp);
                        if (lstAnswerVo != null && lstAnswerVo.Count > 0)
                        {
                            var answerVo = lstAnswerVo[0];
                            if (answerVo.flagRight == 1)
                            {
                                rightStudCount++;
                            }
                            var answer = JsonHelper.ToObject<AnswerDetailVo>(answerVo.answer);
                            foreach (var opIndex in answer.answer)
                            {
                                // An out-of-range index skips only that pick, and the student's
                                // other picks are still counted.
                                if (opIndex >= questionInfo.optionList.Count)//标号有问题
                                {
                                    logger.Error("学生提交答案的Index不正确：" + opIndex);
                                    continue;
                                }
                                else
                                {
                                    OptionAccuracyEntity entity1 = OptionList[opIndex];
                                    entity1.SubmitCount++;
                                    double per = entity1.SubmitCount / (double)TotalStudentCount;
                                    // Rates are capped at 1, so 45 picks in a class of 40 show as
                                    // 1.
                                    entity1.Rate = per <= 1 ? per : 1;
                                }
                            }
                        }
                    }
                    if (HasRightAnswer)
                    {
                        // Divides by the submitters, so 7 right out of 10 submitted gives 0.7
                        // whatever the class size.
                        TotalRate = rightStudCount / (double)SubmitStudentCount;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("SetQuestionInfo Error:" + ex.Message, ex);
            }
        }

        private void StartProTimer()
        {
            // The counter is reset on every call, but a new timer is made only when none is
            // running; a second call restarts the count on the existing timer.
            provalue = 0;
            if (proTimer == null)
            {
                int interval = 50; //单位毫秒
                // The first tick comes after 100 ms and then one every 50 ms.
                this.proTimer = new Timer(ConnectQuestionTimerInvoker, null, 100, interval);
            }
        }
        private void ConnectQuestionTimerInvoker(object obj)
        {
            // Invoke runs each step on the UI thread in turn, so provalue and the overlay text are
            // touched by one thread only.
            this.Dispatcher.Invoke(() =>
            {
                provalue += 1;
                txtPro.Text = provalue.ToString();
                // At 100 the timer is disposed and cleared so StartProTimer can create a new one,
                // the overlay is hidden and a normal end is queued.
                if (provalue == 100)
                {
                    proTimer?.Dispose();
                    proTimer = null;
                    SelectGd.Visibility = Visibility.Hidden;
                    DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                    {
                        EndAnswering();
                    }), null);
                }
            });
        }
        /// <summary>
        /// 刷新选项视图
        /// </summary>
        private void RefreshOptionView4TwoLine()
        {
            // Up to four options go in the first row; with more, the first four go in row one and
            // the rest in row two, so six options split into rows of 4 and 2.
            var lst = OptionList;
            OptionListFirst.Clear();
            OptionListSecond.Clear();
            //四个及以下在一排显示
            if (lst.Count <= 4)
            {
                foreach (var op in lst)
                {
                    OptionListFirst.Add(op);
                }
            }
            else
            {
                for (int i = 0; i < lst.Count; i++)
                {
                    var op = lst[i];
                    //第一排
                    if (i <= 3)
                    {
                        OptionListFirst.Add(op);
                    }
                    //第二排
                    else
                    {
                        OptionListSecond.Add(op);
                    }
                }
            }
        }
    }
}
