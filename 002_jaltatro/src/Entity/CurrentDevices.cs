/*
 * Holds one client's local device settings: the chosen speaker, camera and microphone names, their
 * open, push and link flags, volumes, and camera capture and push sizes. Property initializers set
 * the defaults, so a new instance starts with a 640×480 push size, speaker volume 64 and
 * microphone volume 80. The two static heights are shared by every instance. CameraPushHeight
 * copies RateFourHeight only when an object is constructed, so reassigning the static later
 * affects only objects created after that.
 */
namespace jaltatro.Entity
{
    public class CurrentDevices
    {
        public bool IsTestTab { get; set; }

        /// <summary>
        /// 当前扬声器设备
        /// </summary>
        public string CurrentSpeaker { get; set; }
        /// <summary>
        /// 当前视频设备
        /// </summary>
        public string CurrentCamera { get; set; }
        /// <summary>
        /// 视频质量
        /// 
        /// </summary>
        public int Beauty { get; set; }

        /// <summary>
        /// 摄像头是否开启
        /// </summary>
        public bool CameraIsOpen { get; set; }

        /// <summary>
        /// 推送摄像头的标识
        /// </summary>
        public bool CameraIsPush { get; set; }

        /// <summary>
        /// 摄像头是否连网
        /// </summary>
        public bool IsMicCamLinking { get; set; }

        /// <summary>
        /// 麦克风是否连网
        /// </summary>
        public bool IsMicLinking { get; set; }

        /// <summary>
        /// 是否举手
        /// </summary>
        public bool IsHandUping { get; set; }

        /// <summary>
        /// 视频分辨率
        /// </summary>
        public int CamVer { get; set; }

        public int CamHor { get; set; }

        public int CurrentCameraCap { get; set; } = 240;

        /// <summary>
        /// 帧率
        /// </summary>
        public int Rate { get; set; }

        public int CamHighPush { get; set; }
        public string Cameraauth { get; set; }

        /// <summary>
        /// 摄像头自定义配置(默认640*480)
        /// </summary>
        public int CameraPushWidth { get; set; } = 640;
        /// <summary>
        /// These are static fields that are not readonly, so a reassignment applies to all later
        /// instances. Of the two, only RateFourHeight seeds a default here.
        /// </summary>
        public static int RateFourHeight = 480;
        public static int RateSixHeight = 360;
        public int CameraPushHeight { get; set; } = CurrentDevices.RateFourHeight;
        public int cw { get; set; } = 250;
        public int ch { get; set; } = 188;
        /// <summary>
        /// 最大摄像头数，开闭状态
        /// </summary>
        public int cf { get; set; } = 16;


        /// <summary>
        /// 当前麦克风设备
        /// </summary>
        public string CurrentMicrophone { get; set; }

        /// <summary>
        /// 麦克风是否开启
        /// </summary>
        public bool MicrophoneIsOpen { get; set; }

        /// <summary>
        /// 扬声器音量
        /// </summary>
        public int SpeakerVolume { get; set; } = 64;

        /// <summary>
        /// 麦克风音量
        /// </summary>
        public int MicrophoneVolume { get; set; } = 80;

        public int DeviceSpkFlow { get; set; }

        /// <summary>
        /// Starts at 1, while DeviceSpkFlow keeps the int default of 0.
        /// </summary>
        public int DeviceMicFlow { get; set; } = 1;
    }
}
