/*
 * Handles classroom instant messages for the assistant window: student screen lock, mic-link
 * permission, camera invitation replies and class start or end. Each handler reads fields from a
 * dynamic message body and queues its UI work on the window's Dispatcher through
 * DispatcherExtension.BeginInvokeLogged at imMessageDispatcherPriority, so controls are touched
 * only on the UI thread. The lock and mic-link handlers swap pairs of buttons so that only one
 * state's buttons are visible at a time. Ending a class resets shared InteractiveInfo flags and,
 * if this user was speaking, takes them off the mic and reports it to the message API.
 */
using jaltatro.Help;
using log4net;
using System;
using System.CodeDom;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using jaltatro.Entity.Room;
using jaltatro.Common;
using jaltatro.CourseSub;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using LorvoTix.Help.MessageApi;
using LorvoTix.Help;
using LorvoTix.CommonInfo;
namespace LorvoTix
{
    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow : Window
    {
        private void HandleMessage4StudentLock(dynamic msgBody)
        {
            DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                // The cast throws if flagOn is missing or not numeric; 1 means locked and any
                // other value, including 2, counts as unlocked.
                int flag = (int)msgBody.flagOn;
                if (flag == 1)
                {
                    // Locked state hides both lock buttons and shows both unlock buttons, so the
                    // teacher can only offer the opposite action.
                    btnLockSmall.Visibility = Visibility.Collapsed;
                    btnOpenStuLocker.Visibility = Visibility.Collapsed;
                    btnUnLockSmall.Visibility = Visibility.Visible;
                    btnCloseStuLocker.Visibility = Visibility.Visible;


                }
                else
                {
                    // This is the same button layout that DoClassOver restores when it clears a
                    // screen lock.
                    btnUnLockSmall.Visibility = Visibility.Collapsed;
                    btnCloseStuLocker.Visibility = Visibility.Collapsed;
                    btnLockSmall.Visibility = Visibility.Visible;
                    btnOpenStuLocker.Visibility = Visibility.Visible;

                }
            }), imMessageDispatcherPriority);
        }
        private void HandleMessage4LinkMic(dynamic msgBody)
        {
            DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                int flag = (int)msgBody.flagOn;
                if (flag == 1)
                {
                    // IsBlodLink is the inverse of flagOn: allowing mic-link sets it false, and
                    // the else branch sets it true.
                    InteractiveInfo.IsBlodLink = false;
                    //flagOn：0 不允许连麦，1允许连麦
                    btnAllowHandUpSmall.Visibility = Visibility.Collapsed;
                    btnAllowHandUp.Visibility = Visibility.Collapsed;
                    btnForbidHandUpSmall.Visibility = Visibility.Visible;
                    btnForbidHandUp.Visibility = Visibility.Visible;


                }
                else
                {
                    btnForbidHandUpSmall.Visibility = Visibility.Collapsed;
                    btnForbidHandUp.Visibility = Visibility.Collapsed;
                    btnAllowHandUpSmall.Visibility = Visibility.Visible;
                    btnAllowHandUp.Visibility = Visibility.Visible;
                    InteractiveInfo.IsBlodLink = true;

                }
            }), imMessageDispatcherPriority);
        }
        /// <summary>
        /// 连麦请求响应事件
        /// </summary>
        /// <param name="msgBody"> message body</param>
        private void HandleMessage4InviteCameraResponse(dynamic msgBody)
        {
            DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
            {
                // User code and name are read from the nested user object, while toUserCode sits
                // at the top level of the body.
                string interactiveUserCode = (string)msgBody.user.userCode;
                var user = msgBody.user;
                string userName = (string)user.userName;
                string toUserCode = (string)msgBody.toUserCode;

                // Replies are ignored unless they concern the user currently shown in the speaking
                // control; with no speaker, nothing changes.
                if (chatArea.SpeakingControl.CurrentSpeakingUser != null && chatArea.SpeakingControl.CurrentSpeakingUser.userCode == interactiveUserCode)
                {
                    // Only flagAgree 1 opens the camera; every other value closes it.
                    if (msgBody.flagAgree == 1)
                    {
                        chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = true;
                        App.MicCameraOpenStatus = true;
                    }
                    else
                    {
                        chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = false;
                        App.MicCameraOpenStatus = false;
                        // Only an explicit 0 addressed to this client's own user code raises the
                        // refusal toast, so other clients and other non-1 values stay silent.
                        if (msgBody.flagAgree == 0 && toUserCode == App.userCode)
                        {
                            // The toast is queued as a further dispatcher operation with no
                            // priority argument, rather than shown directly inside the current
                            // callback.
                            DispatcherExtension.BeginInvokeLogged(Dispatcher, new Action(() =>
                            {
                                toast.ShowToast("information", string.Format("{0}拒绝打开摄像头", App.AppParams.StudentName));
                            }));
                        }
                    }
                }
            }), imMessageDispatcherPriority);
        }

        /// <summary>
        /// 处理上下课的消息
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4ClassState(dynamic msgBody)
        {
            // The try covers the flagOn cast and the queueing call here, not the work that later
            // runs inside DoClassStart or DoClassOver.
            try
            {
                if ((int)msgBody.flagOn == 1)
                {
                    this.logger.Info("开始处理上课消息");
                    Action clssStart = () =>
                    {
                        DoClassStart();
                    };
                    DispatcherExtension.BeginInvokeLogged(Dispatcher, clssStart, imMessageDispatcherPriority, "上课");
                }
                else
                {
                    this.logger.Info("开始处理下课消息");
                    Action clssOver = () =>
                    {
                        // DoClassOver returns Task<bool>, but the lambda discards it, so its
                        // success or failure only shows up in the log.
                        DoClassOver();
                    };
                    DispatcherExtension.BeginInvokeLogged(Dispatcher, clssOver, imMessageDispatcherPriority, "下课");
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("上下课消息Error:" + ex.Message, ex);
            }
        }
        private void DoClassStart()
        {
            InteractiveInfo.IsStartClass = true;
            // Clearing needStartClass4SwitchRoom marks the pending class start as done once the
            // start message has arrived.
            this.needStartClass4SwitchRoom = false;
            ShowToast("已上课", "information");
            this.logger.Info("上课");
            // Pulling streams starts only after IsStartClass is true.
            SatrtClassPull();
        }
        private async Task<bool> DoClassOver()
        {
            try
            {
                // Class and camera flags are reset first, so the state is cleared even if a later
                // step throws into the catch.
                InteractiveInfo.IsStartClass = false;
                logger.Info("下课InteractiveInfo.IsStartClass = false");
                InteractiveInfo.IsStartCam = false;
                logger.Info("关闭摄像头");
                IsOperateCamShowBtn = false;
                // A screen lock still active at class end is released, and the lock buttons go
                // back to their unlocked layout.
                if (InteractiveInfo.IsStuLockScreen)
                {
                    InteractiveInfo.IsStuLockScreen = false;
                    btnLockSmall.Visibility = Visibility.Visible;
                    btnOpenStuLocker.Visibility = Visibility.Visible;
                    btnUnLockSmall.Visibility = Visibility.Collapsed;
                    btnCloseStuLocker.Visibility = Visibility.Collapsed;
                }
                ShowToast("已下课", "information");
                info.Visibility = Visibility.Visible;
                //关闭拉流
                logger.Info("DoClassOver: 关闭拉流");
                CloseAllPullStreamAsync();
                logger.Info("DoClassOver: 关闭拉流--End");
                // IsHandUping is cleared here whether or not anyone is speaking, and again in the
                // speaker branch.
                InteractiveInfo.IsHandUping = false;
                // The speaker cleanup runs only when someone is on the mic.
                if (chatArea.SpeakingControl.CurrentSpeakingUser != null)
                {
                    IsShowBtnPull = false;
                    IsCamShowBtnPull = false;
                    logger.Info("DoClassOver:下课IsShowBtnPull=false;IsCamShowBtnPull = false;");
                    chatArea.SpeakingControl.gdCamera.Visibility = Visibility.Collapsed;
                    logger.Info("DoClassOver: 下课下麦");
                    InteractiveInfo.IsMicLinking = false;
                    InteractiveInfo.IsMicCamLinking = false;
                    InteractiveInfo.IsHandUping = false;
                    // Worked out before RemoveIsStreamBreak and OnSpeakingEnd, so it reflects who
                    // was speaking when the class ended, whatever those calls change.
                    bool isSelfSpeaking = chatArea.SpeakingControl.CurrentSpeakingUser != null && chatArea.SpeakingControl.CurrentSpeakingUser.userCode == App.userCode;
                    chatArea.SpeakingControl.RemoveIsStreamBreak();
                    chatArea.OnSpeakingEnd();
                    if (isSelfSpeaking)
                    {
                        // Only the user who was speaking gets the hand-up button back and the
                        // end-hand-up button hidden.
                        DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
                        {
                            btnHandUp.Visibility = Visibility.Visible;
                            btnEndHandUp.Visibility = Visibility.Collapsed;
                        }));
                        // Local mic and speaker capture stop before the camera push is closed and
                        // the server is told.
                        InteractiveInfo.EvnevexCatureApi.StopMic();
                        InteractiveInfo.EvnevexCatureApi.StopSpk();
                        logger.Info("DoClassOver: 关闭摄像头");
                        camera.CloseCameraAndPush(true, false);
                        InteractiveInfo.CameraIsOpen = false;
                        // Sends a mic-link disconnect for this user after local devices are
                        // closed; false is only logged, and local state stays cleared either way.
                        bool isSucc = await messageApiHelper.MicLinkConnect(false, App.userCode);
                        if (!isSucc)
                        {
                            logger.Info("DoClassOver: 自己下麦，调用消息接口失败");
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("DoClassOver:下课下麦Error:" + ex.Message, ex);
                // Any exception in the teardown is logged and reported as false instead of
                // propagating to the dispatcher.
                return false;
            }
        }
    }
}
