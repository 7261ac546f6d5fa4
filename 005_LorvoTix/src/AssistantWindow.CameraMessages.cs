/*
 * Handles incoming IM messages about the camera and the answer machine in the assistant window.
 * Each handler reads fields from a dynamic message body and does its work in an action queued on
 * the window dispatcher at imMessageDispatcherPriority, so UI changes run on the UI thread. Camera
 * messages toggle InteractiveInfo flags, the camera placeholder and pulling or stopping of the
 * camera stream, or answer an invitation. Answer-machine messages open or finish the student
 * answer window.
 */
using ZaltaVex;
using LorvoTix.CommonInfo;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using jaltatro.Common;
using jaltatro.CommonControl;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.CommonWindow.Question;
using jaltatro.CourseSub;
using JalbeLio;
using log4net;
using log4net.Util;
using MoonPdfLib;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Markup;
using MessageBox = System.Windows.MessageBox;

namespace LorvoTix
{
    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow : Window
    {

        #region 连摄像头

        /// <summary>
        /// 处理学生端发起的打开摄像头消息
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4TeacherCamera(dynamic msgBody)
        {
            // flagOn 1 means the teacher's camera is on: the placeholder image is hidden, and the
            // stream is pulled only while btnCameraOpen is visible. Any other value shows the
            // placeholder and stops the camera stream.
            Action action = () =>
                {
                    try
                    {
                        // A flagOn that cannot be converted to int throws here and is only logged.
                        int flagOn = (int)msgBody.flagOn;
                        if (flagOn == 1)
                        {
                            logger.Info("老师打开摄像头");
                            InteractiveInfo.IsStartCam = true;
                            IsOperateCamShowBtn = true;
                            gdCameraImg.Visibility = Visibility.Collapsed;
                            if (btnCameraOpen.Visibility == Visibility.Visible)
                            {
                                SatrtCamPull();
                            }
                        }
                        else
                        {
                            gdCameraImg.Visibility = Visibility.Visible;
                            logger.Info("老师关闭摄像头");
                            InteractiveInfo.IsStartCam = false;
                            IsOperateCamShowBtn = false;
                            StopCamFile();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("摄像头开关" + ex.Message, ex);
                    }
                };
            this.Dispatcher.BeginInvokeLogged(action, imMessageDispatcherPriority);
        }
        private void HandleMessage4InviteCamera(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(async () =>
            {
                try
                {
                    // The inviter's code is stored before branching, so the refusal below is
                    // addressed to that user.
                    toUserCode = msgBody.user.userCode;
                    int flagOn = (int)msgBody.flagOn;
                    if (flagOn == 1)
                    {
                        //如果视频打开数量为0（获取摄像头目录就是0）
                        if (InteractiveInfo.EvnevexCatureApi.CameraListCount == 0 || isFailCamera)
                        {
                            // With no camera, or after a camera failure, the invitation is refused
                            // at once. The link flag is cleared and a negative response is sent
                            // without asking the user.
                            InteractiveInfo.IsMicCamLinking = false;
                            bool result = await messageApiHelper.InviteOpenCameraResponse(false, toUserCode);
                            if (!result)
                            {
                                logger.Info("拒绝打开摄像头调用消息接口失败");
                            }
                        }
                        else
                        {
                            // Only one consent dialog is shown at a time; a repeated invite while
                            // resultInviteCam is set is ignored, and the Closing handler is
                            // attached once per dialog.
                            if (resultInviteCam == null)
                            {
                                resultInviteCam = EvnevexMessageBox.Show("老师邀请打开摄像头，是否同意？", "提示", MessageBoxButton.OKCancel, this, true);
                                resultInviteCam.Closing += ResultInviteCam_Closing;
                            }
                        }
                    }
                    else
                    {
                        // Closing the invited camera marks the speaking user's camera as off and
                        // shows the default bitmap in the mic-link camera view. It also clears the
                        // link flag and reports device info with the arguments 0 and 1.
                        chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = false;
                        var picBitmapHbit = defbitmap.GetHbitmap();
                        this.camera.ShowMicLinkCamera(currMicConnectPath, InteractiveInfo.CurrentCamera, picBitmapHbit, true);
                        InteractiveInfo.IsMicCamLinking = false;
                        bool result = await messageApiHelper.DeviceInfo(0, 1);
                        if (!result)
                        {
                            logger.Info("发送硬件信息调用消息接口失败");
                        }
                    }

                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("{0}打开关闭{1}连麦摄像头", App.AppParams.TeacherName, App.AppParams.StudentName) + ex.Message, ex);
                }
            }), imMessageDispatcherPriority);
        }
        #endregion


        #region 客户端消息处理
        /// <summary>
        /// 处理学生端发起的答题器开始答题
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4AnswerMachineStart(dynamic msgBody, string gid)
        {
            try
            {
                Action action = () =>
                {
                    // Messages with no gid, or whose gid equals pushgid, are ignored. Otherwise
                    // the window is restored if minimized, the question set code and push count
                    // are stored, and the answer window is shown.
                    if (gid != null && gid != pushgid)
                    {
                        if (WindowState == WindowState.Minimized)
                        {
                            WindowState = WindowState.Normal;
                            Activate();
                        }
                        currQuestionSetCode = msgBody.questionsetCode;
                        pushCount = (int)msgBody.pushCount;
                        this.ShowStudentAnswerWindow(currQuestionSetCode);
                    }
                };
                this.Dispatcher.BeginInvokeLogged(action, imMessageDispatcherPriority);
            }
            catch (Exception ex)
            {
                logger.Error("答题器开始答题消息Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 处理学生端发起的答题器结束答题
        /// </summary>
        private void HandleMessage4AnswerMachineStop()
        {

            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    // When isOwnerFinish is set the stop message is ignored. Otherwise an open
                    // answer window is asked to finish; with no window, nothing happens.
                    if (!isOwnerFinish)
                    {
                        ansWin?.GetFinishQuestion();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("答题器结束答题消息" + ex.Message, ex);
                }
            }), imMessageDispatcherPriority);

        }
        #endregion
    }
}
