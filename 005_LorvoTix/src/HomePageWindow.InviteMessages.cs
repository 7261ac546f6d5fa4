/*
 * Four room-message handlers update the teacher's window from dynamic message bodies. Each one
 * queues its work on the dispatcher at ApplicationIdle through `BeginInvokeLogged`, so controls
 * and shared flags change only on the UI thread. Three of them swap which of two overlapping
 * buttons is visible, in both the left toolbar and the "more" popup, so the two copies always
 * agree. The others update the current speaking user's camera flag and `App.MicCameraOpenStatus`,
 * or show a toast, but only when the message's `toUserCode` equals `App.userCode`.
 */
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using System;
using System.Windows;

namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        private void HandleMessage4StudentLock(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                //禁封学生
                int flagOn = (int)msgBody.flagOn;
                // `flagOn` 1 means students are now locked, so both lock buttons are hidden and
                // both unlock buttons shown. Any other value restores the lock buttons.
                if (flagOn == 1)
                {
                    this.btnLockSmall.Visibility = Visibility.Hidden;
                    this.btnOpenStuLocker.Visibility = Visibility.Hidden;

                    this.btnUnLockSmall.Visibility = Visibility.Visible;
                    this.btnCloseStuLocker.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnUnLockSmall.Visibility = Visibility.Hidden;
                    this.btnCloseStuLocker.Visibility = Visibility.Hidden;

                    this.btnLockSmall.Visibility = Visibility.Visible;
                    this.btnOpenStuLocker.Visibility = Visibility.Visible;
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
        }

        private void HandleMessage4InviteCameraResponse(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                string userCode = msgBody.user.userCode;
                int flagAgree = (int)msgBody.flagAgree;
                string userName = msgBody.user.userName;
                string toUserCode = msgBody.toUserCode;
                //如果是当前点击视频通话邀请的学生
                if (this.chatArea.SpeakingControl.CurrentSpeakingUser != null
                    && this.chatArea.SpeakingControl.CurrentSpeakingUser.userCode == userCode)
                {
                    // Replies from anyone other than the current speaking user are ignored, as is
                    // any reply that arrives while nobody is speaking. `flagAgree` 1 marks that
                    // user's camera as open, and every other value marks it closed.
                    if (flagAgree == 1)
                    {   //同意：讲师状态栏同步成通话中！
                        this.chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = true;
                        App.MicCameraOpenStatus = true;
                    }
                    else
                    {   //拒绝邀请 同时中断讲师正在邀请的状态  
                        // Both the user entity and the app-wide flag are reset, so a refusal also
                        // ends the pending invite state. The toast below needs `flagAgree` to be
                        // exactly 0, so a value such as 2 resets state silently.
                        this.chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = false;
                        App.MicCameraOpenStatus = false;
                        //对消息的目标对象进行判断,只有toUserCode==mycode才做弹出提示
                        if (flagAgree == 0 && toUserCode == App.userCode)
                        {
                            // This is queued as a further dispatcher operation, so it runs after
                            // the current delegate returns. The toast text uses
                            // `App.AppParams.StudentName`, not the `userName` read from the
                            // message.
                            this.Dispatcher.BeginInvokeLogged(new Action(() =>
                            {
                                toast.ShowToast("information", string.Format("{0}拒绝打开摄像头", App.AppParams.StudentName));
                            }), null);
                        }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
        }

        private void HandleMessage4LinkMic(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                //是否允许学生上麦
                int flagOn = (int)msgBody.flagOn;
                // `flagOn` 1 shows the two "forbid hand-up" buttons and sets
                // `InteractiveInfo.IsBlodLink` to false. Any other value shows the "allow" buttons
                // and sets it to true.
                if (flagOn == 1)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.IsBlodLink = false;
                    this.btnAllowHandUpSmall.Visibility = Visibility.Hidden;
                    this.btnAllowHandUp.Visibility = Visibility.Hidden;

                    this.btnForbidHandUpSmall.Visibility = Visibility.Visible;
                    this.btnForbidHandUp.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnForbidHandUpSmall.Visibility = Visibility.Hidden;
                    this.btnForbidHandUp.Visibility = Visibility.Hidden;

                    this.btnAllowHandUpSmall.Visibility = Visibility.Visible;
                    this.btnAllowHandUp.Visibility = Visibility.Visible;

                    LorvoTix.CommonInfo.InteractiveInfo.IsBlodLink = true;
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
        }

        private void HandleMessage4MicInviteCall(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                int flagOn = (int)msgBody.flagOn;
                string toUserCode = msgBody.toUserCode;
                string content = msgBody.content;
                string userName = msgBody.user.userName;

                // A toast appears only for a refusal (`flagOn` 0) addressed to this client. Every
                // other combination is just logged.
                if (flagOn == 0 && toUserCode == App.userCode)
                {//拒绝
                    string repString = "拒绝连麦！" + (string.IsNullOrEmpty(content) ? "" : content);
                    logger.Info("拒绝连麦:" + repString);
                    // `userName` must be non-null here because its Length is read. A 12-character
                    // name becomes its first 8 characters plus "…", which is 9 characters. A name
                    // of exactly 10 characters is kept whole.
                    if (userName.Length > 10)
                    {
                        userName = userName.Substring(0, 8) + "…";
                    }
                    this.Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        toast.ShowToast("information", userName + repString);
                    }), null);
                }
                else
                {
                    // The log records the three values that decided the branch, so a missing toast
                    // can be traced.
                    logger.Info(string.Format("拒绝连麦：flagOn={0}, toUserCode={1}, my.userCode={2}", flagOn, toUserCode, App.userCode));
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
        }
    }//end class
}//en namespace
