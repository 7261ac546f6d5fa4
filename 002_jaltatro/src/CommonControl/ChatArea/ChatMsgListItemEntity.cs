/*
 * Defines a marker interface for message list items and the chat message entity that the list
 * controls bind to. A message records its sender, type, private-chat target and creation time. It
 * raises PropertyChanged for the values the UI watches: time text, loading and resend flags, and
 * the two image sources that feed ImageUrl.
 */
using jaltatro.Common;
using jaltatro.Entity.ImMessage;
using jaltatro.Entity.Room;
using System;
using System.ComponentModel;

namespace jaltatro.CommonControl.ChatArea
{
    /// <summary>
    /// 消息列表项
    /// </summary>
    public interface IMessageListViewItemEntity
    {
    }

    /// <summary>
    /// 聊天列表中的一条消息：文字（rtf）或图片（image），发送人与私聊对象，图片上传与重发状态
    /// </summary>
    public class ChatMsgListItemEntity : IMessageListViewItemEntity, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool isLoading;
        private bool needReSend;
        private string localImagePath;
        private string remoteImageHref;
        private string timeText;

        public ChatMsgListItemEntity(OnlineUserEntity user)
        {
            User = user;
            Time = DateTime.Now;
            // The label starts from the creation time; the list's RefreshAllMessageTime rebuilds
            // it later from Time.
            timeText = Time.GetHourMinuteText();
        }

        /// <summary> 发送人 </summary>
        public OnlineUserEntity User { get; set; }
        public bool IsMe { get; set; }
        public bool IsFirst { get; set; }
        public string Content { get; set; }
        /// <summary> rtf|image </summary>
        public string MsgType { get; set; } = Const.CHAT_MSG_TYPE_RTF;
        /// <summary>
        /// Any MsgType other than the image constant counts as text, so the list builds a text item
        /// for it.
        /// </summary>
        public bool IsImage { get { return MsgType == Const.CHAT_MSG_TYPE_IMAGE; } }
        public bool IsPrivate { get; set; }
        public string ChatToName { get; set; }
        public int ChatToRole { get; set; }
        public string PrivateName { get; set; }
        public DateTime Time { get; set; }
        public ReSendMsgEntity ReSendData { get; set; }

        public string TimeText
        {
            get { return timeText; }
            set { timeText = value; OnPropertyChanged("TimeText"); }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { isLoading = value; OnPropertyChanged("IsLoading"); }
        }

        public bool NeedReSend
        {
            get { return needReSend; }
            set { needReSend = value; OnPropertyChanged("NeedReSend"); }
        }

        /// <summary>
        /// A non-empty local path wins over the remote href. Setting it to null or "" switches the
        /// display to the remote href.
        /// </summary>
        public string LocalImagePath
        {
            get { return localImagePath; }
            // ImageUrl is derived, so changing either source also raises a change for ImageUrl,
            // which the image control binds to.
            set { localImagePath = value; OnPropertyChanged("LocalImagePath"); OnPropertyChanged("ImageUrl"); }
        }

        public string RemoteImageHref
        {
            get { return remoteImageHref; }
            set { remoteImageHref = value; OnPropertyChanged("RemoteImageHref"); OnPropertyChanged("ImageUrl"); }
        }

        /// <summary> 显示用的图片地址：本地文件优先 </summary>
        public string ImageUrl { get { return string.IsNullOrEmpty(localImagePath) ? remoteImageHref : localImagePath; } }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
