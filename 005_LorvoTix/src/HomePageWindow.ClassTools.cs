/*
 * Implements the classroom tools of the main teaching window: chat history loading, file download,
 * mic-link and student screen-lock switches, desktop monitoring, the countdown timer, pen and
 * shape settings, help requests, the quiz flow and hiding course resources. Most handlers first
 * close the tool or help popup and then await a call on messageApiHelper or roomService. They
 * change buttons and InteractiveInfo flags only when that call succeeds. The quiz flow shares
 * quesWindow, ansWin, isAnswering and currQuestionSetCode: BtnStart_Click starts a question set,
 * ShowAnsweringWindow opens the live window, and the stop, end and close handlers finish it once.
 */
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.CommonWindow.Question;
using jaltatro.Entity;
using jaltatro.Entity.Question;
using jaltatro.Entity.Room;
using jaltatro.Help;
using jaltatro.Help.HttpHelper;
using LorvoTix.CommonInfo;
using LorvoTix.CommonWindow;
using LorvoTix.Entity;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        /// <summary>
        /// Rebuilds the chat panel from the server history. It clears the panel before awaiting, so
        /// a failed or empty response leaves it empty. Async void, so every failure must be caught
        /// and logged here.
        /// </summary>
        private async void GetChatHistory()
        {
            try
            {
                this.chatArea.ClearChatMsgList();
                // A null model and a code other than 1 are both logged as a failure and add
                // nothing.
                RoomChatHis model = await roomService.GetChatHistory();
                List<ChatMsgListItemEntity> chatList = new List<ChatMsgListItemEntity>();
                if (model != null)
                {
                    if (model.code == 1)
                    {
                        foreach (Chathis item in model.data)
                        {
                            // Keeps only items whose suggestion is null or exactly "pass"; any
                            // other value skips the message.
                            if (item.suggestion != null && item.suggestion != "pass")
                            {
                                continue;
                            }
                            // Prefers the live entry from the online list so the message shares
                            // that user's current state; otherwise it builds a temporary offline
                            // entry from the history data.
                            OnlineUserEntity user = this.chatArea.FindOnlineUserByCode(item.user.userCode);
                            if (user == null)
                            {
                                user = new OnlineUserEntity()
                                {
                                    userCode = item.user.userCode,
                                    avatar = item.user.avatar,
                                    userName = item.user.userName,
                                    userRole = item.user.userRole,
                                    deviceType = item.user.deviceType,
                                    isTemp = true,
                                    isOnline = false
                                };
                                string url = item.user.avatar;
                                // The raw avatar URL copied above is replaced by whatever
                                // CommonHelper.GetAvatar resolves for this user code.
                                user.avatar = CommonHelper.GetAvatar(url, user.userCode);
                            }
                            // messageJSON is parsed dynamically; the branch below reads content
                            // for rich text and path for images, so the field that is used depends
                            // on the type.
                            dynamic msgObj = Newtonsoft.Json.JsonConvert.DeserializeObject(item.messageJSON);
                            // Only type 10 is treated as rich text; every other type value goes to
                            // the image branch.
                            if (item.type == 10)//富文本
                            {
                                ChatMsgListItemEntity msgItem = new ChatMsgListItemEntity(user);
                                // Marks the sender's own messages by comparing the sender code
                                // with the logged-in user code.
                                msgItem.IsMe = App.userCode == item.user.userCode;
                                msgItem.IsFirst = false;
                                msgItem.Content = msgObj.content;
                                msgItem.MsgType = "rtf";
                                ChatMsgListItemEntity currItem = msgItem;
                                // For a private message, a target that is the current user gets a
                                // fixed label with role 0 instead of their own name and role.
                                if (item.flagPrivateChat == 1)//私聊
                                {
                                    currItem.IsPrivate = true;
                                    if (item.toUser.userCode == App.userCode)
                                    {
                                        currItem.ChatToName = "我";
                                        currItem.ChatToRole = 0;
                                    }
                                    else
                                    {
                                        currItem.ChatToName = item.toUser.userName;
                                        currItem.ChatToRole = item.toUser.userRole;
                                    }
                                }
                                chatList.Add(currItem);
                            }
                            else//图片
                            {
                                ChatMsgListItemEntity msgItem = new ChatMsgListItemEntity(user);
                                msgItem.IsMe = App.userCode == item.user.userCode;
                                msgItem.IsFirst = false;
                                msgItem.RemoteImageHref = msgObj.path;
                                msgItem.MsgType = "image";
                                ChatMsgListItemEntity currItem = msgItem;
                                if (item.flagPrivateChat == 1)//私聊
                                {
                                    currItem.IsPrivate = true;
                                    if (item.toUser.userCode == App.userCode)
                                    {
                                        currItem.ChatToName = "我";
                                        currItem.ChatToRole = 0;
                                    }
                                    else
                                    {
                                        currItem.ChatToName = item.toUser.userName;
                                        currItem.ChatToRole = item.toUser.userRole;
                                    }
                                }
                                chatList.Add(currItem);
                            }
                        }
                        // All kept messages are handed to the chat area in one batch, in server
                        // order.
                        this.chatArea.AddChatMsg(chatList);
                    }
                    else
                    {
                        logger.Error("GetChatHistory失败!");
                    }
                }
                else
                {
                    logger.Error("GetChatHistory失败!");
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetChatHistory Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Requests the room's pull-stream address and logs the whole response. It only logs an
        /// error when code is not 1, and nothing else uses the result here.
        /// </summary>
        private async void GetPullS()
        {
            try
            {
                RoomPullStreamEntity result = await roomService.GetRoomPullStream();
                logger.Info(JsonHelper.ToJson(result));
                if (result.code != 1)
                {
                    logger.Error("StartRecord:获取拉流地址失败!");
                }

            }
            catch (Exception ex)
            {
                logger.Error("GetPullS" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="downUrl"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public Task<bool> DownLoadFile(string downUrl, string filepath)
        {
            // Runs the blocking download and the file write on the thread pool so the caller can
            // await a bool without freezing the UI. Errors never propagate and come back as false.
            Task<bool> task = Task.Run(() =>
            {
                try
                {
                    byte[] arrByte;
                    var headers = new NameValueCollection();
                    // Sends the app's session cookie as a request header so the download is made
                    // as the logged-in user.
                    headers.Add(App.cookieKey, App.cookieVal);
                    logger.Info("开始下载文件:url=" + downUrl);
                    HttpFileHelp hp = new HttpFileHelp();
                    // The whole file is buffered in memory before anything is written to disk.
                    hp.DownData(fileUrl: downUrl, arrByte: out arrByte, headers: headers);//下载文件至字节数组
                    //保存文件  
                    using (FileStream fs = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        fs.Write(arrByte, 0, arrByte.Length);
                    }
                    logger.Info("下载完成: url=" + downUrl + ", filepath=" + filepath);
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error("DownLoadFile:" + ex.Message, ex);
                    return false;
                }
            });
            return task;
        }

        #region 课堂互动

        //允许连麦
        private async void btnAllowHandup_Click(object sender, RoutedEventArgs e)
        {
            // Closes the popup first, then asks the server to allow mic linking. The allow buttons
            // are swapped for the forbid buttons only after the server confirms.
            try
            {
                this.popTool.IsOpen = false;
                logger.Info("允许连麦");
                bool isSuccess = await messageApiHelper.UpdateMicLinkStatus(true);
                if (isSuccess)
                {
                    // InteractiveInfo.HandUpState is the shared flag other code reads for the
                    // current mic-link mode.
                    InteractiveInfo.HandUpState = true;//设置当前是允许连麦状态
                    this.btnAllowHandUpSmall.Visibility = Visibility.Collapsed;//关闭允许按钮
                    this.btnAllowHandUp.Visibility = Visibility.Collapsed;
                    this.btnForbidHandUpSmall.Visibility = Visibility.Visible;//打开禁止按钮
                    this.btnForbidHandUp.Visibility = Visibility.Visible;
                }
                else
                {
                    logger.Info("允许连麦:更新连麦开关消息接口调用失败");
                }
                // Runs whether or not the call succeeded, and disables the forbid buttons for 3
                // seconds so an immediate opposite click cannot be sent.
                LimitButtonClick(btnForbidHandUp, btnForbidHandUpSmall);
            }
            catch (Exception ex)
            {
                logger.Error("允许连麦Error:" + ex.Message, ex);
            }
        }

        //禁止连麦
        private async void btnForbidHandup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.popTool.IsOpen = false;
                logger.Info("禁止连麦");
                // Mirror of the allow handler: sends false, swaps the buttons back on success and
                // then disables the allow buttons for 3 seconds.
                bool isSuccess = await messageApiHelper.UpdateMicLinkStatus(false);
                if (isSuccess)
                {
                    InteractiveInfo.HandUpState = false;//设置当前是禁止连麦状态
                    this.btnForbidHandUpSmall.Visibility = Visibility.Collapsed;//关闭禁止连麦按钮
                    this.btnForbidHandUp.Visibility = Visibility.Collapsed;
                    this.btnAllowHandUpSmall.Visibility = Visibility.Visible;//打开允许按钮
                    this.btnAllowHandUp.Visibility = Visibility.Visible;
                }
                else
                {
                    logger.Info("禁止连麦:更新连麦开关消息接口调用失败");
                }
                LimitButtonClick(btnAllowHandUp, btnAllowHandUpSmall);
            }
            catch (Exception ex)
            {
                logger.Error("禁止连麦Error:" + ex.Message, ex);
            }
        }

        private void BtnOpenStuLocker_Click(object sender, RoutedEventArgs e)
        {
            this.popTool.IsOpen = false;
            // Locking is refused with a toast until class has started.
            if (!InteractiveInfo.IsStartClass)
            {
                ShowToast("请先点击上课", WindowToast.information);
                return;
            }
            DoLockStudentScreen();
        }

        /// <summary>
        /// 锁定学生端屏幕
        /// </summary>
        private async void DoLockStudentScreen()
        {
            bool isSuccess = await messageApiHelper.StudentScreenLock4Msg(true);
            if (!isSuccess)
            {
                logger.Info($"{App.AppParams.StudentName}锁屏消息接口调用失败");
                ShowToast("锁屏失败", WindowToast.information);
                return;

            }
            this.btnLockSmall.Visibility = Visibility.Collapsed;
            this.btnOpenStuLocker.Visibility = Visibility.Collapsed;
            this.btnUnLockSmall.Visibility = Visibility.Visible;
            this.btnCloseStuLocker.Visibility = Visibility.Visible;
            // The newly shown unlock buttons are disabled for 3 seconds to block an instant
            // unlock.
            LimitButtonClick(btnUnLockSmall, btnCloseStuLocker);
            InteractiveInfo.IsStuLockScreen = true;
        }
        private void BtnCloseStuLocker_Click(object sender, RoutedEventArgs e)
        {
            this.popTool.IsOpen = false;
            this.DoUnlockStudentScreen();
        }

        /// <summary>
        /// 解锁学生端屏幕
        /// </summary>
        private async void DoUnlockStudentScreen()
        {
            bool isSuccess = await messageApiHelper.StudentScreenLock4Msg(false);
            if (!isSuccess)
            {
                logger.Info($"解锁：{App.AppParams.StudentName}锁屏消息接口调用失败");
                ShowToast("解锁失败", WindowToast.information);
                return;
            }
            this.btnUnLockSmall.Visibility = Visibility.Collapsed;
            this.btnCloseStuLocker.Visibility = Visibility.Collapsed;
            this.btnLockSmall.Visibility = Visibility.Visible;
            this.btnOpenStuLocker.Visibility = Visibility.Visible;
            LimitButtonClick(btnLockSmall, btnOpenStuLocker);
            InteractiveInfo.IsStuLockScreen = false;
        }

        private void BtnDesktopMonitor_Click(object sender, RoutedEventArgs e)
        {
            this.popTool.IsOpen = false;
            // App.MessageClassWatch switches the feature on or off; when it is off the click is
            // only logged.
            if (App.MessageClassWatch)
            {
                if (!InteractiveInfo.IsStartClass)
                {
                    // The toast is queued through the dispatcher, unlike the direct ShowToast used
                    // by the other tools.
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                     {
                         toast.ShowToast(WindowToast.information, "请先点击上课");
                     }));
                    return;
                }
                try
                {
                    // Creating the screenshot record runs on a started Task so the click returns
                    // at once; CreateScreenShotRecord logs its own errors.
                    Task task = new Task(() =>
                    {
                        this.CreateScreenShotRecord();
                    });
                    task.Start();
                }
                catch (WebException webEx)
                {
                    logger.Error("创建截屏记录" + webEx.Message);
                }

            }
            else
            {
                logger.Info(" 桌面监控 关");
            }
        }

        private void CreateScreenShotRecord()
        {
            try
            {
                logger.Info("开始创建截屏批次");
                // The null-conditional call does nothing when thisApp is null.
                thisApp?.BusinessCallbacks.CreateScreenShotRecord();
            }
            catch (Exception ex)
            {
                logger.Error("CreateScreenShotRecord失败" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Takes the screenshot batch id and forwards it through the desktop-watch message. A null
        /// or empty id is logged as a failed batch and sends nothing.
        /// </summary>
        public async void ReceiveScreenshotBatchFromBusiness(string screenshotBatch)
        {
            if (string.IsNullOrEmpty(screenshotBatch))
            {
                logger.Info("ReceiveScreenshotBatchFromBusinezz 创建截屏批次失败");
                return;
            }
            //创建截屏批次成功
            logger.Info("ReceiveScreenshotBatchFromBusinezz 创建截屏批次成功：" + screenshotBatch);
            bool b = await messageApiHelper.ClassDesktopWatch4Msg(screenshotBatch);
            if (!b)
            {
                logger.Info("桌面监控调用消息接口失败");
            }
        }

        /// <summary>
        /// At most one timer window exists at a time; its Closed handler resets this to null so the
        /// next click builds a fresh one.
        /// </summary>
        private TimerWindow timerWindow;
        private void btnTime_Click(object sender, RoutedEventArgs e)
        {
            this.popTool.IsOpen = false;
            // A second click while the timer exists only shows it again and keeps its current
            // time.
            if (this.timerWindow != null)
            {
                this.timerWindow.Show();
                return;
            }

            int iNumMinTens = 0;
            int iNumMinUnits = 0;
            int iNumSecondTens = 0;
            int iNumSecondUnits = 0;
            try
            {
                //分钟十位
                iNumMinTens = Convert.ToInt32(ConfigurationManager.AppSettings["numMinTens"]);
                //分钟个位
                iNumMinUnits = Convert.ToInt32(ConfigurationManager.AppSettings["numMinUnits"]);
                //秒钟十位
                iNumSecondTens = Convert.ToInt32(ConfigurationManager.AppSettings["numSecondTens"]);
                //秒钟个位
                iNumSecondUnits = Convert.ToInt32(ConfigurationManager.AppSettings["numSecondUnits"]);

                timerWindow = new TimerWindow();
                timerWindow.Closed += (ss, ee) =>
                {
                    timerWindow = null;
                };
                // Owned by the drawing window so it stays above the drawing surface.
                timerWindow.Owner = this.drawWindow;
                timerWindow.SetInitTime(iNumMinTens, iNumMinUnits, iNumSecondTens, iNumSecondUnits);
                timerWindow.Show();
            }
            catch (Exception ex)
            {
                logger.Error("初始化计时器时间失败" + ex.Message, ex);
            }
        }

        private void btnCheckStudent11_Click(object sender, RoutedEventArgs e)
        {
        }
        private void btnCheckStudent22_Click(object sender, RoutedEventArgs e)
        {
            // Disposes the question timer if one exists and drops the reference so it is not used
            // again.
            questionTimer?.Dispose();
            questionTimer = null;
        }

        private void btnCanPen_Click(object sender, RoutedEventArgs e)
        {
            this.SetCanvasCurrPencil();
        }

        /// <summary>
        /// Unchecks the screen-share, course and tool toggles so their panels close, then hands the
        /// current pencil size and colour to the drawing window.
        /// </summary>
        private void SetCanvasCurrPencil()
        {
            this.btnShareScreen.IsChecked = false;
            this.btnCourse.IsChecked = false;
            this.btnTool.IsChecked = false;
            drawWindow.SetSizeAndColorPencil(currPencilSize, CurrPencilColor);
        }

        private void SetCanvasCurrGraphical()
        {
            this.btnShareScreen.IsChecked = false;
            this.btnCourse.IsChecked = false;
            this.btnTool.IsChecked = false;
            // With no shape selected, the toggles are cleared but no shape tool is set.
            if (currentShape != shape.none)
            {
                this.SetGraphicalDrawProp();
            }
        }

        /// <summary>
        /// 设置当前图形绘制属性
        /// </summary>
        private void SetGraphicalDrawProp()
        {
            // Does nothing until the drawing window and its canvas exist. Each of the four shapes
            // maps to its own draw-window call with the current graphical colour and size; any
            // other value leaves the tool unchanged.
            if (this.drawWindow != null && this.drawWindow.canvas != null)
            {
                if (currentShape == shape.circular)
                {
                    this.drawWindow.Circular_Click(this.currGraphicalColor, this.currGraphicalSize);
                }
                else if (currentShape == shape.rectangle)
                {
                    this.drawWindow.Rectangle_Click(this.currGraphicalColor, this.currGraphicalSize);
                }
                else if (currentShape == shape.triangle)
                {
                    this.drawWindow.Triangle_Click(this.currGraphicalColor, this.currGraphicalSize);
                }
                else if (currentShape == shape.line)
                {
                    this.drawWindow.TLine_Click(this.currGraphicalColor, this.currGraphicalSize);
                }
            }
        }

        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            // Only closes the other toggles; choosing the colour itself happens elsewhere.
            this.btnShareScreen.IsChecked = false;
            this.btnCourse.IsChecked = false;
            this.btnTool.IsChecked = false;
        }

        private void popGraphical_Closed(object sender, EventArgs e)
        {
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.popHelp.IsOpen = true;
            }
            catch (Exception ex)
            {
                logger.Error("btnHelp_Click:" + ex.Message, ex);
            }
        }

        private async void btnAskAssistant_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the help request to the assistant and tells the user whether it went
                // through. The popup is closed before the await so it does not stay open while
                // waiting.
                this.popHelp.IsOpen = false;
                bool isSuccess = await messageApiHelper.ForHelp();
                if (!isSuccess)
                {
                    logger.Info("求助助教消息接口调用失败");
                    ShowToast("求助助教失败", WindowToast.error);
                    return;
                }
                ShowToast("求助助教成功，请等待助教与您联系", WindowToast.information);
            }
            catch (Exception ex)
            {
                logger.Error("求助助教Error：" + ex.Message, ex);
            }
        }
        private void btnAskSupport_Click(object sender, RoutedEventArgs e)
        {
            this.popHelp.IsOpen = false;
            // Keeps a single support window: it is created once with room name, id, DPI scale and
            // help URL, and reused until its Closed handler resets the field.
            if (this.infowin == null)
            {
                this.infowin = new InfoMessageWindow(App.roomName, App.roomId, App.dpiScale, InteractiveInfo.HelpUrl);
                this.infowin.Owner = this.drawWindow;
                this.infowin.Closed += (s, args) =>
                {
                    this.infowin = null;
                };
                this.infowin.Show();
            }
            else
            {
                this.infowin?.Show();
            }
        }
        private void btnAnswerCard_Click(object sender, RoutedEventArgs e)
        {
            this.popTool.IsOpen = false;
            // The question-set window needs a started class.
            if (!InteractiveInfo.IsStartClass)
            {
                ShowToast("请先上课", WindowToast.information);
                return;
            }
            // The set-question window is created once and BtnStart_Click is attached only at
            // creation, so reusing the window does not add the handler twice. Reuse resets it
            // instead.
            if (this.quesWindow == null)
            {
                this.quesWindow = new SetQuestionWindow();
                this.quesWindow.Owner = this.drawWindow;
                this.quesWindow.Topmost = true;
                this.quesWindow.btnStart.Click += BtnStart_Click;
            }
            else
            {
                this.quesWindow.Reset();
            }
            // While a question set is running, the click only shows a toast and returns, after the
            // Reset above has already run.
            if (isAnswering)
            {
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    this.toast.ShowToast(WindowToast.information, "正在答题中...");
                }));
                return;
            }

            // ShowDialog is queued on the dispatcher so the modal loop starts after this click
            // handler returns.
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                this.quesWindow.ShowDialog();
            }));
        }

        private void btnAnswerSheet_Click(object sender, RoutedEventArgs e)
        {
            this.popTool.IsOpen = false;
            // The answer-card window is created once with this window as owner and shown again on
            // later clicks.
            if (this.answerCardWin == null)
            {
                this.answerCardWin = new AnswerCardWindow();
                this.answerCardWin.Owner = this;
            }
            this.answerCardWin.Show();
        }
        //开始答题按钮
        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the set-question window validates its input. A question set
            // is only created when it also reports isStartAnswer.
            bool b = this.quesWindow.CanStartAnswer();
            if (!b)
                return;

            if (quesWindow.isStartAnswer)
            {
                quesInfo = this.quesWindow.GetQuestionInfo();
                // flagShowAnswer is passed as 1 for true and 0 for false.
                CreateQuestionAnswer(quesInfo.answerTime, quesInfo.desc, (quesInfo.flagShowAnswer ? 1 : 0), quesInfo.QuestionDetails);
            }
        }

        //学生提交，修改教师端nm的状态
        private void StudentSubMit(string answer, int flagRight, string questionCode, string questionSetCode)
        {
            try
            {
                // If there is no live question set, question info or answering window, the
                // submission cannot be applied to a window. The report for the submitted set is
                // loaded instead.
                if (string.IsNullOrEmpty(this.currQuestionSetCode) || quesInfo == null || ansWin == null)
                {
                    logger.Info($"重新显示AnsweringWindow: currQuestionCode={this.currQuestionSetCode}, sumbitQuestionCode={questionCode}, submitQuestionSetCode={questionSetCode}, quesInfo={this.quesInfo == null}, ansWin={this.ansWin == null}");
                    this.ShowStudentAnswerWindow(questionSetCode);
                }
                else if (ansWin != null)
                {
                    // The answer arrives as JSON and only its answer field is passed to the open
                    // answering window.
                    AnswerText aesText = JsonHelper.ToObject<AnswerText>(answer);
                    ansWin.OnStudentSubmit(aesText.answer);
                }
                else
                {
                    logger.Info($"重新显示AnsweringWindow: 失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error("StudentSubMit Error:" + ex.Message, ex);
            }
        }


        private void ShowAnsweringWindow(QuestionInfoEntity quesInfo)
        {
            try
            {
                // The Closed handler is detached before the previous window is closed. Otherwise
                // AnsWin_Closed would run, finish the set, reset isAnswering and null ansWin while
                // the new window is being built.
                if (this.ansWin != null)
                {
                    this.ansWin.Closed -= this.AnsWin_Closed;
                    this.ansWin.BtnCloseAnswer_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                logger.Error("关闭上次窗口失败" + ex.Message, ex);
            }
            // Cleared for the new set; FinishQuestionAnswer sets it back to true when this side
            // ends the answering.
            isOwnerFinish = false;
            string s = $"ShowAnsweringWindow: questionCode={currQuestionSetCode}, pushCode={pushCount}";
            logger.Info(s);
            // The window gets the server, question set, push count and room credentials it needs
            // to track the set itself.
            ansWin = new AnsweringWindow(App.serverUrl, currQuestionSetCode, quesInfo, pushCount,
            App.roomId, App.partnerId, App.appKey, App.AppParams.JoinCode);
            ansWin.Owner = this.drawWindow;
            // Set before the handlers are attached, so whichever of stop, end or close fires first
            // sees an active set and finishes it.
            this.isAnswering = true;
            ansWin.StopAnswerClick += AnsWin_StopAnswerClick;
            ansWin.btnEndAnswering.Click += BtnEndAnswering_Click;
            ansWin.Closed += AnsWin_Closed;
            ansWin.Show();
            // The timer is started only after Show.
            ansWin.StartGetQuestionTimer();
        }

        private async void AnsWin_StopAnswerClick(int type)
        {
            // Finishes the set on the room service and stops the answer machine only while
            // answering. isAnswering is cleared afterwards in every case, so a later end or close
            // does not finish the same set again.
            if (isAnswering)
            {
                // FinishQuestionAnswer is async void and is not awaited; the stop message is sent
                // without waiting for the finish call's result.
                this.FinishQuestionAnswer(currQuestionSetCode);
                bool b = await messageApiHelper.StopAnswerMachine(currQuestionSetCode);
                if (!b)
                {
                    logger.Info("结束答题器消息接口调用失败11");
                }
            }
            this.isAnswering = false;
        }

        private async void BtnEndAnswering_Click(object sender, RoutedEventArgs e)
        {
            // Same sequence as the stop handler, but it is skipped when the answering window
            // reports IsCanCelOverSubmit.
            if (isAnswering && !ansWin.IsCanCelOverSubmit)
            {
                this.FinishQuestionAnswer(currQuestionSetCode);
                bool b = await messageApiHelper.StopAnswerMachine(currQuestionSetCode);
                if (!b)
                {
                    logger.Info("结束答题器消息接口调用失败22");
                }
            }
            this.isAnswering = false;
        }
        //退出答题
        private async void FinishQuestionAnswer(string questionsetCode)
        {
            // Sets isOwnerFinish before the first await so it is already true when the finish
            // request is sent. The response is only logged: code 1 counts as success and anything
            // else, or an exception, is logged as failure.
            try
            {
                this.isOwnerFinish = true;
                BaseEntity jsonObj = await this.roomService.FinishQuestionAnswer(questionsetCode);
                logger.Info("CreateQuestionAnswer:" + JsonHelper.ToJson(jsonObj));

                if (jsonObj.code == 1)
                {
                    logger.Info("FinishQuestionAnswer成功!");
                }
                else
                {
                    logger.Error("FinishQuestionAnswer失败!");
                }
            }
            catch (Exception ex)
            {
                logger.Error("FinishQuestionAnswer失败" + ex.Message, ex);
            }
        }
        private async void AnsWin_Closed(object sender, EventArgs e)
        {

            // Closing while still answering finishes the set the same way as stopping. If stop or
            // end already ran, isAnswering is false and no second finish is sent.
            if (isAnswering)
            {
                this.FinishQuestionAnswer(currQuestionSetCode);
                bool b = await messageApiHelper.StopAnswerMachine(currQuestionSetCode);
                if (!b)
                {
                    logger.Info("结束答题器消息接口调用失败33");
                }

            }
            // When the answering window asks for another question, the set-question window is
            // reopened, reset and non-modal. It is created with the same wiring as in
            // btnAnswerCard_Click if it does not exist; otherwise the main window is brought back
            // to the front.
            if (ansWin.NeedSetQuestion)
            {
                if (this.quesWindow == null)
                {
                    this.quesWindow = new SetQuestionWindow();
                    this.quesWindow.Owner = this.drawWindow;
                    this.quesWindow.Topmost = true;
                    this.quesWindow.btnStart.Click += BtnStart_Click;
                }
                this.quesWindow?.Reset();
                this.quesWindow?.Show();
            }
            else
            {
                this.Activate();
            }

            this.isAnswering = false;
            // Dropping the reference is what makes StudentSubMit fall back to showing the report
            // for later submissions.
            ansWin = null;
        }

        private void ShowStudentAnswerWindow(string currQuestionSetCode)
        {
            // Only loads the question report for the given set code; no window is opened directly
            // here.
            GetQuestionReport(currQuestionSetCode);
        }

        private bool CheckNet()
        {
            // Returns whatever HttpHelper.CheckIpOrDomainName reports for a fixed public site.
            string ip = "http://www.baidu.com"; //请求连接
            bool b = HttpHelper.CheckIpOrDomainName(ip);
            return b;
        }

        //展示Gdplay位置
        private void gdPlay_Loaded(object sender, RoutedEventArgs e)
        {
            var point = this.gdPlay.PointToScreen(new System.Windows.Point(0, 0));
            logger.Info("gdPlay_Loaded：" + "left" + this.left + "top" + this.top);
        }

        private void GdPlay_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        //限制按钮点击后一段时间内可用
        private void LimitButtonClick(params FrameworkElement[] elements)
        {
            // Disables every given element at once, then re-enables them after 3000 ms. The wait
            // runs on the thread pool and the re-enable is queued on the dispatcher, because
            // IsEnabled must be set on the UI thread.
            foreach (var item in elements)
            {
                item.IsEnabled = false;
            }
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(3000);
                App.Current.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    foreach (var item in elements)
                    {
                        item.IsEnabled = true;
                    }
                }));
            });
        }
        #endregion

        /// <summary>
        /// 删除课件
        /// </summary>
        /// <param name="currRes"></param>
        /// <param name="currRes"></param>
        private void UcCourse_OnDeleteCourseRes(CourseRes delRes, CourseRes currRes)
        {
            try
            {
                //如果存在删除资源，则关掉删除中的资源
                DeleteCourseRes(delRes, currRes);
            }
            catch (Exception ex)
            {
                logger.Error("删除课件UI时错误：" + ex.Message, ex);
            }
        }
        /// <summary>
        /// 隐藏课件资源
        /// </summary>
        /// <param name="fileCode"></param>
        private void HideCourseRes(CourseRes res)
        {
            try
            {
                // resType is matched as an exact, case-sensitive string, and unknown types are
                // ignored. PPT goes through removePPT, video is paused before it is collapsed, and
                // audio is only paused because this code has no visibility change for it.
                switch (res.resType)
                {
                    case "PPT":
                        this.removePPT();
                        break;
                    case "PDF":
                        this.ucPDF.Visibility = Visibility.Collapsed;
                        break;
                    case "Image":
                        ucImg.Visibility = Visibility.Collapsed;
                        break;
                    case "Video":
                        this.ucVideo.PauseCurrVideo();
                        this.ucVideo.Visibility = Visibility.Collapsed;
                        break;
                    case "Whiteboard":
                        this.ucWhiteBoardSl.Visibility = Visibility.Collapsed;
                        break;
                    case "Audio":
                        this.audioWin.PauseCurrAudio();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Error("HideCourseRes Error:" + ex.Message, ex);
            }
        }
    }
}
