/*
 * Static helpers shared by the classroom windows. They convert a question-set response into the
 * single-question form the UI uses, pick a default camera, microphone and speaker from saved live
 * settings, and prepare the camera view. They also start the system check, fill the title bar and
 * reconnect IM. Most of them work through the static InteractiveInfo state rather than return
 * values, and those that log take the caller's logger.
 */
using jaltatro.Common;
using jaltatro.CommonWindow.TestWindow;
using jaltatro.CourseSub;
using jaltatro.Entity.Com;
using jaltatro.Entity.CommonParams;
using jaltatro.Entity.Question;
using jaltatro.Help;
using LorvoTix.CommonInfo;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LorvoTix
{
    /// <summary>
    /// 老师窗口（HomePageWindow）与助教窗口（AssistantWindow）共用的课堂窗口方法
    /// </summary>
    public static class ClassroomWindowHelper
    {
		/// <summary>
		/// Flattens every question and detail of the response into one QuestionInfoEntity. The
		/// options (list2, list3) are replaced on each detail, so only the last detail's options
		/// survive, while the answers accumulate across all details. For two details with answers
		/// [0] and [2], answer becomes [0, 2] and optionList comes from the second detail with only
		/// index 2 marked right. The question type is taken from the last set entry.
		/// </summary>
		public static QuestionInfoEntity SetQuestionInfo(QuestionRepEntity entity, ILog logger)
		{
			try
			{
				QuestionDetails questionInfo1 = new QuestionDetails();
				List<Lsteditquestion> list = new List<Lsteditquestion>();
				Lsteditquestion lsteditquestion = new Lsteditquestion();
				List<OptionTextContent> list2 = new List<OptionTextContent>();
				AnswerTextContent answerTextContent = new AnswerTextContent();
				List<QuestionOptionEntity> list3 = new List<QuestionOptionEntity>();
				// This default type code is kept only when questionsetQuestionVos is empty.
				string text = "DUOX";
				foreach (Questionsetquestionvo current in entity.data.questionsetQuestionVos)
				{
					foreach (Questiondetailvo current2 in current.questionVo.questionDetailVos)
					{
						list2 = JsonHelper.ToObject<List<OptionTextContent>>(current2.optionText);
						list3 = JsonHelper.ToObject<List<QuestionOptionEntity>>(current2.optionText);
						AnswerTextContent answerTextContent2 = JsonHelper.ToObject<AnswerTextContent>(current2.answerText);
						foreach (int current3 in answerTextContent2.answer)
						{
							answerTextContent.answer.Add(current3);
							// Each answer value is used as a zero-based index into this detail's
							// options. An index beyond the option count throws, and the whole
							// method then returns null through the catch.
							list3[current3].IsRightAnswer = true;
						}
					}
					text = current.questionType;
				}
				lsteditquestion.optionTextContent = JsonHelper.ToJson(list2);
				lsteditquestion.answerTextContent = JsonHelper.ToJson(answerTextContent);
				lsteditquestion.typeAtomCode = text;
				list.Add(lsteditquestion);
				questionInfo1.lstEditQuestion = list;
				questionInfo1.typeCode = text;
				// flagShowAnswer becomes true only for the value 1.
				return new QuestionInfoEntity
				{
					questionType = text,
					QuestionDetails = questionInfo1,
					desc = entity.data.description,
					answerTime = entity.data.answerTime,
					flagShowAnswer = (entity.data.flagShowAnswer == 1),
					optionList = list3
				};
			}
			catch (Exception ex)
			{
				logger.Error("SetQuestionInfo" + ex.Message, ex);
				return null;
			}
		}

		/// <summary>
		/// Resolves each current device from the saved liveEntity. The saved camera name or device
		/// key is used when it is still in the list; otherwise the first entry is used, and an
		/// empty list sets the current device to null. For a saved camera "B" and the list [A, C],
		/// A is selected. If liveEntity is null, nothing changes.
		/// </summary>
		internal static void ReadDefaultDevices(List<string> CameraList, List<ComEntity> MicrophoneList, List<ComEntity> SpeakerList, ILog logger)
		{
			try
			{
				if (InteractiveInfo.liveEntity != null)
				{
					if (CameraList.Count > 0)
					{
						if (InteractiveInfo.liveEntity.CameraName != null)
						{
							// Cameras are matched by their name string, while microphones and
							// speakers are matched on ComEntity.Key.
							string text = CameraList.FirstOrDefault((string cc) => cc == InteractiveInfo.liveEntity.CameraName);
							if (!string.IsNullOrEmpty(text))
							{
								InteractiveInfo.CurrentCamera = text;
							}
							else
							{
								InteractiveInfo.CurrentCamera = CameraList[0];
							}
						}
						else
						{
							InteractiveInfo.CurrentCamera = CameraList[0];
						}
					}
					else
					{
						InteractiveInfo.CurrentCamera = null;
					}
					if (MicrophoneList.Count > 0)
					{
						if (InteractiveInfo.liveEntity.MicId != null)
						{
							string micId = InteractiveInfo.liveEntity.MicId;
							ComEntity comEntity = MicrophoneList.FirstOrDefault((ComEntity q) => q.Key == InteractiveInfo.liveEntity.MicId);
							if (comEntity != null)
							{
								InteractiveInfo.CurrentMicrophone = comEntity.Key;
							}
							else
							{
								InteractiveInfo.CurrentMicrophone = MicrophoneList[0].Key;
							}
						}
						else
						{
							InteractiveInfo.CurrentMicrophone = MicrophoneList[0].Key;
						}
					}
					else
					{
						InteractiveInfo.CurrentMicrophone = null;
					}
					if (SpeakerList.Count > 0)
					{
						if (InteractiveInfo.liveEntity.SpkId != null)
						{
                            string micId = InteractiveInfo.liveEntity.MicId;
                            // The speaker lookup is matched against SpkId.
                            ComEntity comEntity = SpeakerList.FirstOrDefault((ComEntity q) => q.Key == InteractiveInfo.liveEntity.SpkId);
							if (comEntity != null)
							{
								InteractiveInfo.CurrentSpeaker = comEntity.Key;
							}
							else
							{
								InteractiveInfo.CurrentSpeaker = SpeakerList[0].Key;
							}
						}
						else
						{
							InteractiveInfo.CurrentSpeaker = SpeakerList[0].Key;
						}
					}
					else
					{
						InteractiveInfo.CurrentSpeaker = null;
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error("读取默认设备:" + ex.Message, ex);
			}
		}
		/// <summary>
		/// Resets the camera view to its closed state at a fixed 250×188 size. The tip text depends
		/// on whether any camera is selected, and only the no-camera case reveals gdCameraTips.
		/// </summary>
		internal static void InitOpenUcCamera(CameraView camera, ILog logger)
		{
			try
			{
				InteractiveInfo.CameraIsOpen = false;
				camera.Width = 250;
				camera.Height = 188;
				if (!string.IsNullOrEmpty(InteractiveInfo.CurrentCamera))
				{
					camera.lblTips.Text = "已关闭摄像头";
					camera.imgTip.Visibility = Visibility.Visible;
				}
				else
				{
					camera.gdCameraTips.Visibility = Visibility.Visible;
					camera.lblTips.Text = "未安装摄像头";
					camera.imgTip.Visibility = Visibility.Hidden;
				}
			}
			catch (Exception ex)
			{
				logger.Error("ShowUcCamera:" + ex.Message, ex);
			}
		}

		/// <summary>
		/// Opens a preview-only camera when one is selected. CameraIsOpen is still left false here,
		/// and currMicConnectPath is only written to the log.
		/// </summary>
		internal static void ShowUcCamera(CameraView camera, string currMicConnectPath, ILog logger)
		{
			try
			{
				InteractiveInfo.CameraIsOpen = false;
				if (!string.IsNullOrEmpty(InteractiveInfo.CurrentCamera))
				{
					camera.gdCameraTips.Visibility = Visibility.Hidden;
					bool flag = camera.OpenCameraOnlyShow(InteractiveInfo.CurrentCamera);
					logger.Info(string.Concat(new object[]
					{
						"打开摄像头",
						flag.ToString(),
						"currMicConnectPath:",
						currMicConnectPath,
						"InteractiveInfo.CurrentCamera:",
						InteractiveInfo.CurrentCamera
					}));
				}
				else
				{
					camera.gdCameraTips.Visibility = Visibility.Visible;
					camera.lblTips.Text = "未安装摄像头";
					camera.imgTip.Visibility = Visibility.Hidden;
				}
			}
			catch (Exception ex)
			{
				logger.Error("ShowUcCamera:" + ex.Message, ex);
			}

		}

		internal static void ShowTestWindow()
		{
			// Same flow as ShowSystemCheckWindow, with InteractiveInfo.IsTestTab set to true
			// first.
			InteractiveInfo.IsTestTab = true;
			ShowSystemCheckWindow();
		}

		internal static void ShowSystemCheckWindow()
		{
			// Passed to TestHelp as finishedAction. It writes through ReadDatabase and saves
			// InteractiveInfo.Settings.
			Action finishedAction = delegate {
				ReadDatabase rd = new ReadDatabase();
				rd.Write();
                SettingsHelper.Save(InteractiveInfo.Settings, true);
			};

            // Watermark, orientation and watermark position are taken from InteractiveInfo as they
            // stand when the check starts.
            StartCameraParams camParams = new StartCameraParams()
            {
                Watermark = InteractiveInfo.CamWatermarkFilePath,
                CamHor = InteractiveInfo.CamHor,
                CamVer = InteractiveInfo.CamVer,
                WatermarkCameraPostion = InteractiveInfo.WatermarkCameraPostion
            };
			TestHelp testHelp = new TestHelp(InteractiveInfo.EvnevexCatureApi, InteractiveInfo.CurrentDevice, camParams, InteractiveInfo.CamDefUri, InteractiveInfo.Settings, finishedAction);
            testHelp.StartTest();
        }

        internal static void AddHomeInfo(Window window, TextBlock tblRoomName, TextBlock tblUserName, Action<string> setShowTitle)
        {
            // The room name and the user name share the window width minus 400 equally, so a
            // 1200-wide window caps each at 400. The window needs an ActualWidth above 400,
            // because WPF rejects a negative MaxWidth.
            tblRoomName.MaxWidth = (window.ActualWidth - 400) / 2;
            tblUserName.MaxWidth = (window.ActualWidth - 400) / 2;
            tblRoomName.Text = App.roomName;
            tblUserName.Text = App.userName;
            try
            {
                // A missing showtitle key yields null, which is still passed to setShowTitle. Any
                // exception from reading the key or from the callback is swallowed.
                var b = ConfigurationManager.AppSettings["showtitle"];
                setShowTitle(b);
            }
            catch (Exception)
            {
            }
        }

        internal static void ReConnectWs(ILog logger)
        {
            logger.Error("开始重连IM");
            SelveVia.Const.LoginState imloginState;
            // Connect runs synchronously on the calling thread. Every resulting state is written
            // to the log line below, and only Success adds the success entry.
            imloginState = App.ImClient.Connect();

            logger.Error("开始重连IM--" + imloginState);
            if (imloginState == SelveVia.Const.LoginState.Success)
            {
                logger.Info("ReConnectWs成功");
            }
        }
    }
}
