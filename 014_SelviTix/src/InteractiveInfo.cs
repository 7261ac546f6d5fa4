using jaltatro.Entity.Com;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace SelviTix
{
    /// <summary>
    /// 交互信息
    /// </summary>
    public class InteractiveInfo
    {
        public static EvnevexCaptureApi EvnevexCatureApi = null;
        /// <summary>
        /// 麦克集合
        /// </summary>
        public static Dictionary<string, string> MicDic = null;
        /// <summary>
        /// 扬声器集合
        /// </summary>
        public static Dictionary<string, string> SpkDic = null;
        /// <summary>
        /// 摄像头队列
        /// </summary>
        public static ObservableCollection<string> CameraList = new ObservableCollection<string>();
        /// <summary>
        /// 摄像头选择
        /// </summary>
        public static string CurrentCamera = null;

        /// <summary>
        /// 摄像头是否打开
        /// </summary>
        public static bool CameraIsOpen = false;

        /// <summary>
        /// 扬声器设备
        /// </summary>
        public static ObservableCollection<ComEntity> SpeakerList = new ObservableCollection<ComEntity>();
        /// <summary>
        /// 当前扬声器
        /// </summary>
        public static string CurrentSpeaker = null;
        /// <summary>
        /// 扬声器音量
        /// </summary>
        public static int SpeakVolume = 50;

        /// <summary>
        /// 麦克设备
        /// </summary>
        public static ObservableCollection<ComEntity> MicrophoneList = new ObservableCollection<ComEntity>();
        /// <summary>
        /// 当前麦克风
        /// </summary>
        public static string CurrentMicrophone = null;
        /// <summary>
        /// 麦克音量
        /// </summary>
        public static int MicrophoneVolume = 50;
        /// <summary>
        /// 窗口位置
        /// </summary>
        public static jaltatro.Help.Win32API.RECT programRECT;
    }
}
