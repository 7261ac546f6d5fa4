/*
 * Declares the callback signatures used by chat-area controls: per-user menu actions such as
 * banning, kicking, inviting, camera, mic and speaker control and hand-up replies, plus message
 * sending, image upload and display, notices, search and scroll state. It also declares the two
 * small enums they use.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

using jaltatro.Entity;
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.Room;

namespace jaltatro.CommonControl.ChatArea
{
    public delegate void BanndUserChatMenuActionHandler(OnlineUserEntity userEntity, bool isBannd);

    public delegate void ChatPrivateMenuActionHandler(OnlineUserEntity userEntity);

    public delegate void EndSpeakingMenuActionHandler(OnlineUserEntity userEntity);

    public delegate void InviteUserMenuActionHandler(OnlineUserEntity userEntity);

    public delegate void IsStreamBreakHandler(bool isStreamBreak);

    public delegate void KickUserMenuActionHandler(OnlineUserEntity userEntity, int time);

    public delegate void OnAllBannedHandler(bool isBanned);

    public delegate void OnChatImageMsgClickHandler(object sender, MouseButtonEventArgs e,string imageurl);

    /// <summary>
    /// Upload completion carries the success flag, the resulting URL, the chat item, its image
    /// content and the recipient, everything a handler needs to update that message.
    /// </summary>
    public delegate void OnChatImageUploadCompletedHandler(bool isSuccess, string imgUrl,ChatMsgListItemEntity chatEntity
        , ImageContent imgcontent,OnlineUserEntity chatToUser);

    public delegate void OnChatMessageListChangedHandler(ObservableCollection<ChatMsgListItemEntity> messageList);

    public delegate void OnChatMsgImageSetCompletedHandler(UserControl msgItem, UrlImage urlImageControl);

    public delegate void OnMsgItemClickHandler(object sender, MouseButtonEventArgs e, ChatMsgListItemEntity msgEntity);

    public delegate void OnMsgItemPathHandler(bool isChatScrollBottom);

    public delegate void OnMsgItemResendClickHandler(object sender, ChatMsgListItemEntity chatMsgItem);

    public delegate void OnNoticeTextEditClickHandler(string noticeText);

    public delegate void OnNoticeTextRemoveClickHandler();

    public delegate void OnOnlineUserSearchHandler(string searchName);

    public delegate void OnOnlyTeacherHandler(bool isOnlyTeacher);

    public delegate void OnOpenLocalFileHandler(OpenLocalFileType type, string filepath);

    public delegate void OnRemoveBlackUserClickHandler(object sender, OnRemoveBlackUserClickArgs args);

    public delegate void OnSendChatMessageHandler(string msg, OnlineUserEntity chatToUser);

    public delegate void OnUserItemMouseRightButtonClickHandler(object sender, MouseButtonEventArgs e, OnlineUserEntity userEntity);

    /// <summary>
    /// ImageMsg is the only member, and it is what OnOpenLocalFileHandler passes alongside a file
    /// path.
    /// </summary>
    public enum OpenLocalFileType
    {
        ImageMsg
    }

    public delegate void OperateCameraMenuActionHandler(OnlineUserEntity userEntity, bool isOpen);

    public delegate void OperateMicMenuActionHandler(OnlineUserEntity userEntity, bool isOpen);

    public delegate void OperateSpeakerSoundMenuActionHandler(OnlineUserEntity userEntity, bool isOnlySound);

    public delegate void StudentHandUpAgreeHandler(OnlineUserEntity userEntity, bool isAgree);

    /// <summary>
    /// Uploading is 0, the enum's default value, so a freshly initialised field reads as Uploading.
    /// </summary>
    public enum UploadImageState
    {
        Uploading = 0,
        Completed = 1,
        Error = 2
    }
}
