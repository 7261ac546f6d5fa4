/*
 * Implements a chat panel that wraps an inner message list (chatMsgList) and adds a notice line,
 * role-based permission flags, a rich-text input with emoji and local image upload, and popups for
 * notice editing and QR image upload. User actions become events (send, ban all, only-teacher,
 * notice edit or remove, open local file) for the host to handle. The host pushes state back
 * through public methods such as SetChatBanned, AddChatMsg and the two upload-state setters.
 * Sending is throttled by SendChatMsgLimitTime, counted from the last accepted send. Timed
 * feedback (frequent-send warning, upload error text, QR countdown) runs on timers or pool tasks
 * that marshal back to the dispatcher, using version counters or timer disposal so that a newer
 * request supersedes an older one.
 */
using jaltatro.Common;
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Entity.Room;
using jaltatro.ThemeDictionary;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading.Tasks;

namespace jaltatro.CommonControl.ChatArea
{
    /// <summary>
    /// ChatControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChatControl : UserControl
    {
        /// <summary>
        /// Role chosen by the host; each change re-derives the permission flags in UserRoleChanged.
        /// </summary>
        public UserRole UserRole
        {
            get { return (UserRole)GetValue(UserRoleProperty); }
            set { SetValue(UserRoleProperty, value); }
        }

        /// <summary>
        /// The default None leaves all three permission flags at their false defaults and leaves
        /// btnNoticeMore untouched.
        /// </summary>
        public static readonly DependencyProperty UserRoleProperty =
            DependencyProperty.Register("UserRole", typeof(UserRole), typeof(ChatControl),
                new FrameworkPropertyMetadata(UserRole.None, FrameworkPropertyMetadataOptions.AffectsArrange, UserRoleChanged));

        /// <summary>
        /// Runs on each change and reads the new value from the control. Teacher and Assistant get
        /// notice editing and the ban-all box, with only-teacher off. Student and Inspector get the
        /// reverse, and the notice more button is collapsed. Any other role leaves every flag as it
        /// was. The banned input panel is applied only by SetChatBannedUI, which checks the role at
        /// call time. So a ban set before the role becomes Student is not shown until the next
        /// SetChatBanned call or PrivateChatUser change.
        /// </summary>
        private static void UserRoleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ChatControl)
            {
                ChatControl chatControl = sender as ChatControl;
                switch (chatControl.UserRole)
                {
                    case UserRole.Teacher:
                        chatControl.CanEditNotice = true;
                        chatControl.CanAllBanned = true;
                        chatControl.CanOnlyTeacher = false;
                        chatControl.btnNoticeMore.Visibility = Visibility.Visible;
                        break;

                    case UserRole.Student:
                        chatControl.CanEditNotice = false;
                        chatControl.CanAllBanned = false;
                        chatControl.CanOnlyTeacher = true;
                        chatControl.btnNoticeMore.Visibility = Visibility.Collapsed;
                        break;

                    case UserRole.Assistant:
                        chatControl.CanEditNotice = true;
                        chatControl.CanAllBanned = true;
                        chatControl.CanOnlyTeacher = false;
                        chatControl.btnNoticeMore.Visibility = Visibility.Visible;
                        break;

                    case UserRole.Inspector:
                        chatControl.CanEditNotice = false;
                        chatControl.CanAllBanned = false;
                        chatControl.CanOnlyTeacher = true;
                        chatControl.btnNoticeMore.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        /// <summary>
        /// 支持编辑公告
        /// </summary>
        public bool CanEditNotice
        {
            get { return (bool)this.GetValue(CanEditNoticeProperty); }
            set { this.SetValue(CanEditNoticeProperty, value); }
        }

        public static readonly DependencyProperty CanEditNoticeProperty =
            DependencyProperty.Register("CanEditNotice", typeof(bool), typeof(ChatControl), new PropertyMetadata(false));

        /// <summary>
        /// 支持设置全体禁言的CheckBox
        /// </summary>
        public bool CanAllBanned
        {
            get { return (bool)this.GetValue(CanAllBannedProperty); }
            set { this.SetValue(CanAllBannedProperty, value); }
        }

        public static readonly DependencyProperty CanAllBannedProperty =
            DependencyProperty.Register("CanAllBanned", typeof(bool), typeof(ChatControl), new PropertyMetadata(false));

        /// <summary>
        /// 支持“只看老师”的CheckBox
        /// </summary>
        public bool CanOnlyTeacher
        {
            get { return (bool)this.GetValue(CanOnlyTeacherProperty); }
            set { this.SetValue(CanOnlyTeacherProperty, value); }
        }

        public static readonly DependencyProperty CanOnlyTeacherProperty =
            DependencyProperty.Register("CanOnlyTeacher", typeof(bool), typeof(ChatControl), new PropertyMetadata(false));

        /// <summary>
        /// Drives the input watermark; it starts true and is cleared while the input holds keyboard
        /// focus.
        /// </summary>
        public bool IsShowRichWatermark
        {
            get { return (bool)this.GetValue(IsShowRichWatermarkProperty); }
            set { this.SetValue(IsShowRichWatermarkProperty, value); }
        }

        public static readonly DependencyProperty IsShowRichWatermarkProperty =
            DependencyProperty.Register("IsShowRichWatermark", typeof(bool), typeof(ChatControl), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to true, and nothing in this control changes it.
        /// </summary>
        public bool CanUploadImage
        {
            get { return (bool)GetValue(CanUploadImageProperty); }
            set { SetValue(CanUploadImageProperty, value); }
        }

        public static readonly DependencyProperty CanUploadImageProperty =
            DependencyProperty.Register("CanUploadImage", typeof(bool), typeof(ChatControl), new PropertyMetadata(true));

        /// <summary>
        /// Kept in step with the message list by ChatMsgList_OnChatMessageListChanged; it is true
        /// only when the list holds at least one item.
        /// </summary>
        public bool HasChatMsg
        {
            get { return (bool)GetValue(HasChatMsgProperty); }
            set { SetValue(HasChatMsgProperty, value); }
        }

        public static readonly DependencyProperty HasChatMsgProperty =
            DependencyProperty.Register("HasChatMsg", typeof(bool), typeof(ChatControl), new PropertyMetadata(false));

        /// <summary>
        /// Set by ShowFrequentWarning, then cleared 1500 ms later by the warning timer, or at once
        /// by the next accepted send.
        /// </summary>
        public bool IsShowFrequentWarning
        {
            get { return (bool)this.GetValue(IsShowFrequentWarningProperty); }
            set { this.SetValue(IsShowFrequentWarningProperty, value); }
        }

        public static readonly DependencyProperty IsShowFrequentWarningProperty =
            DependencyProperty.Register("IsShowFrequentWarning", typeof(bool), typeof(ChatControl), new PropertyMetadata(false));

        #region 事件
        /// <summary>
        /// 全体禁言事件
        /// </summary>
        public event OnAllBannedHandler OnAllBannded;
        /// <summary>
        /// 只看老师事件
        /// </summary>
        public event OnOnlyTeacherHandler OnOnlyTeacher;
        /// <summary>
        /// 聊天信息发送事件
        /// </summary>
        public event OnSendChatMessageHandler OnSendChatMessage;
        /// <summary>
        /// 用户项右键单击事件
        /// </summary>
        public event OnUserItemMouseRightButtonClickHandler OnUserItemMouseRightButtonClick
        {
            // Subscriptions are stored on the inner chatMsgList, so the handler is raised by that
            // list rather than by this control.
            add
            {
                chatMsgList.OnUserItemMouseRightButtonClick += value;
            }
            remove
            {
                chatMsgList.OnUserItemMouseRightButtonClick -= value;
            }
        }


        /// <summary>
        /// 公告文本编辑单击事件
        /// </summary>
        public event OnNoticeTextEditClickHandler OnNoticeTextEditClick;
        /// <summary>
        /// 公告文本清除单击事件
        /// </summary>
        public event OnNoticeTextRemoveClickHandler OnNoticeTextRemoveClick;
        /// <summary>
        /// 打开本地文件的事件
        /// </summary>
        public event OnOpenLocalFileHandler OnOpenLocalFile;
        /// <summary>
        /// 聊天信息中图片消息事件
        /// </summary>
        public event OnChatImageMsgClickHandler OnChatImageMsgClick
        {
            // Forwarded to chatMsgList the same way as the right-click event.
            add
            {
                chatMsgList.OnChatImageMsgClick += value;
            }
            remove
            {
                chatMsgList.OnChatImageMsgClick -= value;
            }
        }

        /// <summary>
        /// Also forwarded to chatMsgList; this control keeps no handler list of its own for it.
        /// </summary>
        public event OnMsgItemResendClickHandler OnMsgItemResendClick
        {
            add
            {
                chatMsgList.OnMsgItemResendClick += value;
            }
            remove
            {
                chatMsgList.OnMsgItemResendClick -= value;
            }
        }
        #endregion

        #region 属性
        /// <summary>
        /// 发送聊天的限制时间
        /// </summary>
        public int SendChatMsgLimitTime { get; set; } = 5000; //毫秒

        /// <summary>
        /// Time of the last accepted send. It is set at construction, so a send within
        /// SendChatMsgLimitTime ms of creating the control is refused as too frequent.
        /// </summary>
        private DateTime lastSendMsgTime;

        private log4net.ILog logger = LogManager.GetLogger("ChatControl");

        /// <summary>
        /// Returns whatever collection chatMsgList exposes; this control keeps no copy.
        /// </summary>
        public ObservableCollection<ChatMsgListItemEntity> MessageList
        {
            get { return chatMsgList.MessageList; }
        }

        /// <summary>
        /// Placeholder shown in txtNotice when the notice is empty; it is never stored in
        /// NoticeText.
        /// </summary>
        private string noticeEmptyText = "可以在这里发布公告~";

        private string _noticeText = "";
        public string NoticeText
        {
            get { return _noticeText; }
            // Null or empty shows the placeholder, but the field keeps the real value. So
            // NoticeText, and the text passed to the edit event, stay empty instead of becoming
            // the placeholder.
            set
            {
                _noticeText = value;
                if (string.IsNullOrEmpty(value))
                {
                    txtNotice.Text = noticeEmptyText;
                }
                else
                {
                    txtNotice.Text = _noticeText;
                }
            }
        }

        private OnlineUserEntity _privateChatUser;
        /// <summary>
        /// 当前的密聊用户
        /// </summary>
        public OnlineUserEntity PrivateChatUser
        {
            get { return _privateChatUser; }
            // While a private-chat user is set, a student's input is forced enabled whatever
            // IsBannded holds. Setting null reapplies the stored ban. Example: a banned student
            // who starts a private chat can type, and cancelling it hides the input again.
            set
            {
                _privateChatUser = value;
                gridPrivateUser.DataContext = _privateChatUser;
                if (_privateChatUser == null)
                {
                    //当前没有密聊
                    SetChatBannedUI(IsBannded);
                }
                else
                {
                    SetChatBannedUI(false);
                }
            }
        }

        /// <summary>
        /// 是否全体禁言
        /// </summary>
        public bool IsBannded;
        #endregion

        #region 私有方法
        /// <summary>
        /// Writes the empty notice first; ChatControl_Loaded fills in the placeholder. The
        /// list-change subscription keeps HasChatMsg current from the first message on.
        /// </summary>
        public ChatControl()
        {
            InitializeComponent();
            txtNotice.Text = _noticeText;
            this.Loaded += ChatControl_Loaded;
            lastSendMsgTime = System.DateTime.Now;
            chatMsgList.OnChatMessageListChanged += ChatMsgList_OnChatMessageListChanged;
        }

        private void ChatMsgList_OnChatMessageListChanged(ObservableCollection<ChatMsgListItemEntity> messageList)
        {
            try
            {
                // A null list counts as empty.
                HasChatMsg = null != messageList && messageList.Count > 0;
            }
            catch (Exception ex)
            {
                logger.Error("ChatMsgList_OnChatMessageListChanged Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Only reassigns values, so running it again on a later Loaded is harmless. It rebinds the
        /// private-user grid in case PrivateChatUser was set before load, and fills the emoji popup
        /// from EmotionHelper.Emotions.
        /// </summary>
        private void ChatControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(NoticeText))
                {
                    txtNotice.Text = noticeEmptyText;
                }

                gridPrivateUser.DataContext = PrivateChatUser;
                List<Emotion> emotionList = EmotionHelper.Emotions;

                lbEmoji.ItemsSource = emotionList;
            }
            catch (Exception ex)
            {
                logger.Error("ChatControl_Loaded Error", ex);
            }
        }

        private void BtnSendChat_Click(object sender, RoutedEventArgs e)
        {
            SendChatMessage();
        }

        /// <summary>
        /// 发送聊天消息
        /// </summary>
        private void SendChatMessage()
        {
            // Order matters. Over-length and empty input return silently before the rate limit is
            // checked, so neither shows the frequent warning.
            if (rtbChatInput.IsTextCountOver) return;

            string message = rtbChatInput.Text;

            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // Example with the default 5000 ms: a message sent at 0 s, then a try at 3 s gives
            // 3000 < 5000 and shows the warning. A try at 6 s goes through. Refused tries do not
            // move lastSendMsgTime.
            if ((DateTime.Now - lastSendMsgTime).TotalMilliseconds < SendChatMsgLimitTime)
            {
                ShowFrequentWarning();
                return;
            }
            HideFrequentWarning();

            // Line breaks are removed, not replaced, so two typed lines are joined with no space
            // between them.
            message = message.Replace("\n", "").Replace("\r", "");//无论什么情况下不允许换行
            // PrivateChatUser is null for a public message. The input is left as typed;
            // ClearChatInput empties it.
            OnSendChatMessage?.Invoke(message, PrivateChatUser);
            // Stamped after the invoke, so the send counts toward the limit even when no handler
            // is attached.
            lastSendMsgTime = DateTime.Now;
        }

        /// <summary>
        /// 全体禁言
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CkbAllBanned_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is nullable, and an indeterminate state counts as not banned.
                bool isBanned = ckbAllBanned.IsChecked == true;
                if (null != OnAllBannded)
                {
                    OnAllBannded(isBanned);
                }
            }
            catch (Exception ex)
            {
                logger.Error("全体禁言CheckBox改变时异常：" + ex.Message, ex);
            }

        }

        /// <summary>
        /// 只看老师
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CkbOnlyTeacher_CheckChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // The filter is set on the list before the event is raised, so handlers see the
                // new OnlyTeacher value.
                chatMsgList.OnlyTeacher = ckbOnlyTeacher.IsChecked == true;
                if (null != OnOnlyTeacher)
                {
                    OnOnlyTeacher(chatMsgList.OnlyTeacher);
                }

                // Queued rather than called directly, so the scroll runs after this handler
                // returns and the filtered list has a chance to update first.
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    chatMsgList.MsgListScrollToEnd();
                }), null);

            }
            catch (Exception ex)
            {
                logger.Error("仅看老师CheckBox改变时异常：" + ex.Message, ex);
            }

        }

        /// <summary>
        /// 公告编辑Button单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChatNoticeEdit_Click(object sender, RoutedEventArgs e)
        {
            if (null != OnNoticeTextEditClick)
            {
                OnNoticeTextEditClick(NoticeText);
            }
        }

        /// <summary>
        /// Clicking the notice text raises the same edit event, with the same real text, as the
        /// edit button.
        /// </summary>
        private void TxtNotice_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (null != OnNoticeTextEditClick)
            {
                OnNoticeTextEditClick(NoticeText);
            }
        }

        /// <summary>
        /// 取消密聊
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancelPrivateChat_Click(object sender, RoutedEventArgs e)
        {
            PrivateChatUser = null;
            if (IsBannded)
            {
                SetChatBannedUI(true);
            }
        }

        /// <summary>
        /// Set when a key press went through the input method editor, so the Enter that confirms a
        /// composition does not also send.
        /// </summary>
        private bool isImeKeyDown = false;
        /// <summary>
        /// 聊天输入框发送按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RtbChatInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.ImeProcessed)
            {
                isImeKeyDown = true;
            }
        }

        //回车发送
        private void RtbChatInput_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter sends only if no IME key was seen since the last key up. The flag is reset
                // on every key up, including after an error below.
                if (e.Key == Key.Return && !isImeKeyDown)
                {
                    SendChatMessage();
                }

                isImeKeyDown = false;
            }
            catch (Exception ex)
            {

                logger.Error("RtbChatInput_KeyUp Error:" + ex.Message, ex);
                isImeKeyDown = false;
            }
        }

        /// <summary>
        /// 聊天输入框获得键盘输入焦点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RtbChatInput_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsShowRichWatermark = false;
        }
        /// <summary>
        /// 聊天输入框失去焦点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RtbChatInput_LostFocus(object sender, RoutedEventArgs e)
        {
            // The watermark returns only when the input is empty; LostKeyboardFocus applies the
            // same rule.
            IsShowRichWatermark = rtbChatInput.TextCount == 0;
        }

        /// <summary>
        /// 聊天输入框失去键盘输入焦点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RtbChatInput_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsShowRichWatermark = rtbChatInput.TextCount == 0;
        }

        /// <summary>
        /// 打开表情键盘按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenEmoji_Click(object sender, RoutedEventArgs e)
        {
            popupEmoji.IsOpen = true;
        }

        /// <summary>
        /// 插入表情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EmojiButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    Button btn = sender as Button;
                    // Tag holds the emoji string. An empty or missing Tag inserts nothing, but the
                    // popup is still closed below.
                    string emojiString = System.Convert.ToString(btn.Tag);
                    if (!string.IsNullOrEmpty(emojiString))
                    {
                        rtbChatInput.InsertEmoji(emojiString, null);
                        // Focus returns to the input so typing continues after the emoji; this
                        // also hides the watermark through GotKeyboardFocus.
                        rtbChatInput.Focus();
                    }
                }

                popupEmoji.IsOpen = false;
            }
            catch (Exception ex)
            {
                logger.Error("插入表情时异常", ex);
            }
        }

        /// <summary>
        /// 打开更多聊天功能按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenUpdateImage_Click(object sender, RoutedEventArgs e)
        {
            popupUpdateImage.IsOpen = true;
        }

        /// <summary>
        /// 上传本地图片按钮单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnLocal_Click(object sender, RoutedEventArgs e)
        {
            // Three size bands. Over MAX_IMAGE_FILE_SIZE (10,485,760 bytes) the user is told and
            // no event is raised. Over COMPRESS_IMAGE_FILE_SIZE (5,242,880 bytes) a compressed
            // copy is passed on. Anything smaller goes on as chosen. Example: a 7 MB image falls
            // in the middle band and is compressed first.
            try
            {
                popupUpdateImage.IsOpen = false;
                var openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Title = "Select Image file...",
                    DefaultExt = ".png",
                    Filter = "Image file (*.jpg;*.png)|*.jpg;*.png",
                    RestoreDirectory = true
                };
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    String path = openFileDialog.FileName;
                    System.IO.FileInfo fi = new System.IO.FileInfo(path);
                    var fileLength = fi.Length;

                    if (fileLength > MAX_IMAGE_FILE_SIZE)
                    {
                        EvnevexMessageBox.ShowOk("图片过大，请选择10MB以内的图片", Window.GetWindow(this), true);
                    }
                    else if (fileLength > COMPRESS_IMAGE_FILE_SIZE)
                    {
                        // CompressImg returns the original path when it fails, so in that case the
                        // event receives the uncompressed file.
                        string targetFile = CompressImg(path);
                        OnOpenLocalFile?.Invoke(OpenLocalFileType.ImageMsg, targetFile);
                    }
                    else
                    {
                        OnOpenLocalFile?.Invoke(OpenLocalFileType.ImageMsg, path);
                    }


                }
            }
            catch (Exception ex)
            {
                logger.Error("BtnLocal_Click Error:" + ex.Message, ex);
                return;
            }

        }

        /// <summary>
        /// Limits are in bytes: 10 MiB is the upload ceiling, and 5 MiB is the point above which
        /// compression runs.
        /// </summary>
        private const long MAX_IMAGE_FILE_SIZE = 10 * 1024 * 1024;
        private const long COMPRESS_IMAGE_FILE_SIZE = 5 * 1024 * 1024;

        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="srcFile">压缩前的图片地址</param>
        /// <returns>压缩后的图片地址</returns>
        private string CompressImg(string srcFile)
        {
            try
            {
                // Creates the cache folder before anything is written into it.
                if (!System.IO.Directory.Exists(Const.PHOTOCACHE_DIR))
                {
                    System.IO.Directory.CreateDirectory(Const.PHOTOCACHE_DIR);
                }

                //处理
                System.IO.FileInfo fi = new System.IO.FileInfo(srcFile);
                string targetExtension = "";

                // A result of png or jpg from FileType.GetFileType sets the extension. Any other
                // result falls back to the lower-cased extension of the source file name.
                string fileType = FileType.GetFileType(srcFile);
                if (fileType == "png" || fileType == "jpg")
                {
                    targetExtension = "." + fileType;
                }
                else
                {
                    targetExtension = fi.Extension.ToLower();
                }
                // The cache folder is joined by plain concatenation with a timestamp and the
                // extension, so Const.PHOTOCACHE_DIR has to end with a path separator.
                string targetFile = Const.PHOTOCACHE_DIR + DateTimeUtils.GetTimestamp(DateTime.Now) + targetExtension;
                bool isGeneratedTargetFile = false;
                // JPEG goes through CompressJpgImage with 30 and is taken as a success. Other
                // types use GetPicThumbnail, whose boolean result decides which path is returned.
                if (targetExtension == ".jpg" || targetExtension == ".jpeg")
                {
                    //生成缩略图
                    ImageUtils.CompressJpgImage(srcFile, targetFile, 30);
                    isGeneratedTargetFile = true;
                }
                else
                {
                    isGeneratedTargetFile = ImageUtils.GetPicThumbnail(srcFile, targetFile, 50, targetExtension, 0.7);
                }

                if (isGeneratedTargetFile)
                {
                    logger.Info("压缩图片完成：targetFile=" + targetFile);
                    return targetFile;
                }
                else
                {
                    logger.Info("压缩图片失败：srcFile=" + srcFile);
                    // On failure the source path is returned, so the caller sends the original
                    // file.
                    return srcFile;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"上传聊天图片时压缩图片Error：{ex.Message}", ex);
                return srcFile;
            }
        }

        #region 获取二维码
        /// <summary>
        /// 点击获取二维码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnScanQr_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the more-menu and opens the QR popup in its waiting state; the text
                // changes later through SetUploadImageState4Qr.
                popupUpdateImage.IsOpen = false;
                txtQrInfo.Text = "等待图片上传中...";
                popupScanQr.IsOpen = true;
            }
            catch (Exception ex)
            {
                logger.Error("BtnScanQr_Click Error:" + ex.Message, ex);
                return;
            }
        }
        #endregion

        #endregion


        #region 公共方法
        /// <summary>
        /// 是否全体禁言
        /// </summary>
        /// <param name="isAllChatBannd"></param>
        public void IsAllChatBannd(bool isAllChatBannd, OnlineUserEntity item = null)
        {
            // Passes the ban state, and optionally a single user, straight to the message list.
            chatMsgList.IsAllChatBannd(isAllChatBannd, item);
        }

        /// <summary>
        /// 添加聊天信息
        /// </summary>
        /// <param name="item"></param>
        public void AddChatMsg(ChatMsgListItemEntity item)
        {
            chatMsgList.AddChatMsg(item);
        }

        public void RemoveChatMsg(ChatMsgListItemEntity item)
        {
            chatMsgList.RemoveChatMsg(item);
        }

        /// <summary>
        /// 添加聊天信息列表
        /// </summary>
        /// <param name="items"></param>
        public void AddChatMsg(List<ChatMsgListItemEntity> items)
        {
            chatMsgList.AddChatMsg(items);
        }

        /// <summary>
        /// 设置全体禁言CheckBox
        /// </summary>
        /// <param name="isChecked"></param>
        public void SetAllBanndChecked(bool isChecked)
        {
            // Setting IsChecked from code does not raise Click, so CkbAllBanned_Click and
            // OnAllBannded are not triggered by this call.
            ckbAllBanned.IsChecked = isChecked;
        }

        /// <summary>
        /// 设置只看老师CheckBox
        /// </summary>
        /// <param name="isChecked"></param>
        public void SetOnlyTeacherChecked(bool isChecked)
        {
            ckbOnlyTeacher.IsChecked = isChecked;
        }

        /// <summary>
        /// 清除聊天输入
        /// </summary>
        public void ClearChatInput()
        {
            rtbChatInput.Clear();
            // The watermark shows only if the cleared input is not focused. A focused input stays
            // without it until focus leaves.
            IsShowRichWatermark = rtbChatInput.TextCount == 0 && !rtbChatInput.IsFocused;
        }

        /// <summary>
        /// 设置是否禁止聊天
        /// </summary>
        /// <param name="isBanned"></param>
        public void SetChatBanned(bool isBanned)
        {
            // The flag is stored either way. During a private chat the UI change waits until
            // PrivateChatUser is set back to null.
            IsBannded = isBanned;
            if (PrivateChatUser == null)
            {
                //当前没有密聊
                SetChatBannedUI(IsBannded);
            }

        }

        public bool GetChatBanned()
        {
            return IsBannded;
        }

        /// <summary>
        /// 设置用户禁止聊天的UI状态
        /// </summary>
        /// <param name="isBanned"></param>
        private void SetChatBannedUI(bool isBanned)
        {
            // Only students get the banned panel; for every other role this method changes
            // nothing.
            if (UserRole == UserRole.Student)
            {
                //只对学生处理
                if (isBanned)
                {
                    gridChatInput.Visibility = Visibility.Collapsed;
                    gridChatBanned.Visibility = Visibility.Visible;

                    btnSendChat.IsEnabled = false;
                    rtbChatInput.IsEnabled = false;
                    btnOpenEmoji.IsEnabled = false;
                    btnOpenUpdateImage.IsEnabled = false;
                }
                else
                {
                    gridChatInput.Visibility = Visibility.Visible;
                    gridChatBanned.Visibility = Visibility.Collapsed;

                    btnSendChat.IsEnabled = true;
                    rtbChatInput.IsEnabled = true;
                    btnOpenEmoji.IsEnabled = true;
                    btnOpenUpdateImage.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// 清空聊天数据
        /// </summary>
        public void ClearChatMsgList()
        {
            chatMsgList.ClearChatMsgList();
        }

        public void RefreshAllMessageTime() 
        {
            chatMsgList.RefreshAllMessageTime();
        }

        /// <summary>
        /// 设置上传图片状态
        /// </summary>
        /// <param name="state"></param>
        public void SetUploadImageState(UploadImageState state)
        {
            // Uploading and Error show a status text, and Error also starts Timeout4Info to clear
            // it. Completed, and any other state, clear the text at once.
            switch (state)
            {
                case UploadImageState.Uploading:
                    this.txtInfo.Text = "图片上传中...";
                    break;
                case UploadImageState.Error:
                    this.txtInfo.Text = "上传图片失败";
                    Timeout4Info();
                    break;
                case UploadImageState.Completed:
                    this.txtInfo.Text = "";
                    break;
                default:
                    this.txtInfo.Text = "";
                    break;
            }
        }

        /// <summary>
        /// Incremented on each error so that only the newest clear task may act.
        /// </summary>
        private int info4Version = 0;

        private void Timeout4Info() 
        {
            // Example: an error at 0 s takes version 1 and another at 1 s takes version 2. The
            // first task wakes at 2.2 s, sees 2 and leaves the text, and the second clears it at
            // 3.2 s. The text check also keeps a later Uploading message from being wiped.
            int version = ++info4Version;
            Task.Run(() => 
            {
                // Sleeps on a pool thread; the change to txtInfo is marshalled back through the
                // dispatcher.
                Thread.Sleep(2200);
                this.Dispatcher.BeginInvoke(new System.Action(() => 
                {
                    if (version == info4Version && this.txtInfo.Text == "上传图片失败")
                    {
                        this.txtInfo.Text = "";
                    }
                }), null);
            });
        }

        private void btnQrPopupClose_Click(object sender, RoutedEventArgs e)
        {
            popupScanQr.IsOpen = false;
        }

        /// <summary>
        /// Seconds left in the QR close countdown, mirrored in txtQrInfo.
        /// </summary>
        private int time4Qr = 3;
        /// <summary>
        /// 设置图片上传状态（二维码）
        /// </summary>
        /// <param name="state"></param>
        public void SetUploadImageState4Qr(UploadImageState state)
        {
            // Completed starts a three-second countdown. Error shows the failure and leaves the
            // popup open. Every other state, Uploading included, closes the popup.
            switch (state)
            {
                case UploadImageState.Completed:
                    //图片上传成功看，在窗口中展示二维码
                    //点击获取二维码，上传成功后，弹层样式，3秒自动关闭，例如：上传成功，3秒后关闭（倒计时）
                    int second = 3;
                    time4Qr = second;
                    txtQrInfo.Text = $"上传成功，{second}秒后关闭...";
                    OnQrUploadImageCompleted();
                    break;
                case UploadImageState.Error:
                    txtQrInfo.Text = $"上传失败";
                    break;
                default:
                    popupScanQr.IsOpen = false;
                    break;
            }
        }

        private int qr4Version = 0;

        private void OnQrUploadImageCompleted()
        {
            // Each completion takes a new version, so a countdown still running from an earlier
            // upload stops touching the popup.
            int version = ++qr4Version;
            int remaining = time4Qr;
            Task.Run(() =>
            {
                // Trace from 3: after 1 s it shows 2, and after 2 s it shows 1. After 3 s
                // remaining reaches 0, the loop exits and the popup closes. The starting 3 was
                // already written by SetUploadImageState4Qr.
                while (remaining > 0)
                {
                    Thread.Sleep(1000);
                    remaining--;
                    if (remaining <= 0)
                    {
                        break;
                    }
                    int shown = remaining;
                    // Invoke blocks this pool thread until the UI update has run, so updates
                    // arrive in order.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (version == qr4Version)
                        {
                            time4Qr = shown;
                            txtQrInfo.Text = $"上传成功，{shown}秒后关闭...";
                        }
                    });
                }
                // Closing also checks the version, so a superseded countdown never closes the
                // popup of a newer one.
                this.Dispatcher.Invoke(() =>
                {
                    if (version == qr4Version)
                    {
                        time4Qr = 0;
                        popupScanQr.IsOpen = false;
                    }
                });
            });
        }

        /// <summary>
        /// 替换临时用户
        /// </summary>
        /// <param name="onlineUser"></param>
        public void ReplaceTempOnlineUser(OnlineUserEntity onlineUser)
        {
            chatMsgList.ReplaceTempOnlineUser(onlineUser);
        }

        /// <summary>
        /// 设置全体禁言CheckBox状态
        /// </summary>
        /// <param name="isChecked"></param>
        public void SetAllBannedChecked(bool isChecked)
        {
            // Same effect as SetAllBanndChecked, and it also does not raise the Click handler.
            ckbAllBanned.IsChecked = isChecked;
        }
        #endregion

        #region 发送频率限制
        /// <summary>
        /// A threading timer, so its callback runs off the UI thread.
        /// </summary>
        private System.Threading.Timer frequentWarningTimer;

        /// <summary>
        /// 显示聊天过于频繁提示
        /// </summary>
        private void ShowFrequentWarning()
        {
            // Any running timer is dropped first. Repeated refused sends therefore restart the
            // 1500 ms, and the warning stays until 1.5 s after the last refused send.
            StopWarningTimer();
            this.IsShowFrequentWarning = true;
            StartWarningTimer();
        }

        /// <summary>
        /// 隐藏聊天过于频繁提示
        /// </summary>
        private void HideFrequentWarning()
        {
            StopWarningTimer();
            this.IsShowFrequentWarning = false;
        }

        /// <summary>
        /// 启动聊天过于频繁提示倒计时
        /// </summary>
        private void StartWarningTimer()
        {
            // Due after 1500 ms. The queued callback action disposes the timer, so it fires once
            // and the ten-minute period does not come into play.
            frequentWarningTimer = new Timer(FrequentWarningTimerInvoker, null, 1500, 10 * 60 * 1000);
        }

        /// <summary>
        /// 隐藏聊天过于频繁提示：倒计时回调函数
        /// </summary>
        /// <param name="obj"></param>
        private void FrequentWarningTimerInvoker(object obj)
        {
            // Marshalled to the dispatcher because the dependency property may only be set on the
            // UI thread.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                StopWarningTimer();
                this.IsShowFrequentWarning = false;
            }));
        }

        /// <summary>
        /// 停止聊天过于频繁提示的倒计时
        /// </summary>
        private void StopWarningTimer()
        {
            if (frequentWarningTimer != null)
            {
                frequentWarningTimer.Dispose();
                // Cleared after Dispose so later calls see no timer and skip the dispose.
                frequentWarningTimer = null;
            }
        }
        #endregion

        #region 公告编辑
        /// <summary>
        /// 更多编辑弹窗按钮单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNoticeMore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This button is visible only for Teacher and Assistant, as set in
                // UserRoleChanged.
                popNotice.IsOpen = true;
            }
            catch (Exception ex)
            {
                logger.Error("btnNoticeMore_Click Error:" + ex.Message, ex);
                return;
            }


        }

        /// <summary>
        /// 编辑弹窗中的编辑按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEditNotice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popNotice.IsOpen = false;
                // The popup closes before the event is raised, and the handler receives the real
                // text, which may be empty.
                OnNoticeTextEditClick?.Invoke(NoticeText);
            }
            catch (Exception ex)
            {
                logger.Error("btnEditNotice_Click Error:" + ex.Message, ex);
                return;
            }


        }

        /// <summary>
        /// 编辑弹窗中的编辑清除单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemoveNotice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popNotice.IsOpen = false;
                //清空该公告
                NoticeText = "";
                // NoticeText is cleared first, so txtNotice already shows the placeholder when
                // handlers run.
                OnNoticeTextRemoveClick?.Invoke();
            }
            catch (Exception ex)
            {
                logger.Error("btnRemoveNotice_Click Error:" + ex.Message, ex);
                return;
            }


        }
        #endregion
    }
}
