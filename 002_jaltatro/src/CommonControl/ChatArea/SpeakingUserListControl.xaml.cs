/*
 * Code-behind for a control that keeps a list of users with raised hands and shows one connected
 * user through the player control bztVideo. Loading binds the list to icHandUpList and subscribes
 * to the player's stream-break and play-status events and to the static speaker-repair event, and
 * unloading removes those handlers. Callers fill the list through InitHandUpUserList,
 * AddHandUpUser and RemoveHandUpUser, each of which updates HandUpCount, and start or end a
 * session with OnSpeakingConnected and OnSpeakingEnd. A stream break sets StudentCamBtnPull, and a
 * re-pull raises IsStreamBreak for the owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading.Tasks;
using log4net;
using jaltatro.Entity.Room;
using static jaltatro.CourseSub.DeviceTest.DeviceUserControl.SpeakerSet;
using jaltatro.Common;
using JalbeLio;

namespace jaltatro.CommonControl.ChatArea
{
    /// <summary>
    /// SpeakingUserListControl.xaml 的交互逻辑
    /// </summary>
    public partial class SpeakingUserListControl : UserControl
    {
        ILog logger = LogManager.GetLogger("SpeakingUserListControl");
        /// <summary>
        /// Set by OnSpeakingConnected and cleared by OnSpeakingEnd; it is the DataContext of the
        /// camera grid and the popup menu.
        /// </summary>
        public OnlineUserEntity CurrentSpeakingUser { get; set; }

        //举手
        public ObservableCollection<OnlineUserEntity> HandUpUserList { get; set; } = new ObservableCollection<OnlineUserEntity>();

        /// <summary>
        /// Exposes the XAML-named player so the owner can drive it directly.
        /// </summary>
        public EvnevexPlayLiveVideoUserControl BztVideo { get { return bztVideo; } }

        #region 用户身份

        public UserRole UserRole
        {
            get { return (UserRole)GetValue(UserRoleProperty); }
            set { SetValue(UserRoleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UserRole.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UserRoleProperty =
            DependencyProperty.Register("UserRole", typeof(UserRole), typeof(SpeakingUserListControl), new FrameworkPropertyMetadata(UserRole.None, FrameworkPropertyMetadataOptions.AffectsArrange, UserRoleChanged));

        /// <summary>
        /// The callback does nothing, but the AffectsArrange flag in the registration still
        /// triggers a re-arrange whenever the role changes.
        /// </summary>
        private static void UserRoleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// 是否能操作播放器
        /// </summary>
        public bool CanOperatePlayer
        {
            get { return (bool)GetValue(CanOperatePlayerProperty); }
            set { SetValue(CanOperatePlayerProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CanOperatePlayer.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CanOperatePlayerProperty =
            DependencyProperty.Register("CanOperatePlayer", typeof(bool), typeof(SpeakingUserListControl), new PropertyMetadata(true));

        /// <summary>
        /// 是否能操作摄像头、话筒
        /// </summary>
        public bool CanOperateDevice
        {
            get { return (bool)GetValue(CanOperateDeviceProperty); }
            set { SetValue(CanOperateDeviceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CanOperateDevice.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CanOperateDeviceProperty =
            DependencyProperty.Register("CanOperateDevice", typeof(bool), typeof(SpeakingUserListControl), new PropertyMetadata(true));

        /// <summary> 举手人数</summary>
        public int HandUpCount
        {
            get { return (int)GetValue(HandUpCountProperty); }
            set { SetValue(HandUpCountProperty, value); }
        }

        // Using a DependencyProperty as the backing store for HandUpCount.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HandUpCountProperty =
            DependencyProperty.Register("HandUpCount", typeof(int), typeof(SpeakingUserListControl), new PropertyMetadata(0));

        public SpeakingUserListControl()
        {
            InitializeComponent();
            // Handlers are added in Loaded and removed in Unloaded, so a control that is unloaded
            // and loaded again still has one handler per event.
            Loaded += SpeakingUserListControl_Loaded;
            Unloaded += SpeakingUserListControl_Unloaded;
        }

        private void SpeakingUserListControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A static event keeps a reference to this instance, so without this removal the
                // handler would keep firing after the control leaves the tree.
                jaltatro.CourseSub.DeviceTest.DeviceUserControl.SpeakerSet.OnSpeakerRepaired -= SpeakerSet_OnSpeakerRepaired;
                bztVideo.IsStreamBreak -= BztVideo_IsStreamBreak;
                bztVideo.playStatus -= BztVideo_playStatus;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message, ex);
            }
        }

        private void SpeakingUserListControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebinds whatever collection HandUpUserList currently holds, because
            // InitHandUpUserList may have replaced the instance.
            icHandUpList.ItemsSource = HandUpUserList;
            bztVideo.IsStreamBreak += BztVideo_IsStreamBreak;
            bztVideo.playStatus += BztVideo_playStatus;
            HandUpCount = 0;

            jaltatro.CourseSub.DeviceTest.DeviceUserControl.SpeakerSet.OnSpeakerRepaired += SpeakerSet_OnSpeakerRepaired;
        }

        private void SpeakerSet_OnSpeakerRepaired(string currSpkId, string currSpkName)
        {
            try
            {
                // An empty speaker name is ignored, so the player keeps its current output device.
                if (bztVideo != null)
                {
                    //修复扬声器
                    if (!string.IsNullOrEmpty(currSpkName))
                    {
                        bztVideo.SetSpeaker(currSpkName);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("SpeakerSet_OnSpeakerRepaired Error:" + ex.Message, ex);
            }
        }

        private void BztVideo_playStatus(string playStatus)
        {
            try
            {
                // Only "open", "play" and "end" are logged, each with its own message id; any
                // other status is ignored.
                if (playStatus == "open")
                {
                    logger.Info("连麦BztVideo BztprintfMessage id=30");
                }
                else if (playStatus == "play")
                {
                    logger.Info("连麦BztVideo BztprintfMessage id=31");
                }
                else if (playStatus == "end")
                {
                    logger.Info("连麦BztVideo BztprintfMessage id=35");
                }
            }
            catch (Exception ex)
            {
                logger.Error("连麦BztVideo_playStatus Error:" + ex.Message, ex);
            }
        }

        #region 断流处理
        /// <summary>
        /// 给事件注销方法
        /// </summary>
        public void RemoveIsStreamBreak()
        {
            // Calls to RemoveIsStreamBreak and AddIsStreamBreak should be paired, because each
            // AddIsStreamBreak adds one more subscription.
            bztVideo.IsStreamBreak -= BztVideo_IsStreamBreak;
        }

        /// <summary>
        /// 给事件注册发方法
        /// </summary>
        public void AddIsStreamBreak()
        {
            bztVideo.IsStreamBreak += BztVideo_IsStreamBreak;
        }

        /// <summary>
        /// 断流
        /// </summary>
        /// <param name="isBreak"></param>
        private void BztVideo_IsStreamBreak(bool isBreak)
        {
            // StudentCamBtnPull is a dependency property, so both branches post the assignment
            // through the control's dispatcher instead of setting it on the caller's thread.
            if (isBreak)
            {
                logger.Info("连麦BztVideo_IsStreamBreak 断流");
                DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                {
                    StudentCamBtnPull = true;
                }), null);
            }
            else
            {
                DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                {
                    StudentCamBtnPull = false;
                }), null);
            }

        }

        #endregion

        #region 举手列表

        /// <summary>
        /// 初始化举手列表
        /// </summary>
        /// <param name="lstUser"></param>
        public void InitHandUpUserList(List<OnlineUserEntity> lstUser)
        {
            if (lstUser != null)
            {
                // A non-null list is copied into a new collection, so ItemsSource must be rebound;
                // anything still holding the old collection no longer sees changes.
                HandUpUserList = new ObservableCollection<OnlineUserEntity>(lstUser);
                icHandUpList.ItemsSource = HandUpUserList;
                HandUpCount = HandUpUserList.Count;
            }
            else
            {
                // A null list clears the existing collection in place; ItemsSource is nulled and
                // reassigned to force the items control to rebind.
                HandUpUserList?.Clear();
                icHandUpList.ItemsSource = null;
                icHandUpList.ItemsSource = HandUpUserList;
                HandUpCount = HandUpUserList.Count;
            }
        }

        /// <summary>
        /// 学生举手
        /// </summary>
        /// <param name="user"></param>
        public int AddHandUpUser(OnlineUserEntity user)
        {
            // If nothing has bound the list yet, it is bound here so the new entry appears.
            if (icHandUpList.ItemsSource == null)
            {
                icHandUpList.ItemsSource = HandUpUserList;
            }
            // Contains uses OnlineUserEntity equality; a duplicate is only logged, and the
            // returned count stays the same.
            if (!HandUpUserList.Contains(user))
            {
                HandUpUserList.Add(user);
            }
            else
            {
                logger.Info("举手：" + user.userCode + "，" + user.userName + ", 已在列表里");
            }
            HandUpCount = HandUpUserList.Count;
            // The new count is both stored in HandUpCount and returned, e.g. 3 after a third
            // distinct user raises a hand.
            return HandUpUserList.Count;
        }

        /// <summary>
        /// 学生取消举手
        /// </summary>
        /// <param name="userCode"></param>
        public int RemoveHandUpUser(string userCode)
        {
            if (icHandUpList.ItemsSource == null)
            {
                icHandUpList.ItemsSource = HandUpUserList;
            }
            // Removal matches on userCode, so a different instance for the same user is still
            // removed; an unknown code leaves the list unchanged.
            OnlineUserEntity user = FindHandUpUserByCode(userCode);
            if (user != null)
            {
                HandUpUserList.Remove(user);
                logger.Info("举手列表：移除" + user.userCode + "，" + user.userName);
            }
            HandUpCount = HandUpUserList.Count;
            return HandUpUserList.Count;
        }

        /// <summary>
        /// 遍历查找举手列表里的用户
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public OnlineUserEntity FindHandUpUserByCode(string userCode)
        {
            // ToList takes a snapshot so that List.Find can be used; the first match is returned,
            // or null if none matches.
            return HandUpUserList.ToList().Find(user => user.userCode == userCode);
        }

        /// <summary>
        /// 清空举手列表
        /// </summary>
        public void ClearHandUpList()
        {
            HandUpUserList.Clear();
            // Keeps the bound count in step with the emptied list.
            HandUpCount = HandUpUserList.Count;
        }
        #endregion 举手列表

        #region 连麦通话

        /// <summary>
        /// 老师同意后建立连麦，开始上课
        /// </summary>
        /// <param name="user"></param>
        public void OnSpeakingConnected(OnlineUserEntity user)
        {
            // Marks the user as speaking and binds the camera grid to them; if the slider was not
            // already at 128, resetting it fires SliderVol_ValueChanged, which sets the player
            // volume to 128.
            user.isSpeaking = true;

            CurrentSpeakingUser = user;
            gridStudentCamera.DataContext = CurrentSpeakingUser;
            sliderVol.Value = 128;
        }

        /// <summary>
        /// 停止连麦
        /// </summary>
        public void OnSpeakingEnd()
        {
            // The flags are reset only when a user is connected, but the player is stopped and its
            // image cleared in every case.
            if (CurrentSpeakingUser != null)
            {
                CurrentSpeakingUser.isSpeaking = false;
                CurrentSpeakingUser.isCameraOpen = false;
                CurrentSpeakingUser.isMicOpen = false;
            }
            CurrentSpeakingUser = null;
            gridStudentCamera.DataContext = null;
            bztVideo.StopEx();
            bztVideo.ClearImgCa();

        }

        public void RePullMicLinkStream()
        {
            logger.Info("RePullMicLinkStream");
            // Runs on the dispatcher because it reads a dependency property, and it re-pulls only
            // while StudentCamBtnPull shows a reported break.
            DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
            {
                if (StudentCamBtnPull)
                {
                    // Passes null sender and args, which btnRePull_Click does not use.
                    btnRePull_Click(null, null);
                }
            }), null);
        }
        #endregion

        private void BtnCameraMenu_Click(object sender, RoutedEventArgs e)
        {
            // Clearing DataContext first makes the bindings refresh even when the same user is
            // assigned again.
            popupMenu.DataContext = null;
            popupMenu.DataContext = CurrentSpeakingUser;
            popupMenu.IsOpen = true;
        }

        private void GridStudentCamera_MouseEnter(object sender, MouseEventArgs e)
        {
            gridFloatPanel.Visibility = Visibility.Visible;
        }

        private void GridStudentCamera_MouseLeave(object sender, MouseEventArgs e)
        {
            // The floating panel stays visible while either popup is open, so the mouse can move
            // into a popup without hiding it.
            if (!popupMenu.IsOpen && !popupVolume.IsOpen)
            {
                gridFloatPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void SpeakingUserItemControl_AgreeButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button btn = sender as Button;
                if (btn.Tag is OnlineUserEntity)
                {
                    OnlineUserEntity user = btn.Tag as OnlineUserEntity;
                    // The user arrives in the button's Tag; subscribers get true here and false
                    // from the refuse button.
                    OnHandUpAgreeClick?.Invoke(user, true);
                }
            }
        }

        private void SpeakingUserItemControl_RefuesButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button btn = sender as Button;
                if (btn.Tag is OnlineUserEntity)
                {
                    OnlineUserEntity user = btn.Tag as OnlineUserEntity;
                    OnHandUpAgreeClick?.Invoke(user, false);
                }
            }
        }

        /// <summary>
        /// Disables the given elements, then re-enables them on the UI thread after a two-second
        /// sleep on a thread-pool thread, which throttles repeated clicks.
        /// </summary>
        private void LimitButtonClick(params FrameworkElement[] elements)
        {
            foreach (FrameworkElement element in elements)
            {
                element.IsEnabled = false;
            }
            Task.Run(() =>
            {
                Thread.Sleep(2000);
                DispatcherExtension.BeginInvokeLogged(Application.Current.Dispatcher, new Action(() =>
                {
                    foreach (FrameworkElement element in elements)
                    {
                        element.IsEnabled = true;
                    }
                }), null);
            });
        }

        #region 摄像头断流重拉

        /// <summary>
        /// True from a reported stream break until the next re-pull click; it controls whether
        /// RePullMicLinkStream acts.
        /// </summary>
        public bool StudentCamBtnPull
        {
            get { return (bool)GetValue(StudentCamBtnPullProperty); }
            set { SetValue(StudentCamBtnPullProperty, value); }
        }

        // Using a DependencyProperty as the backing store for StudentCamBtnPull.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StudentCamBtnPullProperty =
            DependencyProperty.Register("StudentCamBtnPull", typeof(bool), typeof(SpeakingUserListControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, StudentCamBtnPullChanged));

        private static void StudentCamBtnPullChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        private void btnRePull_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("btnRePull_Click 点击重新加载连麦");
            // Reconnection is left to the IsStreamBreak subscribers; this handler only raises the
            // event, throttles the button and clears the flag.
            IsStreamBreak?.Invoke(true);
            LimitButtonClick(btnRePull);
            StudentCamBtnPull = false;
        }

        private void SliderVol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (bztVideo != null)
                {
                    //设置音量
                    var noVol = Convert.ToInt32(e.NewValue);
                    bztVideo.VolumeEx(noVol);
                }
            }
            catch (Exception ex)
            {
                logger.Error("连麦播放器音量调节Error：" + ex.Message, ex);
            }
        }

        private void BtnShowVolume_Click(object sender, RoutedEventArgs e)
        {
            popupVolume.IsOpen = true;
        }

        /// <summary>
        /// 断流回调
        /// </summary>
        public event IsStreamBreakHandler IsStreamBreak;

        /// <summary>
        /// 学生举手事件回调
        /// </summary>
        public event StudentHandUpAgreeHandler OnHandUpAgreeClick;
    }
}
