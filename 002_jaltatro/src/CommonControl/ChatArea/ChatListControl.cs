/*
 * Scrolling chat list that keeps two parallel stores: a StackPanel of item controls for display
 * and an ObservableCollection of the message entities. AddChatMsg builds a text or image control
 * per message and forwards its resend, image-click and right-click events to this control's own
 * events. It then sets the control's visibility with the teacher-only filter, records the entity
 * and scrolls to the end. Every change to MessageList raises OnChatMessageListChanged with the
 * whole list. The ban, time and temporary-user methods walk MessageList and change the entities,
 * not the controls.
 */
using jaltatro.Common;
using jaltatro.Entity.Room;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonControl.ChatArea
{
    /// <summary>
    /// 聊天消息列表：每条消息一个 ChatMsgListItemControl / ImageMsgItemControl，可只看老师的消息
    /// </summary>
    public class ChatListControl : UserControl
    {
        public event OnUserItemMouseRightButtonClickHandler OnUserItemMouseRightButtonClick;
        public event OnChatImageMsgClickHandler OnChatImageMsgClick;
        public event OnMsgItemResendClickHandler OnMsgItemResendClick;
        public event OnChatMessageListChangedHandler OnChatMessageListChanged;

        public ObservableCollection<ChatMsgListItemEntity> MessageList { get; } = new ObservableCollection<ChatMsgListItemEntity>();

        private ScrollViewer scrollViewer = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private StackPanel panel = new StackPanel();
        private bool onlyTeacher;

        public ChatListControl()
        {
            scrollViewer.Content = panel;
            Content = scrollViewer;
            MessageList.CollectionChanged += (s, e) => OnChatMessageListChanged?.Invoke(MessageList);
        }

        /// <summary>
        /// 只看老师（主讲、助教）的消息
        /// </summary>
        public bool OnlyTeacher
        {
            get { return onlyTeacher; }
            set
            {
                onlyTeacher = value;
                // Every panel child is a ChatMsgListItemControl (image items derive from it), so
                // the cast holds. Changing the flag re-evaluates all existing items; new items are
                // checked in AddChatMsg with the same rule.
                foreach (ChatMsgListItemControl control in panel.Children)
                {
                    control.Visibility = IsShown(control.ChatMsgItem) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private bool IsShown(ChatMsgListItemEntity item)
        {
            // A message with no sender is always shown. With the filter on, only teacher and
            // assistant senders stay visible.
            return !onlyTeacher || item.User == null || item.User.userRole == (int)UserRole.Teacher || item.User.userRole == (int)UserRole.Assistant;
        }

        public void AddChatMsg(ChatMsgListItemEntity item)
        {
            ChatMsgListItemControl control;
            if (item.IsImage)
            {
                ImageMsgItemControl imageControl = new ImageMsgItemControl(item);
                imageControl.OnChatImageMsgClick += (s, e, url) => OnChatImageMsgClick?.Invoke(s, e, url);
                control = imageControl;
            }
            else
            {
                control = new ChatMsgListItemControl(item);
            }
            control.OnMsgItemResendClick += (s, msg) => OnMsgItemResendClick?.Invoke(s, msg);
            control.MouseRightButtonUp += Control_MouseRightButtonUp;
            control.Visibility = IsShown(item) ? Visibility.Visible : Visibility.Collapsed;
            panel.Children.Add(control);
            // Each add raises OnChatMessageListChanged, so the list overload raises it once per
            // item, not once per batch.
            MessageList.Add(item);
            MsgListScrollToEnd();
        }

        public void AddChatMsg(List<ChatMsgListItemEntity> items)
        {
            foreach (var item in items)
            {
                AddChatMsg(item);
            }
        }

        public void RemoveChatMsg(ChatMsgListItemEntity item)
        {
            // Controls are matched by reference to the entity. If no control matches, the entity
            // is still removed from MessageList.
            var control = panel.Children.OfType<ChatMsgListItemControl>().FirstOrDefault(c => c.ChatMsgItem == item);
            if (control != null) panel.Children.Remove(control);
            MessageList.Remove(item);
        }

        public void ClearChatMsgList()
        {
            panel.Children.Clear();
            MessageList.Clear();
        }

        public void MsgListScrollToEnd()
        {
            scrollViewer.ScrollToEnd();
        }

        /// <summary>
        /// 全体禁言（或只对 item 这个用户）时标记消息发送人的禁言状态
        /// </summary>
        public void IsAllChatBannd(bool isAllChatBannd, OnlineUserEntity item = null)
        {
            foreach (var msg in MessageList)
            {
                // With no item, every message sent by a student is flagged. With an item, only
                // messages whose User == item are flagged. The flag is set on the sender object,
                // so it reaches every message holding that same object.
                if (msg.User != null && (item == null ? msg.User.userRole == (int)UserRole.Student : msg.User == item))
                {
                    msg.User.isChatBannd = isAllChatBannd;
                }
            }
        }

        public void RefreshAllMessageTime()
        {
            foreach (var msg in MessageList)
            {
                // Rebuilds each label from the stored Time. The TimeText setter raises
                // PropertyChanged, so bound time labels update.
                msg.TimeText = msg.Time.GetHourMinuteText();
            }
        }

        /// <summary>
        /// 用在线用户替换消息里同一用户的临时对象
        /// </summary>
        public void ReplaceTempOnlineUser(OnlineUserEntity onlineUser)
        {
            foreach (var msg in MessageList)
            {
                // Only temporary users with a matching userCode are swapped. After the swap,
                // IsAllChatBannd's comparison against that online user matches these messages.
                if (msg.User != null && msg.User.isTemp && msg.User.userCode == onlineUser.userCode)
                {
                    msg.User = onlineUser;
                }
            }
        }

        private void Control_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var control = sender as ChatMsgListItemControl;
            // The message's sender is passed on as is and may be null.
            OnUserItemMouseRightButtonClick?.Invoke(sender, e, control.ChatMsgItem.User);
        }
    }
}
