/*
 * Declares native entry points in EvnevexTIM.dll through P/Invoke: SDK setup and teardown, login
 * and logout, one-to-one and group sends, joining groups and reading group history, plus
 * registration of native callbacks. Every function returns an int status. Results that carry data
 * arrive later through the delegate passed in, not through that return value. TimConst has codes
 * for an uninitialised SDK and for a missing login, which implies this order: Init first, then
 * Login, then the calls that send, join or fetch, with Destory releasing the SDK at the end.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SelveVia.Helper
{
    /// <summary>
    /// Strings are marshalled as ANSI, so characters outside the system code page are altered on
    /// the way in. Message payloads are byte[] and are not affected by that conversion; no separate
    /// length argument is passed with them. Any delegate handed to these functions must stay
    /// referenced from a managed field for as long as the native side may call it, because the
    /// marshaller does not keep it alive and calling a collected delegate fails at run time.
    /// GetTimVersion writes into the StringBuilder, so give it enough capacity before the call.
    /// </summary>
    public class TimNativeMethods
    {
        #region 获取版本

        /// <summary>
        /// 获取版本
        /// </summary>
        /// <param name="resultJson"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "GetTimVersion", CharSet = CharSet.Ansi)]
        public static extern int GetTimVersion(StringBuilder resultJson);

        #endregion

        #region 初始化函数

        /// <summary>
        /// 初始化函数
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="logFilePath"></param>
        /// <param name="configFilePath"></param>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "Init", CharSet = CharSet.Ansi)]
        public static extern int Init(int appId, string logFilePath, string configFilePath, TIMCommCallback cb);

        #endregion

        #region 释放组件

        /// <summary>
        /// 释放组件 
        /// </summary>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "Destory", CharSet = CharSet.Ansi)]
        public static extern int Destory();

        #endregion

        #region 接收到新消息回调

        /// <summary>
        /// 接收到新消息回调
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "AddRecvNewMsgCallback", CharSet = CharSet.Ansi)]
        public static extern int AddRecvNewMsgCallback(TIMRecvNewMsgCallback cb);

        /// <summary>
        /// 取消接收到新消息类型监听
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "RemoveRecvNewMsgCallback", CharSet = CharSet.Ansi)]
        public static extern int RemoveRecvNewMsgCallback(TIMRecvNewMsgCallback cb);
        #endregion

        #region 登录

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userSig"></param>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "Login", CharSet = CharSet.Ansi)]
        public static extern int Login(string userId, string userSig, TIMCommCallback cb);

        #endregion

        #region 退出
        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "Logout", CharSet = CharSet.Ansi)]
        public static extern int Logout(TIMCommCallback cb);
        #endregion

        #region 发送单聊消息

        /// <summary>
        /// 发送单聊消息
        /// </summary>
        /// <param name="convId"></param>
        /// <param name="loginId"></param>
        /// <param name="msg"></param>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "SendC2CMessage", CharSet = CharSet.Ansi)]
        public static extern int SendC2CMessage(string convId, string loginId, byte[] msg, TIMCommCallback4SendMsg cb);
        #endregion

        #region 发送群聊消息

        /// <summary>
        /// 发送群聊消息
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="loginId"></param>
        /// <param name="msg"></param>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "SendGroupMessage", CharSet = CharSet.Ansi)]
        public static extern int SendGroupMessage(string groupId, string loginId, byte[] msg, TIMCommCallback4SendMsg cb);
        #endregion

        #region 设置网络状态监听回调
        /// <summary>
        /// SetNetworkStatusListenerCallback
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "SetNetworkStatusListenerCallback", CharSet = CharSet.Ansi)]
        public static extern int SetNetworkStatusListenerCallback(TIMNetworkStatusListenerCallback cb);
        #endregion

        #region 设置当前 UserSig 过期回调
        /// <summary>
        /// SetKickedOfflineCallback
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "SetKickedOfflineCallback", CharSet = CharSet.Ansi)]
        public static extern int SetKickedOfflineCallback(TIMKickedOfflineCallback cb);
        #endregion

        #region 日志回调

        /// <summary>
        /// SetLogCallback
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "SetLogCallback", CharSet = CharSet.Ansi)]
        public static extern int SetLogCallback(TIMLogCallback cb);
        #endregion

        #region 获取已经加入的群列表

        /// <summary>
        /// 获取已经加入的群列表
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "GetJoinedGroupList", CharSet = CharSet.Ansi)]
        public static extern int GetJoinedGroupList(TIMCommCallback cb);
        #endregion

        #region 申请加群

        /// <summary>
        /// 申请加群
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="helloMsg"></param>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "JoinGroup", CharSet = CharSet.Ansi)]
        public static extern int JoinGroup(string groupId, string helloMsg, TIMCommCallback cb);
        #endregion

        #region 拉取本地历史群消息记录
        /// <summary>
        /// 拉取本地历史群消息记录
        /// </summary>
        /// <param name="groupId">群组id</param>
        /// <param name="msgCount">拉取消息个数</param>
        /// <param name="cb"></param>
        /// <returns></returns>
        [DllImport("EvnevexTIM.dll", EntryPoint = "GetGroupMsgList", CharSet = CharSet.Ansi)]
        public static extern int GetGroupMsgList(string groupId, int msgCount, TIMCommCallback cb);
        #endregion
    }
}
