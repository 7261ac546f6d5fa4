/*
 * Drives a window for answer-card homework by swapping three reusable controls in and out of
 * gridMain: a work list, a create/edit view and a result view. When the window loads, it builds
 * the message helpers and the service, creates the three controls and subscribes to their events,
 * then shows the list. List actions call AnswerCardService and, for stop, delete and
 * publish-answer, use MessageApiHelper to notify the answering clients. The edit view holds
 * questions as structures with sub-questions; saving validates them, flattens them into a
 * QuestionEditInfoEntity and sends it, and publishing always saves first. The isSaving and
 * isPublishing flags guard those awaits against re-entry, and ResponseAnswer updates list counters
 * in place as submissions arrive.
 */
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using jaltatro.Entity.AnswerCard;

using jaltatro.Entity.ImMessage;
using SelveVia.BWebSocket;
using log4net;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using jaltatro.Common;
using System.Collections.ObjectModel;
using jaltatro.Entity;
using jaltatro.Entity.Question;
using jaltatro.CommonControl.Question;
using jaltatro.CommonControl.AnswerCard;
using jaltatro.CommonWindow;

namespace LorvoTix.CommonWindow
{

    /// <summary>
    /// 答题卡
    /// </summary>
    public partial class AnswerCardWindow : Window
    {
        /// <summary>
        /// Shared by every handler's catch block, so failures in this window are logged rather than
        /// shown, unless a handler opens a message box itself.
        /// </summary>
        private ILog logger = LogManager.GetLogger("AnswerCardWindow");
        /// <summary>
        /// Assigned only in AnswerCardWindow_Loaded and used for every remote call, so all handlers
        /// rely on Loaded having finished without an exception.
        /// </summary>
        private AnswerCardService service;

        /// <summary>
        /// pageNo and pageSize are passed unchanged to GetExerciseStudents, and nothing in this
        /// class changes them, so every student list request asks for page 1 with 10 rows.
        /// </summary>
        private int pageNo = 1;
        private int pageSize = 10;

        /// <summary>
        /// Set by each ShowView4 method to whichever control it has just put into gridMain.
        /// </summary>
        private UserControl currView;

        /// <summary>
        /// These three controls are created once in the Init methods and reused, so switching views
        /// only detaches and reattaches them and their internal state survives between visits.
        /// </summary>
        private HomeworkListControl workListView;
        private CreateWorkViewControl createWorkView;
        private TestResultViewControl resultView;

        /// <summary>
        /// Sends the notifications for stop-answering and publish-answer. It is built in Loaded
        /// from the server URL and messageFactory.
        /// </summary>
        private MessageApiHelper messageApiHelper;

        /// <summary>
        /// Built from App.timGroupId and selfUserInfo4Im, so outgoing messages carry this group and
        /// this user.
        /// </summary>
        private MessageFactory messageFactory;
        private User selfUserInfo4Im;

        /// <summary>
        /// Set at the end of ShowView4Result and read by GetStudentList, so it must be assigned
        /// before the student lists are requested.
        /// </summary>
        private AnswerCardWorkEntity currentTestWork;

        /// <summary>
        /// True only while SaveRemoteQuestionsAsync is awaited. The save handler silently ignores a
        /// second click during that time, and the publish handler shows a wait message instead.
        /// </summary>
        private bool isSaving;

        /// <summary>
        /// True only while PublishWork is awaited from the edit view. A second publish click during
        /// that time gets a wait message.
        /// </summary>
        private bool isPublishing;

        /// <summary>
        /// All real setup waits for Loaded, so named XAML elements such as gridMain and
        /// createTestName already exist when the controls are wired.
        /// </summary>
        public AnswerCardWindow()
        {
            InitializeComponent();

            this.Loaded += AnswerCardWindow_Loaded;
        }

        // Window open
        private void AnswerCardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A single try covers the whole setup. If one step throws, the later fields stay null,
            // and handlers that use them fail into their own catch blocks.
            try
            {
                // Describes this client to the messaging layer using values held statically on
                // App, tagged with the Windows device type constant.
                selfUserInfo4Im = new User()
                {
                    avatar = App.avatar,
                    deviceType = Const.DEVICE_TYPE_WINDOWS,
                    userCode = App.userCode,
                    userName = App.userName,
                    userRole = App.userRole
                };

                //消息帮助类
                messageFactory = new MessageFactory(App.timGroupId, selfUserInfo4Im);
                // The helper needs the factory so that each message it sends is addressed to the
                // group and stamped with this user.
                messageApiHelper = new MessageApiHelper(App.serverUrl, messageFactory);

                // The three Init calls must run before ShowView4WorkList, because that method adds
                // workListView to the grid and loads data into it.
                service = new AnswerCardService(null);

                //创建作业列表的界面和事件
                InitAnswerCardListView();

                //创建作业详情的界面和事件
                InitCreateWorkView();

                //创建结果详情的界面和事件
                InitResultView();

                //显示作业列表
                ShowView4WorkList();
            }
            catch (Exception ex)
            {
                logger.Error("AnswerCardWindow_Loaded Error:" + ex.Message, ex);
            }
           
        }

        /// <summary>
        /// WPF's DragMove throws InvalidOperationException unless the left button is down, so the
        /// check limits dragging to left-button presses.
        /// </summary>
        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // 左键按下并移动鼠标 窗体跟随移动
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The edit view's menu is closed before hiding so that it does not stay open over
            // other windows. Hide keeps this instance and its controls for reuse.
            createWorkView.CloseMenu();

