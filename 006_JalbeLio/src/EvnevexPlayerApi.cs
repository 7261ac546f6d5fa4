using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JalbeLio
{
    public delegate void TPrintfMessage(int id, string message);

    public delegate int TWPFCallBack(IntPtr pic, int size, int stride);

    /// <summary>
    /// 调用动态链接库的api的集合
    /// </summary>
    public class EvnevexPlayerApi
    {
   
        /// <summary>
        /// 打开摄像头视频 返回当前id为1
        /// </summary>
        /// <param name="Handle">handle参数是值摄像机IntPtr hhandle的值</param>
        /// <param name="file">file字符串为视频文件的路径</param>
        /// <returns></returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "OpenLiveFileEx", CharSet = CharSet.Ansi)]
        public static extern int OpenLiveFileEx(IntPtr handle, string file);

        /// <summary>
        /// 打开辅摄像头视频 返回当前id为1
        /// </summary>
        /// <param name="Handle">handle参数是值摄像机IntPtr hhandle的值</param>
        /// <param name="file">file字符串为视频文件的路径</param>
        /// <returns></returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "OpenAssiFileEx", CharSet = CharSet.Ansi)]
        public static extern int OpenAssiFileEx(IntPtr handle, string file);

    
        //创建一个播放摄像头对象，val 为读取就是返回的句柄，没有就是0
        [DllImport("EvnevexPlayer.dll", EntryPoint = "CreateEvnevexPlayerEx", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateEvnevexPlayerEx(TPrintfMessage printfMessage);

        //关闭一个摄像头播放摄像头对象，返回0表示成功
        [DllImport("EvnevexPlayer.dll", EntryPoint = "CloseEvnevexPlayerEx", CharSet = CharSet.Ansi)]
        public static extern int CloseEvnevexPlayerEx(IntPtr handle);

        /// <summary>
        /// 打开视频文件
        /// </summary>
        /// <param name="Handle">handle参数是值绑定的IntPtr hhandle的值</param>
        /// <param name="file">file字符串为视频文件的路径</param>
        /// <returns></returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "OpenAVFileEx", CharSet = CharSet.Ansi)]
        public static extern int OpenAVFileEx(IntPtr handle, string file);

        /// <summary>
        /// 标准的EX函数：释放视频文件对象      不要忘记关闭
        /// </summary>
        /// <param name="Handle">handle参数是值绑定的IntPtr hhandle的值</param>
        /// <returns>返回0表明成功关闭</returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "CloseAVFileEx", CharSet = CharSet.Ansi)]
        public static extern int CloseAVFileEx(IntPtr handle);

        /// <summary>
        /// 播放
        /// </summary>
        /// <param name="Handle">handle参数是值绑定的IntPtr hhandle的值。</param>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "PlayEx", CharSet = CharSet.Ansi)]
        public static extern int PlayEx(IntPtr handle);

        /// <summary>
        /// 停止播放
        /// </summary>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "StopEx", CharSet = CharSet.Ansi)]
        public static extern int StopEx(IntPtr handle);

        /// <summary>
        /// 暂停播放
        /// </summary>
        /// <param name="handle"></param>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "PauseEx", CharSet = CharSet.Ansi)]
        public static extern int PauseEx(IntPtr handle);

        /// <summary>
        /// 获取视频总时长
        /// </summary>
        /// <param name="Handle">handle参数是值绑定的IntPtr hhandle的值</param>
        /// <returns>返回毫秒数</returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "GetAVFileTotalTimeEx", CharSet = CharSet.Ansi)]
        public static extern int GetAVFileTotalTimeEx(IntPtr handle);

        /// <summary>
        /// 获取视频宽高
        /// </summary>
        /// <param name="Handle">handle参数是值绑定的IntPtr hhandle的值</param>
        /// <returns>宽高为unsigned类型，返回宽高合并到一个unsigned返回值中,使用16位二进制保存。如果需要分开可以将返回值转换成2个无符号整数.</returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "GetVideoWHEx", CharSet = CharSet.Ansi)]
        public static extern UInt32 GetVideoWHEx(IntPtr handle);

        /// <summary>
        /// 设置播放开始点
        /// </summary>
        /// <param name="Handle">handle参数是值绑定的IntPtr hhandle的值</param>
        /// <param name="miliTime">定位点毫秒</param>
        /// <returns></returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "SeekEx", CharSet = CharSet.Ansi)]
        public static extern int SeekEx(IntPtr handle, int miliTime);

        /// <summary>
        /// 设置窗口播放      回调的ID为1
        /// </summary>
        /// <param name="Handle">handle参数是值绑定的IntPtr hhandle的值</param>
        /// <param name="hWnd">窗口句柄</param>
        /// <returns></returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "VideoShowForWndEx", CharSet = CharSet.Ansi)]
        public static extern int VideoShowForWndEx(IntPtr handle, IntPtr hWnd);
        
        /// <summary>
        /// 设置离屏索性演示
        /// </summary>
        /// <param name="Handle">handle参数是值绑定的IntPtr hhandle的值</param>
        /// <param name="callBack"></param>
        /// <param name="videoW">视频宽度</param>
        /// <param name="videoH">视频高度</param>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "ShowVideoBackCallProcEx", CharSet = CharSet.Ansi)]
        public static extern int ShowVideoBackCallProcEx(IntPtr handle, TWPFCallBack callBack, int videoW, int videoH);

        /// <summary>
        /// 获取视频播放器当前状态             
        /// </summary>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "GetEvnevexPlayerStateEx", CharSet = CharSet.Ansi)]
        public static extern int GetEvnevexPlayerStateEx(IntPtr handle);

        /// <summary>
        /// x倍速播放 1为正常速度
        /// </summary>
        /// <param name="s">s为速度大小最低1，越大越慢</param>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "SetPlaySpeedEx", CharSet = CharSet.Ansi)]
        public static extern int SetPlaySpeedEx(IntPtr handle, int s);

        /// <summary>
        /// 设置播放视频音量大小
        /// </summary>
        /// <param name="v">v为音量大小范围【0，255】</param>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "SetPlayVolumeEx", CharSet = CharSet.Ansi)]
        public static extern int SetPlayVolumeEx(IntPtr handle, int v);

        /// <summary>
        /// 设置播放器是否静音
        /// </summary>
        /// <param name="m">m为是否静音1==静音0非静音</param>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "SetPlayMuteEx", CharSet = CharSet.Ansi)]
        public static extern int SetPlayMuteEx(IntPtr handle, int m);

        /// <summary>
        /// 获取音频设备列表
        /// </summary>
        /// <returns>返回字符串 “DeviceName1&DeviceName2&DeviceName3”共三个
        /// DeviceName中中文为utf8编码要转换一下</returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "GetAudioDevices", CharSet = CharSet.Unicode)]
        public static extern int GetAudioDevices(StringBuilder stringBuilder);

        /// <summary>
        /// 设置音频设备
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        [DllImport("EvnevexPlayer.dll", EntryPoint = "SetAudioDeviceEx", CharSet = CharSet.Unicode)]
        public static extern int SetAudioDeviceEx(IntPtr handle, string deviceName);

        //----获取该文件的混音名称
        [DllImport("EvnevexPlayer.dll", EntryPoint = "TestFileEx", CharSet = CharSet.Unicode)]
        public static extern int TestFileEx(IntPtr handle);

        //获取真混合音频
        [DllImport("EvnevexPlayer.dll", EntryPoint = "GetRealMusiNumFn", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetRealMusiNumFn();

        /// <summary>
        /// 混音函数指针
        /// </summary>
        /// <param name="func"></param>
        [DllImport("EvnevexCapture.dll", EntryPoint = "SetMusicFn", CharSet = CharSet.Unicode)]
        public static extern void SetMusicFn(IntPtr func);

    }
}
