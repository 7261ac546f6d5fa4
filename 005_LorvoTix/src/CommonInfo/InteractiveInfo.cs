using jaltatro.Common;
using jaltatro.Entity;
using jaltatro.Entity.Room;
using log4net;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using LorvoTix.Entity.Room;
using jaltatro.Help;

namespace LorvoTix.CommonInfo
{
	/// <summary>
	/// 互动课堂相关公共信息
	/// </summary>
	public class InteractiveInfo
	{
		/// <summary>
		/// 是否正在开始上课
		/// </summary>
		public static bool IsStartClass;
		/// <summary>
		/// 是否正在打开摄像头
		/// </summary>
		public static bool IsStartCam;
		/// <summary>
		/// 是否是否正在屏幕共享
		/// </summary>
		public static bool IsShare;
		/// <summary>
		/// 桌面截屏句柄
		/// </summary>
		public static System.IntPtr DesktopHandle;
		/// <summary>
		/// 程序白板进程
		/// </summary>
		public static System.Diagnostics.Process process;
		/// <summary>
		/// 当前课程资源
		/// </summary>
		public static CourseRes CurrentCourse;
		/// <summary>
		/// 课程静态列表
		/// </summary>
		public static ObservableCollection<CourseRes> CourseList;
		/// <summary>
		/// 推流服务
		/// </summary>
		public static EvnevexCaptureApi EvnevexCatureApi;
		/// <summary>
		/// 摄像头本地设备
		/// </summary>
		public static CurrentDevices CurrentDevice = new CurrentDevices();
		/// <summary>
		/// 直播房间对象
		/// </summary>
		public static LiveEntity liveEntity = new LiveEntity();

		/// <summary>
		/// 直播房间实体类
		/// </summary>
		public static RoomInfo LiveRoomInfo;

		/// <summary>
		/// LOGO Url
		/// </summary>
		public static string LogoUri = "";
		/// <summary>
		/// 水印位置1：左上角，2：右上角，3：左下角，4：右下角
		/// </summary>
		public static int WatermarkScreenPostion = 0;
        /// <summary>
        /// 同屏水印位置1：左上，2：右上，3：左下，4：右下
        /// </summary>
        public static int WatermarkCameraPostion = 0;
        /// <summary>
        /// 水印Url
        /// </summary>
        public static string WatermarkUri = "";
		/// <summary>
		/// 同屏水印Url
		/// </summary>
		public static string CamWatermarkFilePath = "";
		/// <summary>
		/// 大屏直播默认图
		/// </summary>
		public static string DefaultWatermarkFilePath;
		/// <summary>
		/// 同屏直播默认图
		/// </summary>
		public static string CamDefUri;
		/// <summary>
		/// 同屏直播正常图
		/// </summary>
		public static string CamNormalUri;

		/// <summary>
		/// 直播公告
		/// </summary>
		public static string LiveRoomNotice;

		/// <summary>
		/// 是否锁定了学生画布
		/// </summary>
		public static bool IsStuLockScreen = false;
		/// <summary>
		/// 举手状态标识
		/// </summary>
		public static bool HandUpState = false;
		/// <summary>
		/// 是否全员禁言
		/// </summary>
		public static bool FlagAllowChat = false;
		/// <summary>
		/// 是否正在课堂小窗口展示
		/// </summary>
		public static bool IsBlodLink;

		/// <summary>
		/// 客户端图片交互状态改变之后改的标签：
		/// 0学生无法上传任何图片
		/// 1：学生上传图片以及拍照存档
		/// 2：人脸识别登入后学生可以上传照片以及拍照

		/// </summary>
		public static int ImageSendPermissions = 1;

		/// <summary>
		/// 帮助地址
		/// </summary>
		public static string HelpUrl;

		/// <summary>
		/// 设置是否正在录制:当前为老师分享屏幕录制,离开直播间时需要，false为 未开启直播录制功能，需要定时检查录制是否成功
		/// </summary>
		public static bool IsLocalRecording = false;

		/// <summary>
		/// 设置课程展示的文件的com地址
		/// </summary>
		public static string CourseUrl;

		/// <summary>
		/// 课程展示的认证信息
		/// </summary>
		public static string Courseauth;
		public static string CameraUrl;


		/// <summary>
		/// 是否正在开启麦克风
		/// </summary>
		public static bool IsMicLinking { get => CurrentDevice.IsMicLinking; set => CurrentDevice.IsMicLinking = value; }

