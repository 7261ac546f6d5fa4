/*
 * Starts and resumes the assistant's own mic-link push, plays another user's mic-link stream, sets
 * up devices, closes the window and reacts to camera and speaker events. StartAiLinkMic gets a
 * push address from roomService, moves the camera control into the speaking area, tells the main
 * teacher, starts mic capture and pushing, then announces the link. RePushMicStream asks again
 * with the current link id after a break and either resumes pushing or ends the link.
 * isMicConnecting and needReconnectMic are set and cleared by these methods, while InteractiveInfo
 * holds device and link state shared with other code. DeviceCheck loads the capture API and
 * subscribes its event handlers, so it has to run before those events can be handled.
 */
using jaltatro;
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.CommonWindow.TestWindow;
using jaltatro.CourseSub;
using jaltatro.CourseSub.DeviceTest.DeviceUserControl;
using jaltatro.Entity.Com;
using jaltatro.Entity.CommonParams;
using jaltatro.Entity.Question;
using jaltatro.Entity.Room;
using jaltatro.Help;
using jaltatro.ThemeDictionary;
using ZaltaVex;
using LorvoTix.CommonInfo;
using LorvoTix.Entity.Room;
using LorvoTix.Help;
using LorvoTix.Help.MessageApi;
using LorvoTix.Service;
using SelveVia;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorvoTix
{
	public partial class AssistantWindow : Window
	{
		/// <summary>
		/// If no camera pull path is known, addresses are fetched first and the player opens only
		/// when the path is set afterwards; opening always happens on the dispatcher.
		/// </summary>
		private async void SatrtCamPull()
		{
			if (this.currAssisCamPath != null)
			{
				this.Dispatcher.BeginInvokeLogged(new Action(() => {
					this.OpenCamLiveVideo();
				}), null);
			}
			else
			{
				this.logger.Info("没有摄像头的拉流地址，重新获取。理论上用不到");
				var s = await this.GetPullS();
				if (s)
				{
					this.Dispatcher.BeginInvokeLogged(new Action(() => {
						// Checked again because a successful GetPullS does not by itself guarantee
						// a camera path.
						if (this.currAssisCamPath != null)
							this.OpenCamLiveVideo();
					}), null);
				}
				else
				{
					this.logger.Error($"SatrtCamPull获取拉流地址失败");
				}
			}
		}

		/// <summary>
		/// The flag is set straight after queuing, so it is true before the queued work runs.
		/// Because StartAiLinkMic is async void, this catch only sees exceptions thrown before its
		/// first await.
		/// </summary>
		private void ConnectMicTrue()
		{
			var b = new Action(() => {
				try
				{
					// Clearing the id means GetMicPushStream is called with null, whereas
					// RePushMicStream passes the current id.
					this.currMicConnectId = null;
					this.StartAiLinkMic();
				}
				catch (Exception ex)
				{
					this.logger.Error("StartAiLinkMic Error:" + ex.Message, ex);
					this.isMicConnecting = false;
				}
			});
			this.Dispatcher.BeginInvokeLogged(b, null);
			this.isMicConnecting = true;
		}

		private async void StartAiLinkMic()
		{

			// The accept message below is sent to the main teacher's user code, so linking stops
			// here when that teacher is not in the list.
			var teacher = this.chatArea.FindMainTeacher();
			if(teacher == null)
			{
				this.logger.Info("助教上麦：列表里没有主讲老师");
				EvnevexMessageBox.ShowDialog("主讲老师不在线，无法上麦", this);
				return;
			}

			this.isMicConnecting = true;
			// Entity for the assistant as the new speaker; its device flags are filled in only
			// once a push address is received.
			OnlineUserEntity ue = new OnlineUserEntity
			{
				userCode = App.userCode,
				userName = App.userName,
				avatar = App.avatar,
				userRole = new int?(App.userRole),
				deviceType = new int?(App.deviceType),
				isOnline = true,
				isTemp = false
			};
			var result = await this.roomService.GetMicPushStream(this.currMicConnectId);
			if (result != null)
			{
				int? num = result.code;
				int num2 = 1;
				// Success needs a non-null code equal to 1 and a push address. A null code gives
				// GetValueOrDefault 0, so for example code null or code 0 both lead to the error
				// toast with result.msg.
				if (num.GetValueOrDefault() == num2 & num != null && result.data.pushFlowAddress != null)
				{
					this.currMicConnectId = new int?(result.data.id);
					this.currMicConnectPath = result.data.pushFlowAddress;
					this.chatArea.SpeakingControl.gdCamera.Visibility = Visibility.Visible;
					// Adding an element that already has a parent throws in WPF, so the single
					// camera control is removed before being added back into the speaking grid at
					// 250 by 188.
					this.chatArea.SpeakingControl.gdCamera.Children.Remove(this.camera);
					this.camera.Width = 250;
					this.camera.Height = 188;
					this.chatArea.SpeakingControl.gdCamera.Children.Add(this.camera);
					this.btnHandUp.Visibility = Visibility.Hidden;
					this.btnEndHandUp.Visibility = Visibility.Visible;
					ue.isCameraOpen = false;
					ue.isMicOpen = true;
					ue.isShowOperateMic = true;
					ue.isShowOtherCameraOpen = true;
					ue.isShowOperateVolume = false;
					// A failed accept call is only logged and linking goes on.
					var b0 = await this.messageApiHelper.MicInviteCall(true, teacher.userCode, null);
					if (!b0)
					{
						this.logger.Info("上麦：同意上麦消息接口失败");
					}
					// While the assistant itself speaks, device controls are enabled and player
					// controls are not; PlayOtherUserMicLink enables both.
					this.chatArea.CanOperateDevice = true;
					this.chatArea.CanOperatePlayer = false;
					try
					{
						// Mic capture starts only when a microphone is selected, but pushing below
						// starts either way.
						if (!string.IsNullOrEmpty(InteractiveInfo.CurrentMicrophone))
						{
							this.logger.Info("开始录制麦克风" + InteractiveInfo.CurrentMicrophone);
							InteractiveInfo.IsMicLinking = true;
							InteractiveInfo.IsHandUping = false;
							this.InitializationMic();
						}
						else
						{
							this.logger.Info("麦克风为空");
						}
						InteractiveInfo.EvnevexCatureApi.EvnevexSetSoundWay(1);
						InteractiveInfo.EvnevexCatureApi.SetMicSpkThresholds(20u);
						IntPtr defaultIcon = this.defbitmap.GetHbitmap();
						// Starts pushing to the new address with the selected camera, passing true
						// as the last argument.
						this.camera.ShowMicLinkCamera(this.currMicConnectPath, InteractiveInfo.CurrentCamera, defaultIcon, true);
						InteractiveInfo.IsMicLinking = true;
						// The flags are cleared before announcing the link, so a failed
						// announcement is logged without undoing the push.
						this.needReconnectMic = false;
						this.isMicConnecting = false;
						var b1 = await this.messageApiHelper.MicLinkConnect(true, App.userCode);
						if (!b1)
						{
							this.logger.Info("上麦：上麦调用消息接口失败");
						}
						// The speaking area is updated only after the push has started.
						this.chatArea.OnSpeakingConnected(ue);
					}
					catch (Exception ex)
					{
						this.logger.Error("StartAiLinkMic Error:" + ex.Message, ex);
					}
				}
				else
				{
					this.logger.Info("StartAiLinkMic获取推流地址：返回错误，msg=" + result.msg);
					this.ShowToast(result.msg, "information");
				}
			}
			else
			{
				this.logger.Info("StartAiLinkMic获取推流地址：调用失败");
				this.ShowToast("获取推流地址时发生错误", "information");
			}
		}

		/// <summary>
		/// Resumes pushing after a break with the existing link id. A null response or flagMicOff
		/// equal to 1 ends the link; code 1 with an address restarts the push. Any other code, or a
		/// missing address, neither ends nor restarts the link.
		/// </summary>
		private async void RePushMicStream()
		{
			this.logger.Info("RePushMicStream Start...");
			this.isMicConnecting = true;
			try
			{
				var result = await this.roomService.GetMicPushStream(this.currMicConnectId);
				// No response is treated as the link having ended.
				if (result == null)
				{
					this.logger.Error($"RePushMicStream连麦失败：无法获得连麦地址, currMicConnectId={this.currMicConnectId}");
					this.ShowToast("本次连麦已结束", "information");
					this.StopMicLink();
					return;
				}
				else
				{
					int? num = result.code;
					int num2 = 1;
					if (num.GetValueOrDefault() == num2 & num != null)
					{
						string pushFlowAddress = result.data.pushFlowAddress;
						if (pushFlowAddress != null)
						{
							// A null flagMicOff counts as still linked, the same as 0.
							int? flagMicOff = result.data.flagMicOff;
							if (flagMicOff != null)
							{
								num = result.data.flagMicOff;
								num2 = 1;
								if (num.GetValueOrDefault() == num2 & num != null)
								{
									this.logger.Info("RePushMicStream获取连麦推流地址：已被下麦");
									this.ShowToast("连麦已经结束", "information");
									this.StopMicLink();
									return;
								}
							}
							this.currMicConnectId = new int?(result.data.id);
							this.currMicConnectPath = result.data.pushFlowAddress;
							// Only the push target changes here; the camera control is not moved
							// or resized as it is in StartAiLinkMic.
							this.camera.RePushCameraStream(this.currMicConnectPath);
                            InteractiveInfo.IsMicLinking = true;
                            // Blocks the current thread for 500 ms between restarting the push and
                            // announcing the link.
                            Thread.Sleep(500);
							var b = await this.messageApiHelper.MicLinkConnect(true, App.userCode);
							if (!b)
							{
								this.logger.Info($"{App.AppParams.StudentName}上麦调用消息接口失败222");
							}
							this.needReconnectMic = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.logger.Error("RePushMicStream Error:" + ex.Message, ex);
			}
			// Reached after success, after an unhandled code and after exceptions; the two early
			// returns above skip these resets.
			this.needReconnectMic = false;
			this.isMicConnecting = false;
			this.logger.Info("RePushMicStream End...");
		}



		/// <summary>
		/// Opens only a local preview of the selected camera and returns true only when a camera is
		/// selected and OpenCameraOnlyShow succeeds. Every false path leaves IsMicCamLinking and
		/// CameraIsOpen false, and any exception is logged and returns false.
		/// </summary>
		private bool StartStudentCamShow()
		{
			try
			{
				// Cleared first so a failure at any later step leaves the camera marked closed.
				InteractiveInfo.CameraIsOpen = false;
				this.camera.SettingBeauty();
				if (!string.IsNullOrEmpty(InteractiveInfo.CurrentCamera))
				{
					this.camera.gdCameraTips.Visibility = Visibility.Hidden;
					this.logger.Info("打开摄像头this.currMicConnectPath:" + this.currMicConnectPath + "InteractiveInfo.CurrentCamera:" + InteractiveInfo.CurrentCamera);
					bool flag = this.camera.OpenCameraOnlyShow(InteractiveInfo.CurrentCamera);
					if (flag)
					{
                        InteractiveInfo.IsMicCamLinking = true;
                        InteractiveInfo.CameraIsOpen = true;
						this.chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = true;
						this.logger.Info("打开摄像头成功");
						return true;
					}
                    InteractiveInfo.IsMicCamLinking = false;
                    InteractiveInfo.CameraIsOpen = false;
					this.logger.Info("打开摄像头失败success =false");
					return false;
				}
                InteractiveInfo.IsMicCamLinking = false;
                InteractiveInfo.CameraIsOpen = false;
				// With no camera selected the tip reads that no camera is installed and the tip
				// image is hidden.
				this.camera.gdCameraTips.Visibility = Visibility.Visible;
				this.camera.lblTips.Text = "未安装摄像头";
				this.camera.imgTip.Visibility = Visibility.Hidden;
				return false;
			}
			catch (Exception ex)
			{
				this.logger.Error("ShowUcCamera:" + ex.Message, ex);
				return false;
			}
		}

		private void CloseStudentCamShow()
		{
			
			// Undoes StartStudentCamShow: the preview is closed and both shared flags are cleared.
			this.camera.CloseCameraOnlyShow(false);
            InteractiveInfo.IsMicCamLinking = false;
            InteractiveInfo.CameraIsOpen = false;
		}

		/// <summary>
		/// Plays another user's mic-link stream in the speaking area. Without rtmpUrl the pull
		/// address is looked up by user code; otherwise the given url is used. Returns true only
		/// when the player opened and the user was shown as speaking; every failure is logged and
		/// returns false.
		/// </summary>
		private async Task<bool> PlayOtherUserMicLink(OnlineUserEntity user, string rtmpUrl = null)
		{
			try
			{
				if (rtmpUrl == null)
				{
					// Cleared first so a failed lookup leaves it null and the play step below is
					// skipped.
					this.currOtherMicConnectPath = null;
					try
					{
						var result = await this.roomService.GetMicPullStream(user.userCode);
						// Any code other than 1 leaves the path null; an exception from the lookup
						// is caught just below with the same effect.
						if (result.code == 1)
						{
							this.currOtherMicConnectPath = result.data.mic.rtmpUrl;
							this.logger.Info("rtmpUrl == null 重新获取连麦拉流" + this.currOtherMicConnectPath);
						}
						else
						{
							this.logger.Info("rtmpUrl == null 重新获取连麦拉流地址失败" + result.msg);
						}
					}

					catch (Exception ex)
					{
						this.logger.Error($"别的{App.AppParams.StudentName}上麦" + ex.Message, ex);
					}
				}
				else
				{
					this.currOtherMicConnectPath = rtmpUrl;
				}
				if (this.currOtherMicConnectPath != null)
				{
					try
					{
						this.logger.Info("this.currMicCamPath:" + this.currOtherMicConnectPath + "->OpenRtmpFile");
						// Stream-break handling is removed before OpenRtmpFile and added back
						// after it.
						this.chatArea.SpeakingControl.RemoveIsStreamBreak();
						this.chatArea.SpeakingControl.BztVideo.OpenRtmpFile(this.currOtherMicConnectPath, InteractiveInfo.EvnevexCatureApi.EvnevexGetPushMusic());
						this.chatArea.SpeakingControl.AddIsStreamBreak();
						this.logger.Info("this.currMicCamPath:" + this.currOtherMicConnectPath + "->OpenRtmpFile ed");
						this.logger.Info("OtherConnectMicTrue:" + JsonHelper.ToJson(user));
						// The user is marked as an audio-only speaker with a volume control
						// instead of a mic control, the reverse of what StartAiLinkMic sets for
						// the assistant.
						user.isSpeaking = true;
						user.isCameraOpen = false;
						user.isMicOpen = true;
						user.isOnlySound = true;
						user.isShowOtherCameraOpen = true;
						user.isShowOperateMic = false;
						user.isShowOperateVolume = true;
						this.chatArea.CanOperateDevice = true;
						this.chatArea.CanOperatePlayer = true;
						this.chatArea.OnSpeakingConnected(user);
						// Once linked, the user no longer appears in the hand-up list.
						this.chatArea.RemoveHandUpUser(user.userCode);
						return true;
					}
					catch (Exception ex)
					{
						this.logger.Error("其他人上麦错误：" + ex.Message, ex);
						return false;
					}
				}
				else
				{
					this.logger.Info("this.currOtherMicConnectPath == null");
				}
			}
			catch (Exception ex)
			{
				this.logger.Error("PlayOtherUserMicLink Error:" + ex.Message, ex);
			}
			return false;
		}

		private void ScreenShot()
		{

		}

		private void SetQuestionInfo(QuestionRepEntity entity)
		{
			// Stores the helper's parsed question in quesInfo; the helper also receives this
			// window's logger.
			quesInfo = ClassroomWindowHelper.SetQuestionInfo(entity, logger);
		}

		private void ReadDefaultDevices()
		{
			// This wrapper and those below pass this window's fields and logger to
			// ClassroomWindowHelper.
			ClassroomWindowHelper.ReadDefaultDevices(CameraList, MicrophoneList, SpeakerList, logger);
		}

		private void InitOpenUcCamera()
		{
			ClassroomWindowHelper.InitOpenUcCamera(camera, logger);
		}

		private void ShowUcCamera()
		{
			ClassroomWindowHelper.ShowUcCamera(camera, currMicConnectPath, logger);
		}

		private void ShowTestWindow()
		{
			ClassroomWindowHelper.ShowTestWindow();
		}

        private void AddHomeInfo()
        {
            // The lambda lets the helper set ShowTitle on this window.
            ClassroomWindowHelper.AddHomeInfo(this, tblRoomName, tblUserName, t => ShowTitle = t);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns true only when the user confirms with OK, after the window has been torn down;
        /// the prompt is stricter while class is running.
        /// </summary>
        private bool BeforeCloseAssistantWindow()
        {
            var txt = "确定要离开直播间吗？";
            if (InteractiveInfo.IsStartClass)
            {
                txt = "正在上课，确定要离开直播间吗?";
            }

            var dlgResult = EvnevexMessageBox.ShowDialog(txt, "提示", MessageBoxButton.OKCancel, this);
            if (dlgResult == MessageBoxResult.OK)
            {
                this.DoCloseAssistantWindow();
                return true;
            }
            else
            {
                return false;
            }
        }

        private void DoCloseAssistantWindow()
        {
            this.toast?.DestoryToast();
            // Handlers are detached before Disconnect so no further messages or kick events reach
            // this window while it is torn down.
            App.ImClient.OnMessage -= new SelveVia.BWebSocket.ImClientOnMessageHandler(this.ImClient_OnMessage);
            App.ImClient.OnKickedOut -= new SelveVia.BWebSocket.ImClientOnKickedOutHandler(this.ImClient_OnKickedOut);
            App.ImClient.Disconnect(this.needLogoutIm, true);
            // StopMicLink runs only while a mic link is active.
            if (InteractiveInfo.IsMicLinking)
            {
                this.StopMicLink();
            }
            // Timers stop and the pull streams close after the mic link ends.
            this.StopAllTimer();
            this.RestoreForCurrentThread();
            CloseAllPullStreamAsync();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        private void RefreshDevices4Speaker()
        {
            // Each refresh replaces the whole list with the capture API's current devices.
            this.SpeakerList = InteractiveInfo.EvnevexCatureApi.GetSpeakerList();
        }
        private void RefreshDevices4Microphone()
        {
            this.MicrophoneList = InteractiveInfo.EvnevexCatureApi.GetMicrophoneList();
        }

        private void RefreshDevices4Camera()
        {
            this.CameraList = InteractiveInfo.EvnevexCatureApi.GetCameraList();
        }
        /// <summary>
        /// Each call adds another copy of every handler, because += does not check for duplicates,
        /// so it should run once per window. App.isHaMic and App.isHaCam become false for a null or
        /// empty list. An exception is logged and skips all later steps.
        /// </summary>
        private void DeviceCheck()
        {
            try
            {
                InteractiveInfo.EvnevexCatureApi.Load();
                InteractiveInfo.EvnevexCatureApi.MicValum += BztCatureApi_MicValum;
                InteractiveInfo.EvnevexCatureApi.IsConnectionCamera += BztCatureApi_IsConnectionCamera;
                InteractiveInfo.EvnevexCatureApi.IsConnectionMic += BztCatureApi_IsConnectionMic;
                InteractiveInfo.EvnevexCatureApi.IsConnectionSpk += BztCatureApi_IsConnectionSpk;
                InteractiveInfo.EvnevexCatureApi.OpenFailCamera += BztCatureApi_OpenFailCamera;
                InteractiveInfo.EvnevexCatureApi.OnDefaultDeviceChanged += BztCatureApi_OnDefaultDeviceChanged;
                InteractiveInfo.EvnevexCatureApi.OnPushStreamBreak += BztCatureApi_OnPushStreamBreak;
                InteractiveInfo.EvnevexCatureApi.OnCameraCaptureErrorReturn += BztCatureApi_OnCameraCaptureErrorReturn;
                InteractiveInfo.EvnevexCatureApi.OnPushStreamThreadReturnError += BztCatureApi_OnPushStreamThreadReturnError;
                SpeakerSet.SetSpkV += this.SpeakerSet_SetSpkV;
                SpeakerSet.OnSpeakerRepaired += SpeakerSet_OnSpeakerRepaired;
                this.RefreshDevices4Camera();
                this.RefreshDevices4Microphone();
                this.RefreshDevices4Speaker();
                if (this.MicrophoneList == null || this.MicrophoneList.Count == 0)
                {
                    App.isHaMic = false;
                }
                else
                {
                    App.isHaMic = true;
                }
                if (this.CameraList == null || this.CameraList.Count == 0)
                {
                    App.isHaCam = false;
                }
                else
                {
                    App.isHaCam = true;
                }
            }
            catch (Exception ex)
            {
                this.logger.Error("DeviceCheck:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Setting isFailCamera makes ChatArea_OperateCameraMenuClick refuse further camera
        /// operations.
        /// </summary>
        private async void BztCatureApi_OpenFailCamera(bool isFail)
        {
            EvnevexMessageBox.ShowOk("打开失败，你的摄像头可能被其他应用程序占用，或不具有摄像头使用权限，请检查",this,true);
            this.isFailCamera = true;
            // The speaking user is marked camera-off and device info (0, 1) is sent only if a
            // camera link was active.
            if (InteractiveInfo.IsMicCamLinking)
            {
                // Guarded because there may be no current speaking user.
                try
                {
                    this.chatArea.SpeakingControl.CurrentSpeakingUser.isCameraOpen = false;
                    InteractiveInfo.IsMicCamLinking = false;
                }
                catch (Exception ex)
                {
                    this.logger.Error($"{App.AppParams.StudentName}打开麦克风失败后关闭 err" + ex.Message, ex);
                }
                var b = await this.messageApiHelper.DeviceInfo(0, 1);
                if (!b)
                {
                    this.logger.Info("硬件信息调用消息接口失败");
                }
            }
            // The closed-camera tip is shown in every case, queued on the UI thread.
            this.Dispatcher.BeginInvokeLogged(new Action(delegate
            {
                this.camera.lblTips.Text = "已关闭摄像头";
                this.camera.imgTip.Visibility = Visibility.Visible;
                this.camera.gdCameraTips.Visibility = Visibility.Visible;
            }), null);
        }

        /// <summary>
        /// On plug-in the list is refreshed, and the new speaker is adopted only if none is
        /// selected. On unplug the system default speaker is adopted when it is non-empty and
        /// differs from the current one, and toasts are suppressed on the test tab.
        /// </summary>
        private void BztCatureApi_IsConnectionSpk(bool isConnect, string spk)
        {
            if (isConnect)
            {
                this.RefreshDevices4Speaker();
                if (string.IsNullOrEmpty(InteractiveInfo.CurrentSpeaker))
                {
                    InteractiveInfo.CurrentSpeaker = spk;
                }
                this.Dispatcher.BeginInvokeLogged(new Action(delegate
                {
                    // This toast is shown even when an existing speaker was kept.
                    this.toast.ShowToast("information", "当前扬声器切换到新插入的设备");
                }), null);
            }
            else
            {
                string text = InteractiveInfo.EvnevexCatureApi.GetDefaultAudioDeviceSafe(0);
                if (!string.IsNullOrEmpty(text) && text != InteractiveInfo.CurrentSpeaker)
                {
                    InteractiveInfo.CurrentSpeaker = text;
                    if (!InteractiveInfo.IsTestTab)
                    {
                        this.Dispatcher.BeginInvokeLogged(new Action(delegate
                        {
                            this.toast.ShowToast("information", "扬声器设备插入，已切换到默认设备");
                        }), null);
                    }
                    // Returns after switching so the unplug toast below is not also shown.
                    return;
                }
                // Reached when there is no default device or it is already current; the speaker
                // setting is left unchanged.
                if (!InteractiveInfo.IsTestTab)
                {
                    this.Dispatcher.BeginInvokeLogged(new Action(delegate
                    {
                        this.toast.ShowToast("information", "扬声器设备已拔出");
                    }), null);
                }

            }
        }
    }
}
