using System.Runtime.InteropServices;

namespace SelveVia.Helper
{
    /// <summary>
    /// 通用回调：code 为 TimConst 错误码，desc 为描述，json 为结果数据
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void TIMCommCallback(int code, string desc, string json);

    /// <summary>
    /// 发送消息回调：json 为发出的消息
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void TIMCommCallback4SendMsg(int code, string desc, string json);

    /// <summary>
    /// 新消息回调：json 为 TimReceMessageEntity 数组
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void TIMRecvNewMsgCallback(string json);

    /// <summary>
    /// 网络状态回调
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void TIMNetworkStatusListenerCallback(TIMNetworkStatus status, int code, string desc);

    /// <summary>
    /// 被踢下线回调
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void TIMKickedOfflineCallback();

    /// <summary>
    /// 日志回调
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void TIMLogCallback(int level, string log);
}
