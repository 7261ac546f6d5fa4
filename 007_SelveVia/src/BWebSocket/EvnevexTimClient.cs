/*
 * Implements the IM client on a native TIM SDK reached through TimNativeMethods, where each call
 * returns a code at once and reports its result later through a callback. CallAndWait turns that
 * pair into a blocking call with a timeout and is used for init, login, group lookup and join,
 * logout and history fetch. InitConfig initializes the SDK once and registers the status,
 * kicked-off and log listeners, and Connect logs in, joins the group if needed and adds the
 * new-message listener. Live messages and fetched history share one set of handled sequence
 * numbers, so a sequenced message is not delivered twice.
 */
using jaltatro.Entity;
using log4net;
using Newtonsoft.Json;
using SelveVia.Const;
using SelveVia.Entity;
using SelveVia.Entity.Param;
using SelveVia.Helper;
using SelveVia.Interface;
using SelveVia.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelveVia.BWebSocket
{
    /// <summary>
    /// TIM即时通信客户端（EvnevexTIM.dll）
    /// </summary>
    public class EvnevexTimClient : ImClientInterface
    {
        private ILog logger = LogManager.GetLogger("EvnevexTimClient");

        /// <summary>
        /// 等待SDK回调的毫秒数
        /// </summary>
        private const int CALLBACK_TIMEOUT = 10 * 1000;
        /// <summary>
        /// 拉取历史消息条数
        /// </summary>
        private const int HISTORY_MSG_COUNT = 100;

        private EvnevexTimInitParams initParams;
        private WsMessageServices wsMessageServices;
        /// <summary>
        /// isInit becomes true only after the SDK's init callback reports success;
        /// isRecvCallbackAdded tracks whether the new-message listener is registered.
        /// </summary>
        private bool isInit;
        private bool isRecvCallbackAdded;
        /// <summary>
        /// 已处理的消息ID，历史消息和新消息不重复处理
        /// </summary>
        private ImMessageIdsInfo handledIds = new ImMessageIdsInfo();

        // 交给SDK的回调必须一直被引用
        private List<TIMCommCallback> commCallbacks = new List<TIMCommCallback>();
        /// <summary>
        /// These delegates are created once in the constructor so the SDK can call them while they
        /// are registered, and so removal passes the same instance that was added.
        /// </summary>
        private TIMCommCallback4SendMsg sendMsgCallback;
        private TIMRecvNewMsgCallback recvNewMsgCallback;
        private TIMNetworkStatusListenerCallback networkStatusCallback;
        private TIMKickedOfflineCallback kickedOfflineCallback;
        private TIMLogCallback logCallback;

        public event ImClientOnMessageHandler OnMessage;
        public event ImClientOnOpenHandler OnOpen;
        public event ImClientOnConnectionChangedHandelr OnConnectionChanged;
        public event ImClientOnErrorHandler OnError;
        public event ImClientOnKickedOutHandler OnKickedOut;

        public EvnevexTimClient()
        {
            sendMsgCallback = (code, desc, json) =>
            {
                // Send results arrive here later; a failure is only logged, because SendCustomMsg
                // has already returned.
                if (code != TimConst.TIM_SUCC)
                    logger.Error($"TIM发送消息失败：code={code}, desc={desc}");
            };
            recvNewMsgCallback = TimRecvNewMsg;
            networkStatusCallback = TimNetworkStatus;
            kickedOfflineCallback = () => OnKickedOut?.Invoke();
            logCallback = (level, log) => logger.Debug("TIM:" + log);
        }

        /// <summary>
        /// 初始化，参数为 EvnevexTimInitParams
        /// </summary>
        public void InitConfig(object para)
        {
            // Parameters and WsMessageServices are replaced on every call, but the SDK itself is
            // initialized only once.
            initParams = (EvnevexTimInitParams)para;
            wsMessageServices = new WsMessageServices(initParams.AppParam.serverUrl, initParams.AppParam);
            if (isInit)
            {
                return;
            }
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/JaltaTro/tim/";
                Directory.CreateDirectory(path);
                // If init fails or times out, isInit stays false, so a later InitConfig tries
                // again and Connect refuses to log in meanwhile.
                isInit = CallAndWait(cb => TimNativeMethods.Init(initParams.SdkAppId, path, path, cb), out _);
                if (isInit)
                {
                    TimNativeMethods.SetNetworkStatusListenerCallback(networkStatusCallback);
                    TimNativeMethods.SetKickedOfflineCallback(kickedOfflineCallback);
                    TimNativeMethods.SetLogCallback(logCallback);
                }
            }
            catch (Exception ex)
            {
                logger.Error("TIM初始化错误:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 登录TIM并加入群
        /// </summary>
        public LoginState Connect()
        {
            try
            {
                if (!isInit)
                {
                    logger.Error("TIM未初始化");
                    return LoginState.Failed;
                }
                if (!CallAndWait(cb => TimNativeMethods.Login(initParams.TimUserId, initParams.TimUserSig, cb), out _))
                {
                    return LoginState.TimLoginFailed;
                }
                // The joined group list is searched as raw JSON for the group id in quotes: for
                // GroupId abc, the text "abc" matches an entry abc but not abcd. If the lookup
                // fails, groups is null and a join is tried anyway.
                CallAndWait(cb => TimNativeMethods.GetJoinedGroupList(cb), out string groups);
                if ((groups == null || !groups.Contains("\"" + initParams.GroupId + "\""))
                    && !CallAndWait(cb => TimNativeMethods.JoinGroup(initParams.GroupId, "", cb), out _))
                {
                    return LoginState.JoinGroupFailed;
                }
                if (!isRecvCallbackAdded)
                {
                    // The listener is added at most once across reconnects, and the flag is set
                    // only if the SDK accepted it.
                    isRecvCallbackAdded = TimNativeMethods.AddRecvNewMsgCallback(recvNewMsgCallback) == TimConst.TIM_SUCC;
                }
                AppImParam p = initParams.AppParam;
                _ = wsMessageServices.TimOnline(p.partnerId, p.roomId, p.userCode);
                // No Connected status is raised here; that comes from the SDK's network status
                // listener.
                OnOpen?.Invoke();
                return LoginState.Success;
            }
            catch (Exception ex)
            {
                logger.Error("TIM连接错误:" + ex.Message, ex);
                return LoginState.Failed;
            }
        }

        public void Disconnect(bool isLogout, bool isWaitLogout = false)
        {
            try
            {
                // The new-message listener is removed whether or not the user logs out, so no
                // further messages reach OnMessage.
                if (isRecvCallbackAdded)
                {
                    TimNativeMethods.RemoveRecvNewMsgCallback(recvNewMsgCallback);
                    isRecvCallbackAdded = false;
                }
                if (isLogout)
                {
                    // With isWaitLogout, the logout waits up to 10 seconds for its callback;
                    // otherwise a timeout of 0 lets CallAndWait return as soon as the SDK accepts
                    // the call.
                    CallAndWait(cb => TimNativeMethods.Logout(cb), out _, isWaitLogout ? CALLBACK_TIMEOUT : 0);
                }
            }
            catch (Exception ex)
            {
                logger.Error("TIM断开错误:" + ex.Message, ex);
            }
        }

        public void SendRawMsg(object data)
        {
            // Raw data always goes to the configured group from the TIM user, converted to a
            // string.
            SendCustomMsg(TIMSendType.Group.ToString(), new List<string> { initParams.GroupId }, initParams.TimUserId, Convert.ToString(data));
        }

        /// <summary>
        /// 发送自定义消息，sendType 为 TIMSendType（C2C/Group）
        /// </summary>
        public bool SendCustomMsg(string sendType, List<string> lstTargetId, string senderId, string msg)
        {
            try
            {
                // sendType is parsed case-insensitively, so "group" selects group sending; an
                // unknown name fails before anything is sent.
                if (lstTargetId == null || !Enum.TryParse(sendType, true, out TIMSendType type))
                {
                    logger.Error($"TIM发送消息参数错误：sendType={sendType}");
                    return false;
                }
                // SDK 不收长度，消息以 \0 结尾
                byte[] data = Encoding.UTF8.GetBytes(msg + "\0");
                // A failing target is logged and the loop goes on. The result is false if any
                // target's immediate return code was not TIM_SUCC, and true for an empty list.
                bool res = true;
                foreach (string targetId in lstTargetId)
                {
                    int ret = type == TIMSendType.Group
                        ? TimNativeMethods.SendGroupMessage(targetId, senderId, data, sendMsgCallback)
                        : TimNativeMethods.SendC2CMessage(targetId, senderId, data, sendMsgCallback);
                    if (ret != TimConst.TIM_SUCC)
                    {
                        logger.Error($"TIM发送消息失败：target={targetId}, ret={ret}");
                        res = false;
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                logger.Error("TIM发送消息错误:" + ex.Message, ex);
                return false;
            }
        }

        public Task<BaseEntity> RespMessage(string url, string body)
        {
            return wsMessageServices.RespMessage(url, body);
        }

        public Task<BaseEntity> RespMessageWithUid(string url, string body)
        {
            return wsMessageServices.RespMessageWithUid(url, body);
        }

        public Task<BaseEntity> RespMessageMicInvi(string url, string body)
        {
            return wsMessageServices.RespMessageMicInvi(url, body);
        }

        public Task<BaseEntity> RespMessageWithGid(string url, string body, string gid)
        {
            return wsMessageServices.RespMessageWithGid(url, body, gid);
        }

        public Task<BaseEntityCheck> RespMessageWithUidCheck(string url, string body)
        {
            return wsMessageServices.RespMessageWithUidCheck(url, body);
        }

        /// <summary>
        /// 拉取群历史消息中ID大于 MessageSequence 且未处理的消息
        /// </summary>
        public List<HistoryMessageEntity> GetHistoryMessages()
        {
            List<HistoryMessageEntity> list = new List<HistoryMessageEntity>();
            try
            {
                // At most HISTORY_MSG_COUNT (100) messages are fetched, and a failed or timed-out
                // fetch returns the empty list.
                if (!CallAndWait(cb => TimNativeMethods.GetGroupMsgList(initParams.GroupId, HISTORY_MSG_COUNT, cb), out string json))
                {
                    return list;
                }
                List<TimReceMessageEntity> msgs = JsonConvert.DeserializeObject<List<TimReceMessageEntity>>(json) ?? new List<TimReceMessageEntity>();
                // Sorting by message_seq puts null sequences first and the rest oldest first, so
                // history replays in order.
                msgs.Sort((a, b) => Nullable.Compare(a.message_seq, b.message_seq));
                foreach (TimReceMessageEntity msg in msgs)
                {
                    foreach (CustomElemDataEntity data in GetCustomElems(msg))
                    {
                        // An element is kept only if its messageSequence parses, is above the
                        // configured MessageSequence and was not handled before. With
                        // MessageSequence 40 and elements numbered 39, 41 and 41 again, only the
                        // first 41 is added.
                        if (long.TryParse(data.messageSequence, out long seq) && seq > initParams.MessageSequence && MarkHandled(seq))
                        {
                            list.Add(new HistoryMessageEntity { messageTag = data.messageTag, msgBody = JsonConvert.DeserializeObject(data.messageContent), gid = msg.message_conv_id });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("TIM获取历史消息错误:" + ex.Message, ex);
            }
            return list;
        }

        private void TimRecvNewMsg(string json)
        {
            try
            {
                List<TimReceMessageEntity> msgs = JsonConvert.DeserializeObject<List<TimReceMessageEntity>>(json);
                foreach (TimReceMessageEntity msg in msgs ?? new List<TimReceMessageEntity>())
                {
                    foreach (CustomElemDataEntity data in GetCustomElems(msg))
                    {
                        // While nobody subscribes to OnMessage, ordinary messages are skipped
                        // without being marked, so a later GetHistoryMessages can still return
                        // them; confirm-online requests are still answered.
                        if (OnMessage == null && !MessageTagConst.MESSAGE_CLASS_CONFIRM_ONLINE.Equals(data.messageTag))
                        {
                            // 窗口还没订阅：留给它的GetHistoryMessages
                            continue;
                        }
                        // A sequence above 0 that was already handled is skipped; a missing,
                        // unparsable or non-positive sequence is not deduplicated and is processed
                        // every time.
                        if (long.TryParse(data.messageSequence, out long seq) && seq > 0 && !MarkHandled(seq))
                        {
                            continue;
                        }
                        if (MessageTagConst.MESSAGE_CLASS_CONFIRM_ONLINE.Equals(data.messageTag))
                        {
                            // 签到：回复在线
                            AppImParam p = initParams.AppParam;
                            _ = wsMessageServices.ConfirmUserOnline(p.partnerId, p.roomId, p.userCode);
                            continue;
                        }
                        OnMessage?.Invoke(data.messageTag, JsonConvert.DeserializeObject(data.messageContent), msg.message_conv_id);
                    }
                }
            }
            catch (Exception ex)
            {
                // One try covers the whole batch, so an exception stops the remaining elements of
                // this callback and is logged together with the raw JSON.
                logger.Error("TIM处理新消息错误:" + ex.Message + ", json=" + json, ex);
            }
        }

        private void TimNetworkStatus(TIMNetworkStatus status, int code, string desc)
        {
            logger.Info($"TIM网络状态：{status}, code={code}, desc={desc}");
            // kTIMConnected maps to Connected, kTIMConnecting to Connecting, and any other status
            // to Closed.
            OnConnectionChanged?.Invoke(new ImClientOnConnectionChangedEventArgs
            {
                Status = status == TIMNetworkStatus.kTIMConnected ? ImClientConnectionStatus.Connected
                    : status == TIMNetworkStatus.kTIMConnecting ? ImClientConnectionStatus.Connecting
                    : ImClientConnectionStatus.Closed,
                Code = code,
                Reason = desc
            });
        }

        private IEnumerable<CustomElemDataEntity> GetCustomElems(TimReceMessageEntity msg)
        {
            // The iterator is lazy, so each element is deserialized while the caller loops and a
            // parse error is thrown inside the caller's try. Non-custom elements and those with
            // empty data are skipped.
            foreach (MessageElem elem in msg.message_elem_array ?? new List<MessageElem>())
            {
                if (elem.elem_type == TIMElemType.kTIMElem_Custom && !string.IsNullOrEmpty(elem.custom_elem_data))
                {
                    yield return JsonConvert.DeserializeObject<CustomElemDataEntity>(elem.custom_elem_data);
                }
            }
        }

        /// <summary>
        /// 记为已处理，已处理过返回false
        /// </summary>
        private bool MarkHandled(long seq)
        {
            // The lock is needed because both the new-message callback and GetHistoryMessages mark
            // sequences, and they may run on different threads.
            lock (handledIds)
            {
                if (handledIds.Ids.Contains(seq))
                    return false;
                handledIds.Ids.Add(seq);
                return true;
            }
        }

        /// <summary>
        /// 调用SDK并等待其回调（timeout为0时不等待）
        /// </summary>
        private bool CallAndWait(Func<TIMCommCallback, int> call, out string json, int timeout = CALLBACK_TIMEOUT)
        {
            int code = TimConst.TIM_SUCC;
            string desc = null, result = null;
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            TIMCommCallback cb = (c, d, j) => { code = c; desc = d; result = j; done.Set(); };
            lock (commCallbacks)
            {
                // The delegate stays referenced from commCallbacks even if the SDK calls it after
                // this method has returned, as can happen with timeout 0 or after a timeout.
                commCallbacks.Add(cb);
            }
            json = null;
            int ret = call(cb);
            if (ret != TimConst.TIM_SUCC)
            {
                logger.Error("TIM调用失败：ret=" + ret);
                return false;
            }
            // With timeout 0 the call counts as success once the SDK accepts it, and json stays
            // null.
            if (timeout == 0)
            {
                return true;
            }
            if (!done.Wait(timeout))
            {
                logger.Error("TIM回调超时");
                return false;
            }
            // Login may return TIM_SUCC while its callback reports another code; the code is then
            // logged and false is returned.
            if (code != TimConst.TIM_SUCC)
            {
                logger.Error($"TIM回调失败：code={code}, desc={desc}");
                return false;
            }
            json = result;
            return true;
        }
    }
}