		/// <summary>
		/// 学生举手状态（当班级模板只有一个时表示，学生对象被举手状态）
		/// </summary>
		public static bool IsHandUping { get => CurrentDevice.IsHandUping; set => CurrentDevice.IsHandUping = value; }
		/// <summary>
		/// 屏幕共享教师是否正在授课
		/// </summary>
		public static bool IsTestTab { get => CurrentDevice.IsTestTab; set => CurrentDevice.IsTestTab = value; }
		/// <summary>
		/// 当前摄像头名称
		/// </summary>
		public static string CurrentCamera { get => CurrentDevice.CurrentCamera; set => CurrentDevice.CurrentCamera = value; }
		/// <summary>
		/// 指定摄像头的输出能力
		///16 RGB555 RGB 555 (16bits color)
		///565 RGB 565(16 bits color) 
		///24 RGB 24(24 bits color)
		///32 RGB 32(32 bits color)
		///I420 I420 YUV420(12 bits color)
		///YV12 YV12 YUV420(12 bits color)
		///UYVY UYVY YUV(16 bits color)
		///Y444 Y444 4:4:4 YUV(16 bits color)
		///YUY2 YUY2 4:2:2 YUV(16 bits color)
		///MJPG MJPG Motion-JPEG
		/// </summary>
		public static int CurrentCameraCap { get => CurrentDevice.CurrentCameraCap; set => CurrentDevice.CurrentCameraCap = value; }
		/// <summary>
		/// 摄像头是否已经打开了
		/// </summary>
		public static bool CameraIsOpen { get => CurrentDevice.CameraIsOpen; set => CurrentDevice.CameraIsOpen = value; }
		/// <summary>
		/// 麦克风与摄像头是否都已打开
		/// </summary>
		public static bool IsMicCamLinking { get => CurrentDevice.IsMicCamLinking; set => CurrentDevice.IsMicCamLinking = value; }
		/// <summary>
		/// 摄像头在本地是否已经打开
		/// </summary>
		public static bool CameraIsPush { get => CurrentDevice.CameraIsPush; set => CurrentDevice.CameraIsPush = value; }
		/// <summary>
		/// 摄像头支持的采集宽度,该宽度和采集高度的值必须匹配
		/// </summary>
		public static int cw { get => CurrentDevice.cw; set => CurrentDevice.cw = value; }
		/// <summary>
		/// 摄像头支持的采集高度
		/// </summary>
		public static int ch { get => CurrentDevice.ch; set => CurrentDevice.ch = value; }

		/// <summary>
		/// 采集帧率
		/// </summary>
		public static int cf { get => CurrentDevice.cf; set => CurrentDevice.cf = value; }
		/// <summary>
		/// 认证key值
		/// </summary>
		public static string Cameraauth { get => CurrentDevice.Cameraauth; set => CurrentDevice.Cameraauth = value; }
		/// <summary>
		/// 摄像头推流视频高度参数
		/// </summary>
		public static int CamHighPush { get => CurrentDevice.CamHighPush; set => CurrentDevice.CamHighPush = value; }
		/// <summary>
		/// 自定义摄像头直播画面_上下翻转的整数值
		/// </summary>
		public static int CamVer { get => CurrentDevice.CamVer; set => CurrentDevice.CamVer = value; }
		/// <summary>
		/// 自定义摄像头直播画面_左右翻转的整数值
		/// </summary>
		public static int CamHor { get => CurrentDevice.CamHor; set => CurrentDevice.CamHor = value; }
		/// <summary>
		/// 美颜值
		/// </summary>
		public static int Beauty { get => CurrentDevice.Beauty; set => CurrentDevice.Beauty = value; }
		/// <summary>
		/// 摄像头输出档位
		/// </summary>
		public static int Rate { get => CurrentDevice.Rate; set => CurrentDevice.Rate = value; }
		/// <summary>
		/// 摄像头推流视频高度参数
		/// </summary>
		public static int CameraPushHeight { get => CurrentDevice.CameraPushHeight; set => CurrentDevice.CameraPushHeight = value; }

		/// <summary>
		/// 扬声器设备
		/// </summary>
		public static string CurrentSpeaker { get => CurrentDevice.CurrentSpeaker; set => CurrentDevice.CurrentSpeaker = value; }
		/// <summary>
		/// 扬声器音量
		/// </summary>
		public static int SpeakVolume { get => CurrentDevice.SpeakerVolume; set => CurrentDevice.SpeakerVolume = value; }
		/// <summary>
		/// 麦克风设备
		/// </summary>
		public static string CurrentMicrophone { get => CurrentDevice.CurrentMicrophone; set => CurrentDevice.CurrentMicrophone = value; }
		/// <summary>
		/// 麦克风音量
		/// </summary>
		public static int MicrophoneVolume { get => CurrentDevice.MicrophoneVolume; set => CurrentDevice.MicrophoneVolume = value; }
		/// <summary>
		/// 麦克风增益
		/// </summary>
		public static int DeviceMicFlow { get => CurrentDevice.DeviceMicFlow; set => CurrentDevice.DeviceMicFlow = value; }
		/// <summary>
		/// 扬声器增益
		/// </summary>
		public static int DeviceSpkFlow { get => CurrentDevice.DeviceSpkFlow; set => CurrentDevice.DeviceSpkFlow = value; }
		/// <summary>
		/// 麦克风是否已经打开
		/// </summary>
		public static bool MicrophoneIsOpen { get => CurrentDevice.MicrophoneIsOpen; set => CurrentDevice.MicrophoneIsOpen = value; }

		/// <summary>
		/// 学校配置信息
		/// </summary>
		public static SettingParametersEntity Settings { get; set; }

        /// <summary>
        /// 设置的不再提示配置信息
        /// </summary>
        public static NoMoreShowSettings Settings4NoMoreShow { get; set; } = NoMoreShowSettings.Load();
    }
}
