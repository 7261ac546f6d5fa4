/*
 * The question list of the live course. Each question shows its text and images: a click on an
 * image opens AskImgWindow to answer on it, and the buttons preview the images, submit the answer
 * (the drawn images are uploaded in chunks, then saved with the question) or delete the question.
 * City courses (IsFamous 40) use the live4city paths under CityPath with the city token as cookie.
 * Through WM_COPYDATA the living window learns this window's handle (startselect), the answer
 * canvas area while an answer is drawn (startanswer) and its end (endanswer); it answers
 * haveanswer1 to bring this window forward and reload the questions, and closeanswerwindow to close
 * it. The pen button in AskImgWindow's tool panel asks it to open or close the pen
 * (answeropenhypen/answerclosehypen); it reports the pen's state back to this window (openedhypen,
 * hypenconnect, openedbefore / cancelhypen, hypendisconnect, closedbefore), which shows it on that
 * button; the state starts from IsBeforeAnswerConnected.
 */
using AnswerQuestion.Entity;
using jaltatro.HelpWindows;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AnswerQuestion
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly ILog logger = LogManager.GetLogger("MainWindow");
        //问题编号 -> 问题图片（画板随图片保留）
        private Dictionary<string, List<AttachmentImgEntity>> imgDic = new Dictionary<string, List<AttachmentImgEntity>>();
        /// <summary>
        /// Answers drawn so far, one AnswerEntity per question. The same list is handed to every
        /// AskImgWindow, and SubmitAnswer finds entries in it by doubtCode and marks them
        /// submitted.
        /// </summary>
        private List<AnswerEntity> answerList = new List<AnswerEntity>();
        //手写板是否打开
        private bool isHypenOpen;
        //作答窗口，手写板按钮在其工具栏
        private AskImgWindow askImgWindow;

        /// <summary>
        /// The pen state is set before any AskImgWindow exists, so ShowHypen only records it here
        /// and the label is applied when an answer window opens. Questions are fetched only once
        /// the window has loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // 直播窗口传来的"True"/"False"：答疑前手写板是否已连接
            ShowHypen(string.Equals(App.IsBeforeAnswerConnected, "true", StringComparison.OrdinalIgnoreCase));
            // Creates the folder at App.BASE_ANSWER_PATH, or does nothing if it already exists.
            Directory.CreateDirectory(App.BASE_ANSWER_PATH);
            Loaded += (s, e) => LoadQuestions();
        }

        private bool IsCity
        {
            get { return App.IsFamous == App.LIVE_TYPE_CITY; }
        }

        private string Host
        {
            // City courses put CityPath after the base URL, e.g. BaseUrl + CityPath +
            // URL_QUESTION_LIST_LIVE4CITY. The city-token and block-log calls use BaseUrl alone.
            get { return IsCity ? App.BaseUrl + App.CityPath : App.BaseUrl; }
        }

        /// <summary>
        /// Builds a fresh header set for each request. The cookie is the city token for city
        /// courses and App.CookieVal otherwise, and an env header is added when App.IS_GREEN is
        /// "1". For a city course it relies on LoadQuestions having fetched the token first.
        /// </summary>
        private NameValueCollection Headers()
        {
            NameValueCollection header = new NameValueCollection();
            header.Add(App.CookieKey, IsCity ? App.CITY_TOKEN_SESSIONID4CITY : App.CookieVal);
            if (App.IS_GREEN == "1")
                header.Add("env", "green");
            return header;
        }

        private static bool IsSuccess(dynamic obj)
        {
            // Accepts either response shape, success true or code 1. A null result, e.g. from an
            // empty body, counts as failure.
            return obj != null && (obj.success == true || obj.code == 1);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window handle exists only from here on, so the message hook is added and the
            // handle published now.
            base.OnSourceInitialized(e);
            HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
            source.AddHook(WndProc);
            string handle = source.Handle.ToInt64().ToString();
            // A failure to write the handle file is only logged, so the window still starts and
            // still announces itself.
            try
            {
                // 再次启动时App据此判断已有答疑程序
                File.WriteAllText(App.AnswerHandle_PATH, handle);
            }
            catch (Exception ex)
            {
                logger.Error("写入答疑程序句柄失败" + ex.Message, ex);
            }
            // Sends the handle as decimal text, e.g. "startselect,132456", so the living window
            // can send messages back to this window.
            App.SendMessage(App.LivingWindowHandle, "startselect," + handle);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == App.WM_COPYDATA)
            {
                // A null payload becomes an empty string, which matches no keyword.
                string data = Marshal.PtrToStructure<App.CopyDataStruct>(lParam).lpData ?? "";
                logger.Info("收到消息：" + data);
                // Keywords are matched by prefix, so any text after them is ignored.
                if (data.StartsWith("haveanswer1"))
                {
                    // Show and restoring the window state are needed because the window may be
                    // hidden or minimized when the message arrives.
                    Show();
                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;
                    Activate();
                    LoadQuestions();
                }
                else if (data.StartsWith("closeanswerwindow"))
                {
                    Close();
                }
                else if (data.StartsWith("openedhypen") || data.StartsWith("hypenconnect") || data.StartsWith("openedbefore"))
                {
                    ShowHypen(true);
                }
                else if (data.StartsWith("cancelhypen") || data.StartsWith("hypendisconnect") || data.StartsWith("closedbefore"))
                {
                    ShowHypen(false);
                }
            }
            // The message is never marked handled, so WPF's default processing still runs.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 请直播窗口打开或关闭手写板；打开的结果由直播窗口回报
        /// </summary>
        private void btnHypen_Click(object sender, RoutedEventArgs e)
        {
            // Closing updates the button at once. Opening waits for the living window to report
            // back, so the label changes only when such a report arrives.
            App.SendMessage(App.LivingWindowHandle, isHypenOpen ? "answerclosehypen" : "answeropenhypen");
            if (isHypenOpen)
                ShowHypen(false);
        }

        private void ShowHypen(bool open)
        {
            // The state is kept even when no answer window is open, so the next window shows it.
            isHypenOpen = open;
            if (askImgWindow != null)
                askImgWindow.btnHypen.Content = open ? "关闭手写板" : "打开手写板";
        }

        /// <summary>
        /// 获取问题列表（含图片）并显示
        /// </summary>
        private void LoadQuestions()
        {
            // Runs on a worker thread so that network calls and image downloads do not block the
            // UI. Every UI change goes through Dispatcher.Invoke.
            Task.Run(() =>
            {
                try
                {
                    HttpUtilize http = new HttpUtilize();
                    // The city token is fetched once and cached in App as a
                    // "_sessionid4city_=<token>" cookie. If the call does not succeed, the token
                    // stays null and is tried again on the next load.
                    if (IsCity && App.CITY_TOKEN_SESSIONID4CITY == null)
                    {
                        NameValueCollection cookie = new NameValueCollection();
                        cookie.Add(App.CookieKey, App.CookieVal);
                        dynamic token = JsonConvert.DeserializeObject(http.Post_HttpWeb_0(App.BaseUrl + App.CITY_TOKEN, cookie));
                        if (token.success == true)
                            App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + token.data.token;
                    }
                    string url = Host + (IsCity ? App.URL_QUESTION_LIST_LIVE4CITY : App.URL_QUESTION_LIST);
                    dynamic obj = JsonConvert.DeserializeObject(http.Post_WebClient(url, "liveCourseCode=" + App.LiveCourseCode, Headers()));
                    if (!IsSuccess(obj))
                    {
                        logger.Error("获取问题列表失败：" + obj);
                        Dispatcher.Invoke(() => new ToastWindow().ErrorToast("获取问题列表失败"));
                        return;
                    }
                    // Questions are collected first and shown together after all new images have
                    // downloaded.
                    List<dynamic> questions = new List<dynamic>();
                    foreach (dynamic q in obj.data)
                    {
                        string doubtCode = q.doubtCode;
                        // Images and canvases are made only for questions not seen before, so
                        // drawings survive a reload such as the one after haveanswer1.
                        if (!imgDic.ContainsKey(doubtCode))
                            imgDic[doubtCode] = LoadImages(doubtCode, q.attachmentList);
                        questions.Add(q);
                    }
                    Dispatcher.Invoke(() => ShowQuestions(questions));
                }
                catch (Exception ex)
                {
                    // Any failure, whether network, JSON or image, ends in a log entry and one
                    // error toast.
                    HttpUtilize.WebExceptionLogger(logger, ex, "获取问题列表");
                    logger.Error("获取问题列表错误" + ex.Message, ex);
                    Dispatcher.Invoke(() => new ToastWindow().ErrorToast("获取问题列表失败"));
                }
            });
        }

        private List<AttachmentImgEntity> LoadImages(string doubtCode, dynamic attachments)
        {
            // A null attachment list gives an empty list, so every question still gets an entry in
            // imgDic.
            List<AttachmentImgEntity> imgs = new List<AttachmentImgEntity>();
            if (attachments == null)
                return imgs;
            foreach (dynamic a in attachments)
            {
                int attachmentId = a.attachmentId;
                // Images download one after another on the calling worker thread, each with the
                // same headers as the API calls.
                WebClient wc = new WebClient();
                wc.Headers.Add(Headers());
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad decodes the whole stream during EndInit. Freeze makes the bitmap usable
                // from the UI thread even though it was built here.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                // Example: attachment 12 is fetched from Host + URL_GETQUESTION_IMG + "?id=12".
                bmp.StreamSource = new MemoryStream(wc.DownloadData(Host + App.URL_GETQUESTION_IMG + "?id=" + attachmentId));
                bmp.EndInit();
                bmp.Freeze();
                // 画板是界面元素，在界面线程创建
                BztCustomCanvas.BztInkCanvas canvas = Dispatcher.Invoke(() => new BztCustomCanvas.BztInkCanvas());
                imgs.Add(new AttachmentImgEntity { AttachmentId = attachmentId, ImgSrc = bmp, BztInkCanvas = canvas, DoubtCode = doubtCode });
            }
            return imgs;
        }

        private void ShowQuestions(List<dynamic> questions)
        {
            // Rebuilds the whole panel each time. It expects imgDic to hold every doubtCode shown,
            // which LoadQuestions ensures before calling it.
            questionPanel.Children.Clear();
            foreach (dynamic q in questions)
            {
                string doubtCode = q.doubtCode;
                List<AttachmentImgEntity> imgs = imgDic[doubtCode];
                StackPanel item = new StackPanel { Margin = new Thickness(0, 5, 0, 5) };
                item.Children.Add(new TextBlock { Text = (string)q.studentName + "：" + (string)q.questionContent, TextWrapping = TextWrapping.Wrap });

                WrapPanel imgPanel = new WrapPanel();
                foreach (AttachmentImgEntity entity in imgs)
                {
                    Image image = new Image { Source = entity.ImgSrc, Height = 80, Margin = new Thickness(2), Cursor = System.Windows.Input.Cursors.Hand, ToolTip = "在图片上回答" };
                    // Each loop iteration captures its own entity, so every image opens the answer
                    // window on its own attachment, with the question's full image list.
                    image.MouseLeftButtonUp += (s, e) => AnswerOnImage(imgs, entity.AttachmentId);
                    imgPanel.Children.Add(image);
                }
                item.Children.Add(imgPanel);

                StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
                // Disabled when there are no images, since its handler opens the preview at
                // imgs[0].
                Button btnPreview = new Button { Content = "预览", Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2), IsEnabled = imgs.Count > 0 };
                btnPreview.Click += (s, e) => new PreviewImgWindow(imgs, imgs[0].AttachmentId) { Owner = this }.Show();
                Button btnSubmit = new Button { Content = "提交回答", Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) };
                // doubtCode is declared inside the loop, so each button acts on its own question.
                btnSubmit.Click += (s, e) => SubmitAnswer(doubtCode);
                Button btnDelete = new Button { Content = "删除", Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) };
                btnDelete.Click += (s, e) => DeleteQuestion(doubtCode);
                buttons.Children.Add(btnPreview);
                buttons.Children.Add(btnSubmit);
                buttons.Children.Add(btnDelete);
                item.Children.Add(buttons);
                questionPanel.Children.Add(item);
            }
        }

        /// <summary>
        /// 在图片上作答；作答期间直播窗口把手写笔区域设为画板
        /// </summary>
        private void AnswerOnImage(List<AttachmentImgEntity> imgs, int attachmentId)
        {
            // Creates a new answer window on each click, sharing this question's images and the
            // answer list.
            AskImgWindow win = new AskImgWindow(imgs, attachmentId, answerList);
            // askImgWindow is set before ShowHypen so that the new tool-panel button gets the
            // current pen label.
            askImgWindow = win;
            win.btnHypen.Click += btnHypen_Click;
            ShowHypen(isHypenOpen);
            // Once the window has rendered, the drawing area's screen corners give its size and
            // position, sent as "startanswer,<hwnd>,width,height,left,top". E.g. an area at
            // (100,50) sized 800 by 600 gives "startanswer,<hwnd>,800,600,100,50". The int casts
            // drop fractions.
            win.ContentRendered += (s, e) =>
            {
                Point p1 = win.gridBd.PointToScreen(new Point(0, 0));
                Point p2 = win.gridBd.PointToScreen(new Point(win.gridBd.ActualWidth, win.gridBd.ActualHeight));
                string hand = new WindowInteropHelper(win).Handle.ToInt64().ToString();
                App.SendMessage(App.LivingWindowHandle, string.Format("startanswer,{0},{1},{2},{3},{4}", hand, (int)(p2.X - p1.X), (int)(p2.Y - p1.Y), (int)p1.X, (int)p1.Y));
            };
            // Clearing askImgWindow means later pen reports only store the state. endanswer tells
            // the living window that the answer area is gone.
            win.Closed += (s, e) => { askImgWindow = null; App.SendMessage(App.LivingWindowHandle, "endanswer"); };
            // Modal: the question list waits until the answer window closes.
            win.ShowDialog();
        }

        /// <summary>
        /// 上传画好的答案图片并保存回答
        /// </summary>
        private void SubmitAnswer(string doubtCode)
        {
            // Nothing is sent unless an answer for this question exists and holds at least one
            // image, nor if it was already submitted.
            AnswerEntity answer = answerList.Find(a => a.doubtCode == doubtCode);
            if (answer == null || answer.attachmentList.Count == 0)
            {
                new ToastWindow().WarningToast("请先在图片上作答并保存");
                return;
            }
            if (answer.isSave)
            {
                new ToastWindow().InformationToast("该回答已提交");
                return;
            }
            // Uploads run one by one on a worker thread. The first failed upload stops the submit
            // before the save call, and since isSave stays false, a retry uploads every image
            // again.
            Task.Run(() =>
            {
                try
                {
                    HttpUtilize http = new HttpUtilize();
                    List<object> attachments = new List<object>();
                    foreach (LocalImg img in answer.attachmentList)
                    {
                        string id = UploadImg(http, img);
                        if (id == null)
                        {
                            Dispatcher.Invoke(() => new ToastWindow().ErrorToast("图片上传失败，请重试"));
                            return;
                        }
                        // Each uploaded image is described by its new server id plus its local
                        // name, suffix and size.
                        attachments.Add(new { attachmentId = id, img.attachmentName, img.suffix, img.attachmentSize });
                    }
                    // Serialized as a one-element array, e.g.
                    // [{"doubtCode":"D1","attachmentList":[{"attachmentId":"f9","attachmentName":"a","suffix":"jpg","attachmentSize":2048}]}],
                    // then URL-encoded into the answerList field.
                    string answers = JsonConvert.SerializeObject(new[] { new { doubtCode, attachmentList = attachments } });
                    string url = Host + (IsCity ? App.URL_QUESTION_ANSWER_LIVE4CITY : App.URL_QUESTION_ANSWER);
                    dynamic obj = JsonConvert.DeserializeObject(http.Post_WebClient(url, "liveCourseCode=" + App.LiveCourseCode + "&answerList=" + HttpUtility.UrlEncode(answers), Headers()));
                    if (IsSuccess(obj))
                    {
                        // Once marked saved, later clicks on submit show the already-submitted
                        // notice instead.
                        answer.isSave = true;
                        Dispatcher.Invoke(() => new ToastWindow().SuccessToast("回答成功"));
                    }
                    else
                    {
                        logger.Error("保存回答失败：" + obj);
                        Dispatcher.Invoke(() => new ToastWindow().ErrorToast("回答失败，请重试"));
                    }
                }
                catch (Exception ex)
                {
                    HttpUtilize.WebExceptionLogger(logger, ex, "保存回答");
                    logger.Error("保存回答错误" + ex.Message, ex);
                    Dispatcher.Invoke(() => new ToastWindow().ErrorToast("回答失败，请重试"));
                }
            });
        }

        /// <summary>
        /// 分块上传一张图片，返回文件id；未通过内容审核时记录日志并返回null
        /// </summary>
        private string UploadImg(HttpUtilize http, LocalImg img)
        {
            // The form carries the local path and the suffix alongside the file sent by
            // UploadFileImg.
            NameValueCollection form = new NameValueCollection();
            form.Add("chunkFile", img.localPath);
            form.Add("ext", img.suffix);
            dynamic up = JsonConvert.DeserializeObject(http.UploadFileImg(Host + App.URL_NEWUPLOAD, img.localPath, 0, Headers(), form, Encoding.UTF8));
            // Success is read from upoadFlag, and the id of the first returned item becomes the
            // attachment id.
            if (up.upoadFlag == true)
                return up.data[0].id;
            // When the content check's suggestion is anything but "pass", the item's id and its
            // whole check result are posted to the block log at BaseUrl rather than Host, and the
            // reply is logged.
            if (up.data != null && up.data[0].checkRes != null && up.data[0].checkRes.suggestion != "pass")
            {
                string blockId = up.data[0].id;
                string blockParams = "filePath=" + HttpUtility.UrlEncode(blockId) + "&thirdPartyCheckResult=" + HttpUtility.UrlEncode(JsonConvert.SerializeObject(up.data[0]));
                logger.Info("鉴黄记录日志resp：" + http.Post_WebClient(App.BaseUrl + App.URL_SAVEBLOCKLOG, blockParams, Headers()));
            }
            // Every path other than upoadFlag true, blocked or not, returns null, so SubmitAnswer
            // stops.
            logger.Error("上传答案图片失败：" + img.localPath + "," + up);
            return null;
        }

        private void DeleteQuestion(string doubtCode)
        {
            // Runs on the UI thread after a Yes/No prompt. Any answer other than Yes leaves the
            // question in place.
            if (MessageBox.Show("是否删除该问题？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            try
            {
                string url = Host + (IsCity ? App.URL_QUESTION_DELETE_LIVE4CITY : App.URL_QUESTION_DELETE);
                dynamic obj = JsonConvert.DeserializeObject(new HttpUtilize().Post_WebClient(url, "liveCourseCode=" + App.LiveCourseCode + "&doubtCode=" + doubtCode, Headers()));
                if (IsSuccess(obj))
                {
                    // Dropping the entry discards that question's canvases, and then the list is
                    // fetched again.
                    imgDic.Remove(doubtCode);
                    LoadQuestions();
                    return;
                }
                // A failed response and an exception both fall through to the single error toast
                // below.
                logger.Error("删除问题失败：" + obj);
            }
            catch (Exception ex)
            {
                HttpUtilize.WebExceptionLogger(logger, ex, "删除问题");
                logger.Error("删除问题错误" + ex.Message, ex);
            }
            new ToastWindow().ErrorToast("删除失败，请重试");
        }
    }
}
