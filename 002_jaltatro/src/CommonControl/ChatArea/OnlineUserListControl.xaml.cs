/*
 * Keeps a master list of online users and a blacklist, and shows them in the icOnlineList and
 * icBlackList item controls. The blacklist collection is bound directly, so adding or removing
 * entries shows at once. The online view is a filtered copy that SearchOnlinUser4Show rebuilds and
 * rebinds, so changes to the master list appear only when that method runs. Typing in the search
 * box only stores the text. Pressing Enter outside an IME composition, or losing focus, raises
 * OnOnlineUserSearch unless IsSeaching is set.
 */
using jaltatro.Common;
using jaltatro.Entity.Room;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace jaltatro.CommonControl.ChatArea
{
    /// <summary>
    /// OnlineUserListControl.xaml 的交互逻辑
    /// </summary>
    public partial class OnlineUserListControl : UserControl
    {
        /// <summary>
        /// Used only by the search box handlers to log exceptions they catch.
        /// </summary>
        private ILog logger = LogManager.GetLogger("OnlineUserListControl");

        /// <summary>
        /// WPF calls UserRoleChanged only when the value actually changes, so the two visibility
        /// flags keep their own defaults until a role other than None is set.
        /// </summary>
        public static readonly DependencyProperty UserRoleProperty =
           DependencyProperty.Register("UserRole", typeof(UserRole), typeof(OnlineUserListControl),
               new FrameworkPropertyMetadata(UserRole.None,
                   FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(UserRoleChanged)));

        /// <summary>
        /// Becomes true only for the Teacher or Assistant role, through UserRoleChanged.
        /// </summary>
        public static readonly DependencyProperty IsShowBlcakListProperty =
           DependencyProperty.Register("IsShowBlcakList", typeof(bool), typeof(OnlineUserListControl),
               new PropertyMetadata(false));

        /// <summary>
        /// Starts true, but UserRoleChanged turns it off for any role other than Teacher or
        /// Assistant.
        /// </summary>
        public static readonly DependencyProperty IsShowSeacherProperty =
           DependencyProperty.Register("IsShowSeacher", typeof(bool), typeof(OnlineUserListControl),
               new PropertyMetadata(true));
        
        /// <summary>
        /// Master list of users; InitOnlineUser replaces the instance, so a reference obtained
        /// earlier from OnlineUserList no longer tracks the control.
        /// </summary>
        private List<OnlineUserEntity> lstOnlineUser = new List<OnlineUserEntity>();
        /// <summary>
        /// Filtered view of the master list; each rebuild creates a new instance, so ItemsSource
        /// has to be reassigned after it.
        /// </summary>
        private ObservableCollection<OnlineUserEntity> lstOnlineUser4Show = new ObservableCollection<OnlineUserEntity>();
        /// <summary>
        /// Bound directly to icBlackList; InitBlackUser replaces the instance and rebinds it.
        /// </summary>
        private ObservableCollection<OnlineUserEntity> lstBlackUser = new ObservableCollection<OnlineUserEntity>();
        public event OnOnlineUserSearchHandler OnOnlineUserSearch;
        public string SearchNameText { get; set; } = "";

        /// <summary>
        /// Returns the live master list, not a copy; changing it does not refresh the displayed
        /// list.
        /// </summary>
        public List<OnlineUserEntity> OnlineUserList
        {
            get
            {
                return lstOnlineUser;
            }
        }

        /// <summary>
        /// Returns a new list copied while holding the shared lock, or an empty list when the
        /// collection is null.
        /// </summary>
        public List<OnlineUserEntity> BlackUserList
        {
            get
            {
                lock (ChatAreaTabControl.BlackUserListLocker)
                {
                    if (lstBlackUser == null)
                    {
                        return new List<OnlineUserEntity>(0);
                    }
                    return lstBlackUser.ToList();
                }
            }
        }

        public UserRole UserRole
        {
            get { return (UserRole)GetValue(UserRoleProperty); }
            set { SetValue(UserRoleProperty, value); }
        }
        private static void UserRoleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is OnlineUserListControl)
            {
                OnlineUserListControl control = sender as OnlineUserListControl;
                if (control.UserRole == UserRole.Teacher || control.UserRole == UserRole.Assistant)
                {
                    control.IsShowBlcakList = true;
                    control.IsShowSeacher = true;
                }
                else
                {
                    control.IsShowBlcakList = false;
                    control.IsShowSeacher = false;
                }
            }
        }
        public bool IsShowBlcakList
        {
            get { return (bool)GetValue(IsShowBlcakListProperty); }
            set { SetValue(IsShowBlcakListProperty, value); }
        }
        public bool IsShowSeacher
        {
            get { return (bool)GetValue(IsShowSeacherProperty); }
            set { SetValue(IsShowSeacherProperty, value); }
        }

        public bool IsSeaching { get; set; }

        /// <summary>
        /// Binds the view collection and the blacklist to their item controls; any later
        /// replacement of either collection must rebind it the same way.
        /// </summary>
        public OnlineUserListControl()
        {
            InitializeComponent();

            lstOnlineUser = new List<OnlineUserEntity>();
            lstBlackUser = new ObservableCollection<OnlineUserEntity>();
            lstOnlineUser4Show = new ObservableCollection<OnlineUserEntity>();

            this.icOnlineList.ItemsSource = lstOnlineUser4Show;
            this.icBlackList.ItemsSource = lstBlackUser;
        }

        /// <summary>
        /// 踢人黑名单事件
        /// </summary>
        public event OnRemoveBlackUserClickHandler OnRemoveBlackUserClick;

        /// <summary>
        /// 鼠标右键事件
        /// </summary>
        public event OnUserItemMouseRightButtonClickHandler OnUserItemMouseRightButtonClick;

        /// <summary>
        /// With no user given, sets the ban flag on every Student in the master list and leaves
        /// other roles as they are. Otherwise it sets the flag only on the entry with the same
        /// userCode, and does nothing if there is no such entry.
        /// </summary>
        public void IsAllChatBannd(bool isBand,OnlineUserEntity userEntity=null)
        {
            if (userEntity == null)
            {
                foreach (OnlineUserEntity user in lstOnlineUser)
                {
                    if (user.userRole == (int)UserRole.Student)
                    {
                        user.isChatBannd = isBand;
                    }
                }
            }
            else
            {
                OnlineUserEntity isTureUser = lstOnlineUser.FirstOrDefault(q => q.userCode == userEntity.userCode);
                if(isTureUser != null)
                {
                    isTureUser.isChatBannd = isBand;
                }
            }
        }

        /// <summary>
        /// Copies the given list, so later changes to the caller's list do not reach the control.
        /// It sorts only when meUserCode is non-empty. A null list clears both lists and unbinds
        /// icOnlineList until the next rebuild binds it again.
        /// </summary>
        public void InitOnlineUser(List<OnlineUserEntity> onlineUsers, string meUserCode = null)
        {
            if (onlineUsers != null)
            {
                lstOnlineUser = new List<OnlineUserEntity>(onlineUsers);
                if (!string.IsNullOrEmpty(meUserCode))
                {
                    SortUserList(meUserCode);
                }
                
                SearchOnlinUser4Show();
            }
            else
            {
                lstOnlineUser?.Clear();
                lstOnlineUser4Show?.Clear();
                this.icOnlineList.ItemsSource = null;
            }
        }

        /// <summary>
        /// A null argument clears the current blacklist in place and keeps its binding.
        /// </summary>
        public void InitBlackUser(List<OnlineUserEntity> blackUsers)
        {
            if (blackUsers != null)
            {
                lstBlackUser = new ObservableCollection<OnlineUserEntity>(blackUsers);
                this.icBlackList.ItemsSource = lstBlackUser;
            }
            else
            {
                lstBlackUser?.Clear();
            }
        }

        /// <summary>
        /// Upserts by userCode. A new user is appended and, if meUserCode is given, the list is
        /// re-sorted. An existing entry receives the new fields, is marked online and not
        /// temporary, and keeps its position. Returns true only when the user was added, false for
        /// an update.
        /// </summary>
        public bool AddOnlineUser(OnlineUserEntity user, string meUserCode = null)
        {
            var index = lstOnlineUser.FindIndex(q => q.userCode == user.userCode);
            if (index < 0)
            {
                lstOnlineUser.Add(user);
                if (!string.IsNullOrEmpty(meUserCode))
                {
                    SortUserList(meUserCode);
                }
            }
            else
            {
                var onlineUser = lstOnlineUser[index];
                onlineUser.userName = user.userName;
                onlineUser.userRole = user.userRole;
                onlineUser.deviceType = user.deviceType;
                onlineUser.avatar = user.avatar;
                onlineUser.isOnline = true;
                onlineUser.isChatBannd = user.isChatBannd;
                onlineUser.isTemp = false;
            }
            SearchOnlinUser4Show();

            return (index < 0);
        }

        /// <summary>
        /// Removes the entry from both the master list and the view directly, without a rebuild.
        /// The object is also marked offline for anyone else still holding it. Returns false when
        /// the code is not found.
        /// </summary>
        public bool RemoveOnlineUser(string userCode)
        {
            OnlineUserEntity user = lstOnlineUser.Find(u => u.userCode == userCode);
            if (user != null)
            {
                lstOnlineUser.Remove(user);
                user.isOnline = false;
                lstOnlineUser4Show.Remove(user);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A user whose userCode is already in the blacklist is ignored, so codes stay unique.
        /// </summary>
        public void AddBlackUser(OnlineUserEntity user)
        {
            if (!lstBlackUser.Any(q => q.userCode == user.userCode))
            {
                lstBlackUser.Add(user);
            }
        }

        public void RemoveBlackUser(string userCode)
        {
            // Finds the entry in a copied list, then removes that same instance from the bound
            // collection; an unknown code changes nothing.
            var user = lstBlackUser.ToList().Find(u => u.userCode == userCode);
            if (user != null)
            {
                lstBlackUser.Remove(user);
            }
        }

        /// <summary>
        /// Updates only the master list entry; the view is not rebuilt here.
        /// </summary>
        public void SetUserSpeaking(string userCode, bool isSpeaking)
        {
                OnlineUserEntity user = lstOnlineUser.Find(u => u.userCode == userCode);
                if (user != null)
                {
                    user.isSpeaking = isSpeaking;
                }
        }

        /// <summary>
        /// Returns null both for an empty list and for a code that is not present.
        /// </summary>
        public OnlineUserEntity FindOnlineUserByCode(string userCode)
        {
            if (lstOnlineUser == null || lstOnlineUser.Count == 0)
            {
                return null;
            }
            OnlineUserEntity user = lstOnlineUser.Find(u => u.userCode == userCode);
            return user;
        }

        /// <summary>
        /// Returns the first Teacher in the current list order; after SortUserList, teachers come
        /// first.
        /// </summary>
        public OnlineUserEntity FindMainTeacher()
        {
            if (lstOnlineUser == null || lstOnlineUser.Count == 0)
            {
                return null;
            }
            OnlineUserEntity user = lstOnlineUser.Find(u => u.userRole == (int)UserRole.Teacher);
            return user;
        }

        public OnlineUserEntity FindBlackUserByCode(string userCode)
        {
            if (lstBlackUser == null || lstBlackUser.Count == 0)
            {
                return null;
            }
            var user = lstBlackUser.ToList().Find(u => u.userCode == userCode);
            return user;
        }

        /// <summary>
        /// Public way to rebuild the view, for example after SearchNameText was set by typing.
        /// </summary>
        public void RefreshOnlineUserListUI()
        {
            SearchOnlinUser4Show();
        }

        /// <summary>
        /// Only users with isOnline true are shown. A non-empty trimmed search text also requires
        /// userName to contain it as an ordinal, case-sensitive substring: "li" matches "Alice" but
        /// not "ALICE".
        /// </summary>
        private void SearchOnlinUser4Show()
        {
            string searchName = this.SearchNameText.Trim();
            if (string.IsNullOrEmpty(searchName))
            {
                var lstTmp = lstOnlineUser.FindAll(u => u.isOnline == true);
                lstOnlineUser4Show = new ObservableCollection<OnlineUserEntity>(lstTmp);
            }
            else
            {
                var lstTmp = lstOnlineUser.FindAll(user => user.userName.Contains(searchName) && user.isOnline == true);
                lstOnlineUser4Show = new ObservableCollection<OnlineUserEntity>(lstTmp);
            }
            this.icOnlineList.ItemsSource = lstOnlineUser4Show;
            // NoSearch is shown whenever the view is empty, whether that comes from the filter or
            // from having no online users.
            if (lstOnlineUser4Show.Count == 0)
            {
                NoSearch.Visibility = Visibility.Visible;
            }
            else
            {
                NoSearch.Visibility = Visibility.Collapsed;
            }
        }

        //input
        private void TbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only stores the text; filtering waits for a search event handler or
                // RefreshOnlineUserListUI.
                SearchNameText = tbSearch.Text.Trim();
            }
            catch (Exception ex)
            {
                logger.Error("TbSearch_TextChanged Error:" + ex.Message, ex);
            }
        }
        private void OnlineUserItemControl_OnRemoveBlackUserClick(object sender, OnRemoveBlackUserClickArgs args)
        {
            // Re-raises the item's event with this control as the sender.
            OnRemoveBlackUserClick?.Invoke(this, args);
        }

        /// <summary>
        /// The user comes from the item's DataContext; the original sender and mouse arguments are
        /// passed on unchanged.
        /// </summary>
        private void OnlineUserItemControl_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is OnlineUserItemControl)
            {
                var control = (OnlineUserItemControl)sender;
                if (control.DataContext is OnlineUserEntity)
                {
                    OnlineUserEntity user = (OnlineUserEntity)control.DataContext;
                    OnUserItemMouseRightButtonClick?.Invoke(sender, e, user);
                }
            }
        }

        /// <summary>
        /// Sort order: teachers first, then a lower numeric userRole, then the meUserCode user
        /// within the same role, then userName via CompareTo. Example: roles 2 and 3 give 2 - 3 =
        /// -1, so the role-2 user comes first. If either role is null, the names decide after the
        /// teacher check.
        /// </summary>
        private void SortUserList(string meUserCode)
        {
            // Lists of zero or one entry are left unsorted.
            if (lstOnlineUser != null && lstOnlineUser.Count > 1)
            {

                lstOnlineUser.Sort(delegate (OnlineUserEntity a, OnlineUserEntity b)
                {
                    if (a.userRole == (int)UserRole.Teacher && b.userRole != (int)UserRole.Teacher)
                    {
                        return -1;
                    }
                    else if (b.userRole == (int)UserRole.Teacher && a.userRole != (int)UserRole.Teacher)
                    {
                        return 1;
                    }

                    if (a.userRole != null && b.userRole != null)
                    {
                        if (a.userRole != b.userRole)
                        {
                            return a.userRole.Value - b.userRole.Value;
                        }
                        if (a.userCode == meUserCode && b.userCode != meUserCode)
                        {
                            return -1;
                        }
                        else if (b.userCode == meUserCode && a.userCode != meUserCode)
                        {
                            return 1;
                        }
                    }
                    return a.userName.CompareTo(b.userName);
                });
            }
        }

        /// <summary>
        /// Set when the IME handled a key-down, so the following Enter key-up, which confirms a
        /// composition, does not start a search.
        /// </summary>
        private bool isImeKeyDown;
        /// <summary>
        /// Enter starts a search only when no IME composition is pending and IsSeaching is false.
        /// The IME flag is cleared after every key-up, including when an exception is logged.
        /// </summary>
        private void TbSearch_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return && !isImeKeyDown)
                {
                    if(IsSeaching)
                    {
                        isImeKeyDown = false;
                        return;
                    }
                    SearchNameText = tbSearch.Text.Trim();
                    OnOnlineUserSearch?.Invoke(SearchNameText);
                }
                isImeKeyDown = false;
            }
            catch(Exception ex)
            {
                logger.Error("TbSearch_KeyDown Error:" + ex.Message, ex);
                isImeKeyDown = false;
            }
        }

        /// <summary>
        /// Losing focus also raises the search, so Enter followed by a focus change can raise it
        /// twice for the same text.
        /// </summary>
        private void TbSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsSeaching)
                {
                    return;
                }
                SearchNameText = tbSearch.Text.Trim();
                OnOnlineUserSearch?.Invoke(SearchNameText);
            }
            catch (Exception ex)
            {
                logger.Error("TbSearch_LostFocus Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// PreviewKeyDown runs before KeyUp, which lets the IME flag be set before TbSearch_KeyUp
        /// reads it.
        /// </summary>
        private void TbSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.ImeProcessed)
            {
                isImeKeyDown = true;
            }
        }
    }
}