            this.Hide();
        }

        // 返回按钮
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes any open menu in the edit view, because that view is detached from the
                // grid by the switch below.
                createWorkView.CloseMenu();

                //默认回到列表界面
                ShowView4WorkList();

                //隐藏返回按钮
                btnBack.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                logger.Error("BtnBack_Click Error:" + ex.Message, ex);
            }
           
        }

        // 顶部头部管理条，拖拽时需要用的
        private void GridTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // 左键按下并移动鼠标 窗体跟随移动
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource != btnClose && e.OriginalSource != btnBack)
            {
                // Presses that start on the close or back button are excluded, so they reach those
                // buttons' Click handlers instead of starting a window drag.
                DragMove();
            }
        }

        #region 作业（以前是课堂作业）的列表及相关管理
        /// <summary>
        /// 创建作业列表的相关事件的订阅
        /// </summary>
        private void InitAnswerCardListView()
        {
            // Subscribes eight list events, one per row or toolbar action. Because this runs only
            // from Loaded, each handler is attached once.
            workListView = new HomeworkListControl();

            workListView.CreateWorkClick += WorkListControl_CreateWorkClick;

            workListView.RefreshWorkClick += WorkListControl_RefreshWorkClick;

            workListView.PublishWorkClick += WorkListControl_PublishWorkClick;

            workListView.EditWorkClick += WorkListControl_EditWorkClick;

            workListView.DeleteWorkClick += WorkListControl_DeleteWorkClick;

            workListView.StopAnswerClick += WorkListControl_StopAnswerClick;

            workListView.PublishAnswerClick += WorkListControl_PublishAnswerClick;

            workListView.ShowResultClick += WorkListControl_ShowResultClick;

            // createTestName is an overlay declared in XAML. Its save callback is the only path
            // that creates a new work.
            createTestName.SaveTestNameClick += CreateTestName_SaveTestNameClick;
        }

        // 点击保存试卷名称按钮
        private async void CreateTestName_SaveTestNameClick(int type, string testName)
        {
            // The overlay is hidden whatever the type. Only type 1 goes on to create a work, so
            // any other type just closes it.
            createTestName.Visibility = Visibility.Collapsed;

            if (type == 1)
            {
                try
                {
                    // CreateWork returns null on any failure and has already logged it. On success
                    // the edit view opens with isLoadQuestion false, because a freshly created
                    // work has no questions to fetch.
                    var work = await CreateWork(testName);
                    if (work != null)
                    {
                        // 跳转到作业详情界面
                        ShowView4CreateWork(work, false);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("CreateWorkClick Error:" + ex.Message, ex);
                }
            }
        }

        // 作业详情
        private void WorkListControl_ShowResultClick(AnswerCardWorkEntity work)
        {
            try
            {
                // Opens the result view for the clicked work; its load steps run asynchronously
                // after this returns.
                ShowView4Result(work);
            }
            catch (Exception ex)
            {
                logger.Error("ShowResultClick Error:" + ex.Message, ex);
            }
           
        }

        // 公布答案
        private async void WorkListControl_PublishAnswerClick(AnswerCardWorkEntity work)
        {
            try
            {
                // Only a message keyed by the work Id is sent; no service call changes the work's
                // status here. A false result is logged and nothing is shown to the user.
                bool result = await messageApiHelper.PublicAnswerCardAnswer(work.Id);
                if (!result)
                {
                    logger.Error("StopAnswerClick Error:" + "发送消息公布答案失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error("PublishAnswerClick Error:" + ex.Message, ex);
            }
            
        }

        // 停止答题
        private async void WorkListControl_StopAnswerClick(AnswerCardWorkEntity work)
        {
            try
            {
                // Works with an Id of 0 or less have no server record, so the click is ignored.
                if (work.Id > 0)
                {
                    // 把作业状态设置为停止答题
                    bool result = await service.UpdateStatus(work.Id.ToString(), 20);
                    // The notification goes out only after the server accepts the status change.
                    // If the server refuses, the user sees a failure box and no message is sent.
                    if (result)
                    {
                        // 开始发送停止答题结束的消息，通知学生端
                        bool result2 = await messageApiHelper.StopAnswerCard(work.Id, work.TestCode);
                        // The server status has already changed at this point, so a failed
                        // notification is only logged and the work stays stopped.
                        if (!result2)
                        {
                            logger.Error("StopAnswerClick Error:" + "发消息通知学生停止答题失败");
                        }
                    }
                    else
                    {
                        EvnevexMessageBox.ShowOk("停止答题失败", this);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("StopAnswerClick Error:" + ex.Message, ex);
            }


        }

        // 删除作业
        private async void WorkListControl_DeleteWorkClick(AnswerCardWorkEntity work)
        {
            try
            {
                if (work.Id > 0)
                {
                    // After a successful delete, the same stop message is sent so that anyone
                    // still answering this work is told to stop, and then the list is reloaded.
                    bool result = await service.DeleteExercise(work.Id);
                    if (result)
                    {
                        // 开始发送停止答题结束的消息，通知学生端
                        bool result2 = await messageApiHelper.StopAnswerCard(work.Id, work.TestCode);
                        if (!result2)
                        {
                            logger.Error("StopAnswerClick Error:" + "发消息通知学生停止答题失败");
                        }

                        // LoadWorkList is async void, so this handler returns before the refreshed
                        // list arrives.
                        LoadWorkList();
                    }
                    else
                    {
                        EvnevexMessageBox.ShowOk("删除作业失败", this);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("DeleteWorkClick Error:" + ex.Message, ex);
            }

        }

        // 编辑作业
        private void WorkListControl_EditWorkClick(AnswerCardWorkEntity work)
        {
            try
            {
                // 跳转到编辑作业的界面
                ShowView4CreateWork(work, true);
            }
            catch (Exception ex)
            {
                logger.Error("EditWorkClick Error:" + ex.Message, ex);
            }
           
        }

        // 发布作业
        private async void WorkListControl_PublishWorkClick(AnswerCardWorkEntity work)
        {
            try
            {
                // QuestionCount here comes from the server's questionCount in the list data. Zero
                // blocks publishing before any remote call is made.
                if (work.QuestionCount == 0)
                {
                    EvnevexMessageBox.ShowOk("该作业未出题，不能发布", this);
                    return;
                }

                // PublishWork returns null both for a null response and for an exception. A
                // non-null result with success false shows the server's own msg.
                var result = await PublishWork(work.Id.ToString());
                if (result != null)
                {
                    if (result.success)
                    {
                        EvnevexMessageBox.ShowOk("发布作业成功", this);

                        // Reloads from the server so the row shows its new status.
                        LoadWorkList();
                    }
                    else
                    {
                        EvnevexMessageBox.ShowOk(result.msg, this);
                    }

                }
                else
                {
                    EvnevexMessageBox.ShowOk("发布作业失败，请稍后重试…", this);
                }
            }
            catch (Exception ex)
            {
                logger.Error("PublishWorkClick Error:" + ex.Message, ex);
            }

        }

        //创建作业
        private void WorkListControl_CreateWorkClick(object sender, RoutedEventArgs e)
        {
            // 打开录入作业标题的界面
            createTestName.Visibility = Visibility.Visible;
        }

        // 刷新作业
        private void WorkListControl_RefreshWorkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // 刷新下列表
                LoadWorkList();
            }
            catch (Exception ex)
            {
                logger.Error("RefreshWorkClick Error:" + ex.Message, ex);
            }

        }

        

        // 列表界面
        private void ShowView4WorkList()
        {
            // A WPF element can have only one parent. Clearing first detaches the previous view so
            // that any of the three reusable controls can be added again later.
            gridMain.Children.Clear();
            gridMain.Children.Add(workListView);

            currView = workListView;

            // 跳转到作业列表界面
            txtTitle.Text = "作业";

            // Every return to the list fetches fresh data, so changes made in the edit view show
            // up.
            LoadWorkList();
        }

        // 读取作业列表
        private async void LoadWorkList()
        {
            // Being async void, this returns to its caller at the first await. The list is
            // replaced only when the data arrives.
            var lstWork = await GetData4WorkList();
            // Receives an empty list, not null, when the request fails or returns nothing.
            workListView.InitWorkList(lstWork);
        }

        /// <summary>
        /// Applies one incoming submission to every list row whose TestCode matches. It adds one
        /// submitter, recomputes the unsubmitted count clamped at 0, marks the row PublishCompleted
        /// when none remain, and folds the new rate into the running average.
        /// </summary>
        public void ResponseAnswer(string testCode, double correctRate)
        {
            foreach( AnswerCardWorkEntity workEntity in workListView.WorkList) {
                if (workEntity.TestCode.Equals(testCode))
                {
                    // Counts are updated in place on the entities the list control already holds,
                    // so no reload is needed.
                    workEntity.SubmitCount += 1;
                    // The result is clamped at 0, so submissions beyond PublishedCopies never
                    // produce a negative count. For example, 40 published with 40 submitted gives
                    // 0.
                    workEntity.UnsubmitCount = workEntity.PublishedCopies-workEntity.SubmitCount> 0 ? workEntity.PublishedCopies - workEntity.SubmitCount : 0;
                    // Reaching 0 unsubmitted moves the row straight to PublishCompleted, whatever
                    // its earlier status was.
                    if(workEntity.UnsubmitCount == 0)
                    {
                        workEntity.WorkStatus = AcWorkStatus.PublishCompleted;
                    }
                    // Running mean in percent: the previous average times the earlier submitter
                    // count, plus the new rate rounded to one decimal times 100, divided by the
                    // new count. For example, an average of 50 over 9 submitters plus a new rate
                    // of 0.83 (rounded to 0.8, so 80) gives (450 + 80) / 10 = 53.
                    workEntity.RightRatePencent  =(workEntity.RightRatePencent * (workEntity.SubmitCount - 1) + Math.Round(correctRate, 1) * 100) / workEntity.SubmitCount;
                }
            }
        }
       

        /// <summary>
        /// 获取作业列表
        /// 必须做的列表信息：创建的卷子名称，状态，正确率（需要发布答案后才能看），提交人数，未提交人数，等候时间（一定要返回一个日期结果，由界面国际化）
        /// </summary>
        /// <returns></returns>
        private async Task<List<AnswerCardWorkEntity>> GetData4WorkList()
        {
            // Starts empty, so callers always get a list, even when the request fails.
            var lstWork = new List<AnswerCardWorkEntity>();
            var result = await service.GetExerciseList();
            // The whole response is serialized into the info log on every load.
            logger.Info(" 获取作业列表:" + JsonHelper.ToJson(result));
            if (result != null)
            {
                // Only code 1 with non-null data is treated as success. Any other response yields
                // the empty list.
                if (result.code == 1 && result.data != null)
                {
                    foreach (var work in result.data)
                    {
                        // Rows flagged with flagDelete equal to 1 are dropped, so deleted works
                        // never reach the list control.
                        if (work.flagDelete != 1)
                        {
                            // Maps server field names onto the entity. submitedCopies becomes
                            // SubmitCount and correctRate becomes RightRatePencent, the same
                            // percent value that ResponseAnswer later averages into.
                            lstWork.Add(new AnswerCardWorkEntity()
                            {
                                Id = work.id,
                                TestCode =work.testCode,
                                WorkName = work.testName,
                                WorkStatus = work.status,
                                RoomId = work.roomId,
                                QuestionCount = work.questionCount,
                                SubmitCount = work.submitedCopies,
                                PublishedCopies = work.publishedCopies,
                                RightRatePencent = work.correctRate
                            });
                        }
                    }
                }
            }
            return lstWork;


        }

        /// <summary>
        /// 创建试卷并获取试卷ID和试卷code
        /// </summary>
        /// <param name="workName"></param>
        /// <returns></returns>
        private async Task<AnswerCardWorkEntity> CreateWork(string workName)
        {
            try
            {
                // A null response makes the code check below throw, and the catch turns that into
                // a null return.
                CreateExerciseResEntity createExerciseRes = await service.CreateExercise(workName);

                logger.Info("创建作业:" + JsonHelper.ToJson(createExerciseRes));
                // Only code 1 counts as created. Any other code logs the server msg and returns
                // null, so no view opens.
                if (createExerciseRes.code == 1)
                {
                    //进入展示页
                    AnswerCardWorkEntity work = new AnswerCardWorkEntity();
                    work.WorkName = workName;
                    // Both identifiers are needed later: Id for publish, delete and question
                    // calls, and TestCode for loading questions and renaming.
                    work.Id = createExerciseRes.data.testId;
                    work.TestCode = createExerciseRes.data.testCode;

                    return work;
                }
                else
                {
                    logger.Error("创建作业失败:" + createExerciseRes.msg);
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("创建作业失败" + ex.Message, ex);
                return null;

            }
        }

        /// <summary>
        /// 前检查（在选课界面确定课程，课程需要没有未完成的作业才能发布新作业）
        /// 也可以从作业列表页进行检查
        /// </summary>
        /// <param name="work"></param>
        /// <returns></returns>
        private async Task<bool> CheckWork(AnswerCardWorkEntity work)
        {
            try
            {

                // Passes through the server's verdict on whether this work may be published. Any
                // exception is reported as false.
                bool result = await service.ExerciseCheck(work.Id.ToString());

                if (result)
                {
                    // true 满足发布作业条件，false 不满足发布条件，有未结束的作业
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("检查作业失败" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 发布作业
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        public async Task<BaseEntity> PublishWork(string testId)
        {
            try
            {
                // This is a pass-through to the service. The null branch and the catch both return
                // null, so callers cannot tell a missing response from an error.
                BaseEntity result = await service.ExercisePublish(testId);

                if (result != null)
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("发布作业失败" + ex.Message, ex);
                return null;
            }
        }
        #endregion

        #region 新建或编辑作业（以前是试卷）
        /// <summary>
        /// 创建作业详情的相关事件的订阅
        /// </summary>
        private void InitCreateWorkView()
        {
            // Wires six edit-view events. Question changes stay local in
            // createWorkView.QuestionList until a save or publish sends them, while sub-question
            // deletes and renames call the server at once.
            createWorkView = new CreateWorkViewControl();
            createWorkView.InsertQuestionClick += CreateWorkView_OnInsertQuestionClick;
            createWorkView.PublishWorkClick += CreateWorkView_PublishWorkClick;
            createWorkView.SaveWorkClick += CreateWorkView_SaveWorkClick;
            createWorkView.DeleteQuestionClick += CreateWorkView_DeleteQuestionClick;
            createWorkView.DeleteSubQuestionClick += CreateWorkView_DeleteSubQuestionClick;
            createWorkView.OnTestNameChanged += CreateWorkView_OnTestNameChanged;
        }

        // 作业题目名称修改
        private bool CreateWorkView_OnTestNameChanged(AnswerCardWorkEntity testWork, string newName)
        {
            try
            {
                // The rename runs on a thread-pool task and the method returns true at once, so
                // the new name is shown before the server confirms it. srcName is read from
                // testWork when the task starts.
                System.Threading.Tasks.Task.Run(async () => {
                    string srcName = testWork.WorkName;

                    // 执行一个保存名称的动作
                    bool result = await UpdateTestName(testWork.TestCode, newName);
                    if (!result)
                    {
                        // createWorkView belongs to the UI thread, so the revert to the earlier
                        // name is marshalled through the Dispatcher rather than set from the task.
                        this.Dispatcher.BeginInvoke(new Action(() => {
                            // 恢复原来的名字
                            createWorkView.WorkName = srcName;
                        }), null);
                    }
                });
                // True only means the rename was scheduled. Failures inside the task are handled
                // by the revert above, not by this catch.
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("CreateWorkView_OnTestNameChanged Error:" + ex.Message, ex);
                return false;
            }
        }
        /// <summary>
        /// 修改作业（答题卡）信息
        /// </summary>
        /// <param name="testCode"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        private async Task<bool> UpdateTestName(string testCode, string newName)
        {
            // The rename is keyed by TestCode, not by the numeric Id.
            return await service.UpdateExercise(testCode, newName); 
        }


        // 删除小问（子题目）
        private async void CreateWorkView_DeleteSubQuestionClick(AnswerCardQuestionEntity subQues, AnswerCardStructureEntity parent)
        {
            try
            {
                // The dialog offers Yes and No, and any result other than MessageBoxResult.OK ends
                // the handler without deleting.
                MessageBoxResult result = EvnevexMessageBox.ShowDialog("您确实要删除这道题目吗？", "提示", MessageBoxButton.YesNo, this);
                if (result != MessageBoxResult.OK)
                {
                    return;
                }

                // A sub-question without a QuestionCode was never saved, so it is only removed
                // locally. A saved one is deleted on the server first, and stays in place if that
                // call fails.
                if (subQues.QuestionCode != null)
                {
                    // 调用删除接口
                    int testId = createWorkView.CurrTestWork.Id;

                    // The server delete takes the work's numeric Id from CurrTestWork together
                    // with the question's code.
                    bool deleteResult = await service.QuestionDelete(testId, subQues.QuestionCode);
                    if (!deleteResult)
                    {
                        EvnevexMessageBox.ShowOk("删除题目失败", this);
                        return;
                    }

                }
                {
                    // With a null parent nothing is removed locally, even after a successful
                    // server delete.
                    if (parent != null)
                    {
                        parent.SubQuestionList.Remove(subQues);
                        // Removing the last sub-question also removes its structure, so an empty
                        // group is never kept in the editor or sent on the next save.
                        if (parent.SubQuestionList.Count == 0)
                        {
                            createWorkView.QuestionList.Remove(parent);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Error("CreateWorkView_DeleteSubQuestionClick Error:" + ex.Message, ex);
            }
        }


        // 不支持删结构, 所以基本不用了
        private void CreateWorkView_DeleteQuestionClick(AnswerCardStructureEntity structure)
        {
            try
            {
                // Drops a whole structure from the editor only. The server learns of it on the
                // next save, since that save no longer includes it.
                createWorkView.QuestionList.Remove(structure);
            }
            catch (Exception ex)
            {
                logger.Error("CreateWorkView_DeleteQuestionClick Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 保存作业（不是发布作业）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CreateWorkView_SaveWorkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ignores clicks while an earlier save is still awaiting the server.
                if (isSaving)
                {
                    return;
                }

                createWorkView.CloseMenu();

                string workName = createWorkView.WorkName;
                var lstStructure = createWorkView.QuestionList.ToList();
                var testWork = createWorkView.CurrTestWork;

                // QuestionCount is set to the number of structures (question groups), not
                // sub-questions. For example, a choice group and a fill group with five questions
                // between them give 2.
                testWork.QuestionCount = lstStructure.Count;

                //执行本地验证
                bool isChecked = lstStructure.All(q => q.IsCompleted());

                if (!isChecked)
                {
                    EvnevexMessageBox.ShowOk("请确保题目的完整性，包括正确答案的设置等", this);
                    isSaving = false;
                    return;
                }


                //执行远程保存
                isSaving = true;
                // isSaving is raised just before the await and cleared right after it, and the
                // catch below also clears it, so an exception during the save does not leave
                // saving blocked.
                bool result = await SaveRemoteQuestionsAsync(testWork, lstStructure);

                isSaving = false;
                if (!result)
                {
                    EvnevexMessageBox.ShowOk("保存题目失败", this);
                    return;
                }

                // 成功后直接进入界面
                ShowView4WorkList();


            }
            catch (Exception ex)
            {
                logger.Error("CreateWorkView_SaveWorkClick Error:" + ex.Message, ex);
                isSaving = false; 
            }
            
        }

        /// <summary>
        /// 保存修改的题目信息
        /// </summary>
        /// <param name="testWork"></param>
        /// <param name="lstStructure"></param>
        /// <returns></returns>
        private async Task<bool> SaveRemoteQuestionsAsync(AnswerCardWorkEntity testWork, List<AnswerCardStructureEntity> lstStructure)
        {
            // The busy indicator covers only the service call and is hidden as soon as the call
            // returns.
            createWorkView.ShowBusyIndicator("保存中...");
            QuestionEditInfoEntity saveQuestionData = GetQuestionEditInfo4Save(testWork.Id, lstStructure);
            var result = await service.SaveQuestionList(saveQuestionData);
            createWorkView.HideBusyIndicator();
           
            // Any non-null response counts as saved; its contents are not inspected.
            if (result == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flattens the editor model into one QuestionEditInfo per sub-question. groupOrder is the
        /// structure's position and orderInGroup is the question's position inside it. For example,
        /// a Choose group with two questions followed by a Fill group with one gives the pairs
        /// (0,0), (0,1) and (1,0).
        /// </summary>
        private QuestionEditInfoEntity GetQuestionEditInfo4Save(int testId, List<AnswerCardStructureEntity> lstStructure)
        {
            QuestionEditInfoEntity result = new QuestionEditInfoEntity();
            Int32 structOrder = 0;
            foreach (var structureItem in lstStructure)
            {
                // Type code and name are derived once per structure and shared by all of its
                // sub-questions.
                string typeCode = QuestionTypeEnumHelper.GetTypeCode(structureItem.QuestionType);
                string typeName = QuestionTypeEnumHelper.GetTypeName(structureItem.QuestionType);

                if (structureItem.SubQuestionList != null && structureItem.SubQuestionList.Count > 0)
                {
                    for (Int32 questionOrder = 0; questionOrder < structureItem.SubQuestionList.Count; questionOrder++)
                    {
                        AnswerCardQuestionEntity question = structureItem.SubQuestionList[questionOrder];

                        QuestionEditInfo subQuestion = new QuestionEditInfo();
                        // The entry is added before it is filled in. The list holds the same
                        // object, so the assignments below still reach it.
                        result.questionEditInfoList.Add(subQuestion);

                        // score carries the group score from the structure, while the per-question
                        // score travels separately in currQuesScore below. The structure and
                        // question version fields are sent back as they were loaded.
                        subQuestion.testInfo = new TestEditInfo()
                        {
                            exerciseId = testId,
                            questionTypeSubject = typeCode,
                            questionTypeSubjectName = typeName,
                            questionTypeSubjectOrg = typeCode,
                            questionTypeSubjectOrgName = typeName,
                            score = structureItem.Score,  //设置的大题分数
                            testQuestionId = question.QuestionId,
                            testStructureId = structureItem.TestStructureId,
                            testStructureCode = structureItem.TestStructureCode,
                            testStructureSysVersion = structureItem.TestStructureSysVersion,
                            testQuestionSysVersion = question.TestQuestionSysVersion,
                        };

                        QuestionEdit questionEdit = new QuestionEdit()
                        {
                            exerciseId = testId,
                            questionCode = question.QuestionCode,
                            difficultyCode = 50, //固定写
                            typeCode = typeCode,
                            isCompleted = true,
                            status = 0,
                            questionTypeSubject = typeCode,
                            questionTypeSubjectOrg = typeCode,
                            questionSource = 20, //固定写
                            currQuesScore = question.Score, //设置的单体分数
                        };
                        subQuestion.questionEdit = questionEdit;


                        // A null QuestionId marks a question the server has not stored yet, so it
                        // is sent as operation 1. Questions that already have an Id are sent as
                        // operation 2.
                        Int32 operateType = question.QuestionId == null ? 1 : 2; //没有questionid 不传 为1（新增）；否则为2（更新）

                        SubQuestionEdit subQuestionEdit = new SubQuestionEdit()
                        {
                            id = question.QuestionId,
                            operateType = operateType,
                            typeAtomCode = typeCode,
                            groupOrder = structOrder,
                            orderInGroup = questionOrder,
                            optionTextId = question.OptionTextId,   //选项原文ID
                            optionTextContent = question.GetOptionsJson(),     //选项原文json
                            answerTextId = question.AnswerTextId,    //答案原文ID
                            answerTextContent = question.GetAnswerJson(),  //答案原文内容
                            blankNum = question.QuestionType == QuestionType.Fill ? question.OptionList.Count : 0, //空的个数，只对填空有效
                        };
                        questionEdit.lstEditQuestion.Add(subQuestionEdit);
                    }
                }
                // Incremented for every structure, including one skipped for having no
                // sub-questions, so groupOrder values can jump.
                structOrder++;
               
            }

            return result;
        }

        /// <summary>
        /// 发布作业按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CreateWorkView_PublishWorkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Publishing is refused while another publish or a save is still awaiting the
                // server.
                if (isPublishing)
                {
                    EvnevexMessageBox.ShowOk("正在发布作业，请稍后…", this);
                    return;
                }

                if(isSaving)
                {
                    EvnevexMessageBox.ShowOk("正在保存题目，请稍后再发布…", this);
                    return;
                }

                createWorkView.CloseMenu();

                string workName = createWorkView.WorkName;
                var lstStructure = createWorkView.QuestionList.ToList();
                var testWork = createWorkView.CurrTestWork;

                testWork.QuestionCount = lstStructure.Count;


                //执行本地验证
                bool isChecked = lstStructure.All(q => q.IsCompleted());

                if (!isChecked)
                {
                    EvnevexMessageBox.ShowOk("请确保题目的完整性，包括正确答案的设置等", this);
                    // Clearing isSaving here has no effect on state, since it was not raised
                    // before this point.
                    isSaving = false;
                    return;
                }


                //执行远程保存
                isSaving = true;
                // Publishing always saves the current editor contents first, so the server
                // publishes exactly what is on screen.
                bool result = await SaveRemoteQuestionsAsync(testWork, lstStructure);

                isSaving = false;


                if (!result)
                {
                    EvnevexMessageBox.ShowOk("保存题目失败", this);
                    return;
                }

                // The count is checked only after the save, so an empty work is still saved and
                // then refused for publishing.
                if (testWork.QuestionCount == 0)
                {
                    EvnevexMessageBox.ShowOk("该作业未出题，不能发布", this);
                    return;
                }

                // 以上需要成功的保存
                isPublishing = true;
                // PublishWork catches its own exceptions and returns null, so isPublishing is
                // always cleared on the next line.
                var publishResult = await PublishWork(testWork.Id.ToString());
                isPublishing = false;
                if (publishResult != null)
                {
                    if (!publishResult.success)
                    {
                        EvnevexMessageBox.ShowOk(publishResult.msg, this);
                        return;
                    }

                    // On success the window returns to the list, which reloads and shows the
                    // published status.
                    ShowView4WorkList();
                    // 开始发送发布作业的消息 - 不需要否则一进作业出题界面就开始计时 了，只需要放发布按钮后发一次即可

                }
                else
                {
                    EvnevexMessageBox.ShowOk("发布作业失败，请稍后再试…", this);
                }
            }
            catch (Exception ex)
            {
                logger.Error("CreateWorkView_PublishWorkClick Error:" + ex.Message, ex);

            }


        }

        // 新增题目界面中选择一种题目新增
        private void CreateWorkView_OnInsertQuestionClick(AnswerCardStructureEntity newStructure)
        {
            try
            {
                // Inserted questions are merged by QuestionType. If a structure of the same type
                // already exists, the new sub-questions are appended to it; otherwise the new
                // structure is added. For example, adding three Choose questions when a Choose
                // group exists grows that group by three and adds no new group.
                AnswerCardStructureEntity matchItem = null;
                if (createWorkView.QuestionList.Count > 0)
                {
                    matchItem = createWorkView.QuestionList.FirstOrDefault(q => q.QuestionType == newStructure.QuestionType);
                }

                if (matchItem != null)
                {
                    foreach (var subItem in newStructure.SubQuestionList)
                    {
                        matchItem.SubQuestionList.Add(subItem);
                    }
                }
                else
                {
                    createWorkView.QuestionList.Add(newStructure);
                }
            }
            catch (Exception ex)
            {
                logger.Error("CreateWorkView_OnInsertQuestionClick Error:" + ex.Message, ex);
            }
           
        }

        /// <summary>
        /// 显示创建（编辑）作业主界面
        /// </summary>
        /// <param name="testWork"></param>
        /// <param name="isLoadQuestion">是否加载作业原有的题目，true-编辑，false-新建</param>
        private async void ShowView4CreateWork(AnswerCardWorkEntity testWork, bool isLoadQuestion)
        {
            // Because this method is async void, the view switch happens at once while the
            // questions load afterward. InitCurrTestWork is called only once loading has finished.
            try
            {
                // 显示返回按钮
                btnBack.Visibility = Visibility.Visible;

                // Detaches whichever view was showing, so the reused createWorkView can be
                // attached.
                gridMain.Children.Clear();
                gridMain.Children.Add(createWorkView);

                currView = createWorkView;

                txtTitle.Text = "创建作业";

                // Only edit mode with a non-empty TestCode fetches questions. A new work opens
                // with whatever the entity already holds.
                if (isLoadQuestion && !string.IsNullOrEmpty(testWork.TestCode))
                {
                    // 读题目信息，并将题目信息填充到testWork中
                    var result = await service.GetExerciseQuestionList(testWork.TestCode);
                    // Only the first chapter's structures are read.
                    if (result != null && result.data != null && result.data.chapterList != null && result.data.chapterList.Any())
                    {
                        var structureList = result.data.chapterList[0].testStructureList;
                        if (structureList != null && structureList.Count > 0)
                        {
                            // QuestionCount becomes the number of non-empty structures built,
                            // which matches how the save handlers count groups.
                            var cardQuestionList = GetAnswerCardQuestionListFromStructures(structureList);
                            testWork.QuestionCount = cardQuestionList.Count;
                            testWork.QuestionList = cardQuestionList;
                        }
                        else
                        {
                            // With no structures, the count is reset to 0 while QuestionList keeps
                            // whatever the entity already held.
                            testWork.QuestionCount = 0;
                        }
                    }

                }

                // Called after the load, so the control receives the filled QuestionList. If the
                // request failed, it receives the work as it was passed in.
                createWorkView.InitCurrTestWork(testWork);
            }
            catch(Exception ex)
            {
                logger.Error("ShowView4CreateWork Error:" + ex.Message, ex);
            }
        
        }

        /// <summary>
        /// 通过结构数据构造页面数据
        /// </summary>
        /// <param name="testStructureList"></param>
        /// <returns></returns>
        private ObservableCollection<AnswerCardStructureEntity> GetAnswerCardQuestionListFromStructures(List<TestStructureEntity> testStructureList)
        {
            // Converts server structures into editor structures, skipping any with no questions.
            // Each kept structure's Score is set to the sum of its questions' scores.
            ObservableCollection<AnswerCardStructureEntity> structs = new ObservableCollection<AnswerCardStructureEntity>();

            foreach (var structItem in testStructureList)
            {
                if (structItem.testQuestionList != null && structItem.testQuestionList.Count > 0)
                {
                    string typeCode = structItem.questionType;
                    QuestionType quesType = QuestionTypeEnumHelper.GetQuestionTypeFromCode(typeCode);
                    string typeName = structItem.questionTypeName;
                    // The server's type name is used when present; otherwise a name is derived
                    // from the parsed type.
                    if (string.IsNullOrEmpty(typeName))
                    {
                        typeName = QuestionTypeEnumHelper.GetTypeName(quesType);
                    }

                    var structure = new AnswerCardStructureEntity()
                    {
                        Name = typeName,
                        QuestionType = quesType,
                        TestStructureId = structItem.testStructureId,
                        TestStructureCode = structItem.testStructureCode,

                    };
                    // Added before its questions are filled. The collection holds the same object,
                    // so the questions added below appear in it.
                    structs.Add(structure);

                    float sumScore = 0;
                    foreach (var subQuesItem in structItem.testQuestionList)
                    {
                        var questionContent = subQuesItem.QuestionContent;
                        // Only the first lstEditQuestion entry is read for option and answer data.
                        var detail = questionContent.lstEditQuestion[0]; //tip：lstEditQuestion每个里面包含一道题，但多次配置不知道怎么样，通常只有一道题有意义

                        var question = new AnswerCardQuestionEntity()
                        {
                            QuestionId = subQuesItem.questionId,
                            Parent = structure,
                            QuestionType = quesType,
                            QuestionCode = subQuesItem.questionCode,
                            Score = subQuesItem.score ?? 0,
                            OptionTextId = detail.optionTextId,
                            AnswerTextId = detail.answerTextId,
                            TestQuestionSysVersion = subQuesItem.testQuestionSysVersion
                        };

                        sumScore += question.Score;
                        structure.SubQuestionList.Add(question);

                        // Judge, Choose and MultiChoose share the same JSON option parsing. Among
                        // the other types only Fill gets options, and any remaining type keeps an
                        // empty OptionList.
                        switch (quesType)
                        {
                            case QuestionType.Judge:
                            case QuestionType.Choose:
                            case QuestionType.MultiChoose:
                                {
                                    //题目内容是个选项的JSON[{"content":"正确","index":"0","noShowIndex":false}
                                    List<OptionEditInfo> optionList = JsonHelper.ToObject<List<OptionEditInfo>>(detail.optionTextContent);
                                    RightAnswerOptionEditInfo rightAnswer = JsonHelper.ToObject<RightAnswerOptionEditInfo>(detail.answerTextContent);
                                    foreach (var optionEntity in optionList) //增加每个题目选项
                                    {
                                        // 正确答案格式 {"answer":[0]}
                                        QuestionOptionEntity item = new QuestionOptionEntity(quesType)
                                        {
                                            Index = optionEntity.index,
                                            Content = optionEntity.content,
                                            IsRightAnswer = false
                                        };
                                        // An option is marked right when its index appears in the
                                        // answer list. For example, a multi-choice answer of [0,2]
                                        // over options 0 to 3 marks options 0 and 2.
                                        if (rightAnswer.answer != null && rightAnswer.answer.Count > 0 && rightAnswer.answer.Contains(optionEntity.index))
                                        {
                                            item.IsRightAnswer = true;
                                        }
                                        question.OptionList.Add(item);
                                    }
                                    break;
                                }
                            default:
                                {
                                    //填空题
                                    if (quesType == QuestionType.Fill)
                                    {
                                        // A missing blankNum gives 0, so no blank entries are
                                        // created.
                                        int blankCount = detail.blankNum.HasValue ? detail.blankNum.Value : 0;//空的个数，只对填空有效

                                        RightAnswerFillEditInfo rightAnswer = JsonHelper.ToObject<RightAnswerFillEditInfo>(detail.answerTextContent);

                                        //填空题答案处理的不一样
                                        for (int blankOrder = 0; blankOrder < blankCount; blankOrder++)
                                        {
                                            QuestionOptionEntity item = new QuestionOptionEntity(quesType)
                                            {
                                                Index = blankOrder,
                                            };

                                            //这个必须要有，以备后面修改再次保存时有答案在
                                            if (rightAnswer.answer != null && rightAnswer.answer.Count > 0 && blankOrder < rightAnswer.answer.Count)
                                            {
                                                // Each blank's accepted answers are joined with
                                                // semicolons into its Content. Blanks beyond the
                                                // length of the answer list keep no Content.
                                                item.Content = string.Join(";", rightAnswer.answer[blankOrder].answer);
                                            }
                                            question.OptionList.Add(item);
                                        }
                                    }

                                    break;
                                }

                        }

                    }
                    // The group score is the sum of its questions, which the save path sends back
                    // as the structure score. For example, three questions worth 2 each give 6.
                    structure.Score = sumScore;
                }
            }

            return structs;
        }
        #endregion

        #region 作业结果
        /// <summary>
        /// 创建试卷详情的相关事件的订阅
        /// </summary>
        private void InitResultView()
        {
            // Only the export event is subscribed for the result view.
            resultView = new TestResultViewControl();
            resultView.ExportStudentListClick += ResultView_ExportStudentListClick;
        }

        // 导出名单
        private void ResultView_ExportStudentListClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 显示作业结果界面
        /// </summary>
        /// <param name="testWork"></param>
        private async void ShowView4Result(AnswerCardWorkEntity testWork)
        {
            // 显示返回按钮
            btnBack.Visibility = Visibility.Visible;

            // Detaches the current view so the reused resultView can be attached.
            gridMain.Children.Clear();
            gridMain.Children.Add(resultView);

            currView = resultView;

            txtTitle.Text = "作业结果";

            // The counts come from the list row and are set before any remote call, so they appear
            // at once.
            resultView.TestWork = testWork;
            resultView.SubmitCount = testWork.SubmitCount;
            resultView.UnsubmitCount = testWork.UnsubmitCount;

            // Either the success flag or code 1 is accepted. If neither holds, or the response is
            // null, resultView.QuestionList is left as it was.
            var result = await service.GetExerciseQuestions(testWork.TestCode);
            if (result != null)
            {
                if (result.success ||result.code ==1 )
                {
                    ObservableCollection<AnswerCardStructureEntity> structs =
                    new ObservableCollection<AnswerCardStructureEntity>();

                    foreach (var structItem in result.data)
                    {
                        // SubQuestionList is given a new collection here, and the loop below fills
                        // it.
                        var structure = new AnswerCardStructureEntity()
                        {
                            Name = structItem.questionTypeName,
                            QuestionType = QuestionTypeEnumHelper.GetQuestionTypeFromCode(structItem.questionType),
                            SubQuestionList = new ObservableCollection<AnswerCardQuestionEntity>()
                        };

                        // 出题的正确率没有
                        foreach (var subQuesItem in structItem.testQuestionList)
                        {
                            // These entities carry only a Rate for display; every other field
                            // keeps its default.
                            var question = new AnswerCardQuestionEntity()
                            {
                                Rate = 0
                            };
                            if (subQuesItem.correctRate !=null)
                            {
                                if (subQuesItem.correctRate.Value > 0)
                                {
                                    // The rate is rounded to two decimals and then scaled to
                                    // percent. For example, 0.4567 becomes 0.46 and then 46. Null
                                    // or non-positive rates stay at 0.
                                    question.Rate = Math.Round(Convert.ToDouble(subQuesItem.correctRate.Value), 2) * 100;
                                }
                            }
                            structure.SubQuestionList.Add(question);
                        }
                        structs.Add(structure);
                    }
                    resultView.QuestionList = structs;
                }
            }

            // Set after the question load and before the student lists, because GetStudentList
            // reads it.
            currentTestWork = testWork;
            // 获取两个学生列表
            GetStudentList(10);
            // Neither call is awaited, so the submitted and unsubmitted lists load concurrently,
            // and each fills its own list when it completes.
            GetStudentList(20);
                
        }

        /// <summary>
        /// 学生详情
        /// </summary>
        /// <param name="status">状态，10 已提交，20 未提交</param>
        private async void GetStudentList(int status)
        {
            List<AnswerCardResultEntity> lstStudent = new List<AnswerCardResultEntity>();

            // Both statuses use the same fixed pageNo and pageSize, so each list shows at most the
            // first 10 students.
            ExerciseStudentEntity exerciseStudent = await service.GetExerciseStudents(currentTestWork.Id.ToString(),status, pageNo, pageSize);
            if (exerciseStudent != null)
            {
                // As with the question results, either the success flag or code 1 is accepted.
                // Otherwise the list stays empty.
                if (exerciseStudent.success || exerciseStudent.code == 1)
                {
                    if (exerciseStudent.data != null)
                    {
                        foreach (var student in exerciseStudent.data)
                        {
                            AnswerCardResultEntity item = new AnswerCardResultEntity();
                            item.StudentName = student.studentName;
                            item.RightRate = student.correctRate;
                            // Organisation and class are not supplied by this response, so they
                            // are blanked.
                            item.OrgName = "";
                            item.ClassName = "";
                            item.SubmitTime = Convert.ToDateTime(student.submitTime);
                            lstStudent.Add(item);
                        }
                    }
                }
            }

            // Status 10 fills the submitted list and passes false, while any other status fills
            // the other list and passes true. OnChangeCurrentSize is subscribed on the status-10
            // path.
            if (10 == status)
            {
                resultView.InitResultStudentList(lstStudent, false);

                resultView.OnChangeCurrentSize += ResultView_OnChangeCurrentSize;
            }
            else
            {
                resultView.InitResultStudentList(lstStudent, true);
            }

        }

        // 全部加载完成
        private void ResultView_OnChangeCurrentSize(int currentSize, int status)
        {
        }
        #endregion

        #region 单元测试数据

        /// <summary>
        /// 创建试卷对象
        /// </summary>
        /// <returns></returns>
        private AnswerCardWorkEntity GetTestData4TestWork()
        {
            
            // A fixed sample whose counts agree: 32 submitted plus 17 unsubmitted make the 49
            // published copies.
            AnswerCardWorkEntity result = new AnswerCardWorkEntity()
            {
                Id = 100,
                WorkName = "查看结果课堂作业003",
                WorkStatus = AcWorkStatus.PublishCompleted,
                SubmitCount = 32,
                UnsubmitCount = 17,
                PublishedCopies = 49,
                RightRatePencent = 57


            };
            return result;
        }

        /// <summary>
        /// 创建作业列表的封装对象
        /// </summary>
        /// <returns></returns>
        private List<AnswerCardWorkEntity> GetTestData4WorkList()
        {
            // Builds six sample rows, one for each AcWorkStatus case the list displays, plus a row
            // with CanEdit false.
            List<AnswerCardWorkEntity> result = new List<AnswerCardWorkEntity>();

            // Ids are taken from i++, so the six rows get Ids 0 to 5 in the order they are added.
            int i = 0;
            // 正常情况ok
            result.Add(new AnswerCardWorkEntity()
            {
                Id = i++,
                WorkName = "未发布作业001",
                WorkStatus = AcWorkStatus.EditNotPublish,
                QuestionCount = 5
            });

            // 异常被淘汰的情况 - 是鸽掉旧作业而自动创建的新作业
            result.Add(new AnswerCardWorkEntity()
            {
                Id = i++,
                WorkName = "未发布作业002",
                WorkStatus = AcWorkStatus.EditNotPublish,
                CanEdit = false, //此作业已开始未完成的作业鸽掉
                QuestionCount = 5
            });

            // 正在进行中
            result.Add(new AnswerCardWorkEntity()
            {
                Id = i++,
                WorkStatus = AcWorkStatus.AnsweringInProgress,
                WorkName = "回答中作业002",
                QuestionCount = 5,

                SubmitCount = 21,  // 已经有21 人提交作业了
                UnsubmitCount = 40, // 还差40 个同学没有提交作业
                RightRatePencent = 60.1  // 已经提交的同学中，平均对 了 60.1% 的概率

            });

            // 已经提交 - 尚未公布答案， 注意此时由于做题完成，出现了确定公布答案的按钮
            result.Add(new AnswerCardWorkEntity()
            {
                Id = i++,
                WorkStatus = AcWorkStatus.AnsweringIsCompleted,
                WorkName = "等待作业003",
                QuestionCount = 5,


                SubmitCount = 40,  // 已经有40 人提交作业了
                UnsubmitCount = 0, // 所有同学都已提交作业
                RightRatePencent = 23.0,  // 已经提交的同学中，平均对 了 23% 的概率

                WaitTime = 12  // 已经等待了12 小时

            });

            // 已经提交 - 尚未公布答案， 注意此时由于做题完成，出现了确定公布答案的按钮
            result.Add(new AnswerCardWorkEntity()
            {
                Id = i++,
                WorkStatus = AcWorkStatus.IsCompletedNotPublish,
                WorkName = "未公布答案作业004",
                QuestionCount = 5,


                SubmitCount = 40,  // 已经有40 人提交作业了
                UnsubmitCount = 0, // 所有同学都已提交作业
                RightRatePencent = 23.0,  // 已经提交的同学中，平均对 了 23% 的概率

                WaitTime = 12  // 已经等待了12 小时
            });

            // 完成批改
            result.Add(new AnswerCardWorkEntity()
            {
                Id = i++,
                WorkStatus = AcWorkStatus.PublishCompleted,
                WorkName = "公布答案作业005",
                QuestionCount = 5,


                SubmitCount = 40,  // 已经有40 人提交作业了
                UnsubmitCount = 0, // 所有同学都已提交作业
                RightRatePencent = 23.0,  // 已经提交的同学中，平均对 了 23% 的概率

                WaitTime = 12  // 已经等待了12 小时

            });


            return result;

        }

        /// <summary>
        /// 创建试题列表
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<AnswerCardStructureEntity> GetTestData4QuestionList()
        {
            // Builds four sample groups: 3 single-choice, 20 multi-choice, 2 fill and 2 judge
            // questions, each with a preset Rate.
            ObservableCollection<AnswerCardStructureEntity> result = new ObservableCollection<AnswerCardStructureEntity>();

            // 类型为选择；
            AnswerCardStructureEntity qsParent = new AnswerCardStructureEntity()
            {
                Name = "选择题目01",
                QuestionType = QuestionType.Choose
            };
            qsParent.SubQuestionList.Add(new AnswerCardQuestionEntity()
            {
                QuestionType = QuestionType.Choose,
                OptionList = TestChooseOption(QuestionType.Choose),
                Rate = 0.22
            });
            qsParent.SubQuestionList.Add(new AnswerCardQuestionEntity()
            {
                QuestionType = QuestionType.Choose,
                OptionList = TestChooseOption(QuestionType.Choose),
                Rate = 0.43
            });
            qsParent.SubQuestionList.Add(new AnswerCardQuestionEntity()
            {
                QuestionType = QuestionType.Choose,
                OptionList = TestChooseOption(QuestionType.Choose, 5),
                Rate = 0.578
            });
            result.Add(qsParent);

            // 类别为多选题
            AnswerCardStructureEntity qsParent02 = new AnswerCardStructureEntity()
            {
                Name = "多选题02",
                QuestionType = QuestionType.MultiChoose,
            };
            // Each pass adds two questions, so ten passes give 20. Their rates step from 0.51 to
            // 0.69 and from 0.33 to 0.60.
            for (int i = 0; i < 10; i++)
            {
                qsParent02.SubQuestionList.Add(new AnswerCardQuestionEntity()
                {
                    QuestionType = QuestionType.MultiChoose,
                    OptionList = TestChooseOption(QuestionType.MultiChoose, 6),
                    Rate = 0.51 + i * 0.02
                });
                qsParent02.SubQuestionList.Add(new AnswerCardQuestionEntity()
                {
                    QuestionType = QuestionType.MultiChoose,
                    OptionList = TestChooseOption(QuestionType.MultiChoose, 6),
                    Rate = 0.33 + i * 0.03
                });
            }

            result.Add(qsParent02);

            // 填空
            AnswerCardStructureEntity qsParent03 = new AnswerCardStructureEntity()
            {
                Name = "填空题目03",
                QuestionType = QuestionType.Fill
            };
            qsParent03.SubQuestionList.Add(new AnswerCardQuestionEntity()
            {
                QuestionType = QuestionType.Fill,
                OptionList = TestBlankList(3),
                Rate = 0.81
            });
            qsParent03.SubQuestionList.Add(new AnswerCardQuestionEntity()
            {
                QuestionType = QuestionType.Fill,
                OptionList = TestBlankList(5),
                Rate = 0.91
            });
            result.Add(qsParent03);


            // 判断
            AnswerCardStructureEntity qsParent04 = new AnswerCardStructureEntity()
            {
                Name = "判断题04",
                QuestionType = QuestionType.Judge
            };
            qsParent04.SubQuestionList.Add(new AnswerCardQuestionEntity()
            {
                QuestionType = QuestionType.Judge,
                OptionList = TestJudgeOptionList(),
                Rate = 1.0
            });
            qsParent04.SubQuestionList.Add(new AnswerCardQuestionEntity()
            {
                QuestionType = QuestionType.Judge,
                OptionList = TestJudgeOptionList(),
                Rate = 0.93
            });
            result.Add(qsParent04);

            return result;
        }

        // 创建单选 或 多选 的选项列表
        private List<QuestionOptionEntity> TestChooseOption(QuestionType quesType, int count = 4)
        {
            // Options are labelled with successive letters of key, and Substring throws once i
            // reaches its length of 14, so count must not exceed 14.
            string key = "ABCDEFGHIJKLMN"; //14个
            List<QuestionOptionEntity> result = new List<QuestionOptionEntity>();
            for (int i = 0; i < count; i++)
            {
                QuestionOptionEntity option = new QuestionOptionEntity(quesType)
                {
                    Index = i,
                    Content = key.Substring(i, 1)
                };
                result.Add(option);

            }
            return result;
        }

        // 创建填空的空列表
        private List<QuestionOptionEntity> TestBlankList(int count = 4)
        {
            // Creates count blank entries with indexes 0 to count-1 and empty content.
            List<QuestionOptionEntity> result = new List<QuestionOptionEntity>();
            for (int i = 0; i < count; i++)
            {
                QuestionOptionEntity option = new QuestionOptionEntity(QuestionType.Fill)
                {
                    Index = i,
                    Content = "" //填空的初始化无需断言
                };
                result.Add(option);

            }
            return result;
        }

        // 创建判断题的选项
        private List<QuestionOptionEntity> TestJudgeOptionList()
        {
            // Always creates two options, index 0 and index 1, with fixed content for each.
            List<QuestionOptionEntity> result = new List<QuestionOptionEntity>();
            for (int i = 0; i < 2; i++)
            {
                QuestionOptionEntity option = new QuestionOptionEntity(QuestionType.Judge)
                {
                    Index = i,
                    Content = i == 0 ? "正确" : "错误"
                };
                result.Add(option);

            }
            return result;
        }

        /// <summary>
        /// 创建结果列表
        /// </summary>
        /// <returns></returns>
        private List<AnswerCardResultEntity> TestResultData()
        {
            // Builds 10 submitted rows with RightRate from 0.67 to 0.76, then 15 unsubmitted rows
            // with a null SubmitTime and RightRate, 25 rows in all.
            List<AnswerCardResultEntity> result = new List<AnswerCardResultEntity>();

            for (int i = 0; i < 10; i++)
            {
                AnswerCardResultEntity item = new AnswerCardResultEntity()
                {
                    StudentName = "学生" + i,
                    ClassName = "高三（" + (i + 1) + "）班",
                    OrgName = "示例实验学校",
                    SubmitTime = DateTime.Now,
                    RightRate = 0.67 + i / 100.0,
                    IsSubmit = true
                };
                result.Add(item);
            }

            // 未提交
            for (int i = 0; i < 15; i++)
            {
                AnswerCardResultEntity item = new AnswerCardResultEntity()
                {
                    StudentName = "没提交学生" + i,
                    ClassName = "高三（" + (i + 1) + "）班",
                    OrgName = "示例实验学校",
                    SubmitTime = null,
                    RightRate = null,
                    IsSubmit = false
                };
                result.Add(item);
            }
            return result;
        }
        #endregion



    }
}
