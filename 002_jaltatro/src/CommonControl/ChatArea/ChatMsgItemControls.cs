/*
 * Builds the chat list item controls in code. ChatMsgListItemControl lays out a header (sender,
 * private target, bound time), then content from the virtual AddContent, then a resend button.
 * ImageMsgItemControl overrides AddContent to show a bound image and an uploading label. Each item
 * uses its message entity as DataContext, so the TimeText, NeedReSend, ImageUrl and IsLoading
 * bindings follow the entity's change notifications. OnlineUserItemControl shows the role and name
 * of the user in its DataContext, with a remove-from-blacklist button for blacklisted users.
 */
using jaltatro.Entity.Room;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace jaltatro.CommonControl.ChatArea
{
    /// <summary>
    /// 一条文字消息：发送人、时间、私聊对象、内容，发送失败时显示重发
    /// </summary>
    public class ChatMsgListItemControl : UserControl
    {
        public ChatMsgListItemEntity ChatMsgItem { get; private set; }
        public event OnMsgItemResendClickHandler OnMsgItemResendClick;
        protected StackPanel body = new StackPanel { Margin = new Thickness(8, 4, 8, 4) };

        public ChatMsgListItemControl(ChatMsgListItemEntity item)
        {
            ChatMsgItem = item;
            DataContext = item;
            // The header text is computed once. A null sender gives an empty name, and a private
            // message appends the target, as "sender 对 target（私聊）".
            string head = (item.User?.userName ?? "") + (item.IsPrivate ? " 对 " + item.ChatToName + "（私聊）" : "");
            DockPanel title = new DockPanel();
            TextBlock time = new TextBlock { Foreground = Brushes.Gray, Margin = new Thickness(6, 0, 0, 0) };
            time.SetBinding(TextBlock.TextProperty, new Binding("TimeText"));
            DockPanel.SetDock(time, Dock.Right);
            title.Children.Add(time);
            title.Children.Add(new TextBlock { Text = head, Foreground = item.IsMe ? Brushes.SteelBlue : Brushes.DimGray });
            body.Children.Add(title);
            Button btnResend = new Button { Content = "重发", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 2, 0, 0) };
            // Shown only while NeedReSend is true; BooleanToVisibilityConverter maps false to
            // Collapsed.
            btnResend.SetBinding(VisibilityProperty, new Binding("NeedReSend") { Converter = new BooleanToVisibilityConverter() });
            btnResend.Click += (s, e) => OnMsgItemResendClick?.Invoke(this, ChatMsgItem);
            // AddContent runs from the base constructor, so an override runs before the derived
            // constructor body. Calling it here places the content between the header and the
            // resend button.
            AddContent();
            body.Children.Add(btnResend);
            Content = body;
        }

        protected virtual void AddContent()
        {
            body.Children.Add(new TextBlock { Text = ChatMsgItem.Content, TextWrapping = TextWrapping.Wrap });
        }
    }

    /// <summary>
    /// 一条图片消息，上传中显示提示，点击图片触发 OnChatImageMsgClick
    /// </summary>
    public class ImageMsgItemControl : ChatMsgListItemControl
    {
        public event OnChatImageMsgClickHandler OnChatImageMsgClick;
        public event OnChatMsgImageSetCompletedHandler OnChatMsgImageSetCompleted;

        public ImageMsgItemControl(ChatMsgListItemEntity item) : base(item)
        {
        }

        protected override void AddContent()
        {
            UrlImage img = new UrlImage { MaxWidth = 200, MaxHeight = 200, HorizontalAlignment = HorizontalAlignment.Left, Cursor = Cursors.Hand };
            img.SetBinding(UrlImage.UrlProperty, new Binding("ImageUrl"));
            // The completion event is raised through Dispatcher.BeginInvoke, so handlers run later
            // on this control's UI thread, whatever thread the image reports from.
            img.OnImageSetCompleted += urlImage => Dispatcher.BeginInvoke(new System.Action(() => OnChatMsgImageSetCompleted?.Invoke(this, urlImage)));
            // The URL is read at click time, so the click reports the local path while one is set
            // and the remote href otherwise.
            img.MouseLeftButtonUp += (s, e) => OnChatImageMsgClick?.Invoke(this, e, ChatMsgItem.ImageUrl);
            body.Children.Add(img);
            TextBlock loading = new TextBlock { Text = "上传中...", Foreground = Brushes.Gray };
            loading.SetBinding(VisibilityProperty, new Binding("IsLoading") { Converter = new BooleanToVisibilityConverter() });
            body.Children.Add(loading);
        }
    }

    /// <summary>
    /// 在线用户（或黑名单用户）一项，DataContext 为 OnlineUserEntity
    /// </summary>
    public class OnlineUserItemControl : UserControl
    {
        public event OnRemoveBlackUserClickHandler OnRemoveBlackUserClick;

        /// <summary>
        /// Null when the DataContext is not an OnlineUserEntity, in which case the remove click
        /// carries a null user.
        /// </summary>
        public OnlineUserEntity UserEntity { get { return DataContext as OnlineUserEntity; } }

        public OnlineUserItemControl()
        {
            DockPanel panel = new DockPanel { Margin = new Thickness(8, 4, 8, 4) };
            Button btnRemove = new Button { Content = "移出黑名单" };
            // Visible only while the bound user's isBlackUser is true.
            btnRemove.SetBinding(VisibilityProperty, new Binding("isBlackUser") { Converter = new BooleanToVisibilityConverter() });
            btnRemove.Click += (s, e) => OnRemoveBlackUserClick?.Invoke(this, new OnRemoveBlackUserClickArgs { UserEntity = UserEntity });
            DockPanel.SetDock(btnRemove, Dock.Right);
            panel.Children.Add(btnRemove);
            TextBlock role = new TextBlock { Foreground = Brushes.SteelBlue, Margin = new Thickness(0, 0, 6, 0) };
            role.SetBinding(TextBlock.TextProperty, new Binding("roleText"));
            panel.Children.Add(role);
            TextBlock name = new TextBlock();
            name.SetBinding(TextBlock.TextProperty, new Binding("userName"));
            panel.Children.Add(name);
            Content = panel;
        }
    }
}
