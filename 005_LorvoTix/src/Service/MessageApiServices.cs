/*
 * Sends live-classroom control messages (class status, notice, camera, mic, chat, bans, kick-outs,
 * roll call, question sets and more) to a message server as signed HTTP POSTs. The constructor
 * fixes the server URL, room id, partner id and join code once, and every public method reuses
 * them. Each call gets a fresh timestamp and MD5 sign from GetTimestampSign, adds its own fields,
 * and posts through the base class's httpHelper to a fixed path under serverUrl. The response
 * envelope is then unwrapped the same way in every method. A missing body, a success flag of
 * false, and a thrown exception are each logged and turned into a null result, so callers cannot
 * tell those cases apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using jaltatro.Entity.MessageApiResp;
using jaltatro.Entity.Question;
using jaltatro.Common.Md5;
using jaltatro.Common;
using c = jaltatro.Common;
using jaltatro.Entity;

namespace LorvoTix.Service
{
    /// <summary>
    /// Each public method follows the same pattern: take a sign, post an anonymous body, check for
    /// a null envelope, check its success flag, then return its data. A new endpoint should copy
    /// that sequence so it keeps the same null-on-failure contract.
    /// </summary>
    public class MessageApiServices : BaseService
    {
        /// <summary>
        /// Base address that every request path is appended to. Set only in the constructor, from
        /// the argument or from App.serverUrl.
        /// </summary>
        private string serverUrl;
        /// <summary>
        /// Room identifier sent in every request body. It is copied from App.AppParams once, so
        /// later changes there do not reach this instance.
        /// </summary>
        private string roomId;
        /// <summary>
        /// Partner identifier sent with every request. Like roomId, it is captured once at
        /// construction.
        /// </summary>
        private string partnerId;
        /// <summary>
        /// Join code read from App.AppParams. It is not placed in request bodies here; it is handed
        /// to the base class as a common parameter.
        /// </summary>
        private string joinCode;
        /// <summary>
        /// All failures in this class are reported through this logger under the name
        /// "MessageApiServices". No exception leaves a public method.
        /// </summary>
        log4net.ILog logger = log4net.LogManager.GetLogger("MessageApiServices");

        /// <summary>
        /// A null or empty serverUrl falls back to the application-wide App.serverUrl. Any other
        /// value, including whitespace, is used as given.
        /// </summary>
        public MessageApiServices(string serverUrl = null)
        {
            if (string.IsNullOrEmpty(serverUrl))
            {
                this.serverUrl = App.serverUrl;
            }
            else
            {
                this.serverUrl = serverUrl;
            }

            // App.AppParams must already be populated before this constructor runs, because its
            // values are copied into fields here and never re-read.
            roomId = App.AppParams.RoomId;
            partnerId = App.AppParams.PartnerId;
            this.joinCode = App.AppParams.JoinCode;
            // Registers the join code with the base class's common parameters. How it reaches
            // requests is left to BaseService and httpHelper.
            AddCommonParam("joinCode", this.joinCode);
        }

        /// <summary>
        /// Builds the authentication pair sent with every request. Timestamp comes from
        /// DateTimeUtils.GetTimestamp on the local clock. Sign is the MD5 string of App.appKey
        /// followed directly by the timestamp's decimal text; for example, with timestamp 123 it
        /// hashes appKey + "123". It is called once per request, so each body carries its own
        /// current pair.
        /// </summary>
        private TimestampSignInfo GetTimestampSign()
        {
            TimestampSignInfo info = new TimestampSignInfo();
            info.Timestamp = jaltatro.Common.DateTimeUtils.GetTimestamp(System.DateTime.Now);
            // String concatenation turns the long timestamp into its decimal digits before
            // hashing. The sign therefore depends on both the key and the exact timestamp sent
            // alongside it.
            info.Sign = jaltatro.Common.Md5.MD5.GetMd5String(App.appKey + info.Timestamp);

            return info;
        }

        /// <summary>
        /// Reports the class as started (status 1) or not started (status 0) for this room. Returns
        /// the response data, or null on any failure.
        /// </summary>
        public async Task<MessageApiRespData> UpdateLiveClassState(bool isStartClass)
        {
            try
            {
                // Maps the flag to the integer the body expects: true → 1, false → 0.
                int status = isStartClass == true ? 1 : 0;
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                // The anonymous object's property names become the request fields. Renaming one
                // changes what the server receives.
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/update/class/status", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    status = status
                }
                );
                // A null envelope (for example, an unparseable or empty response, depending on
                // PostInvoker) is logged and reported as null.
                if (entity == null)
                {
                    logger.Error("UpdateLiveClassState：Failed entity is null");
                    return null;
                }
                // A received envelope whose success flag is false is also collapsed to null. The
                // server's bizMsg is only written to the log.
                if (!entity.success)
                {
                    logger.Error("UpdateLiveClassState：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                // On success the data is passed back without further checks.
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("UpdateLiveClassState Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Posts the notice text unchanged to the notice path. Null or empty text is not filtered
        /// here.
        /// </summary>
        public async Task<MessageApiRespData> UpdateClassNotice(string notice)
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/notice", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    notice = notice
                }
                );
                if (entity == null)
                {
                    logger.Error("UpdateClassNotice：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("UpdateClassNotice：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("UpdateClassNotice Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the camera state as status 1 when isOpen is true and 0 otherwise. The response is
        /// handled the same way as UpdateLiveClassState.
        /// </summary>
        public async Task<MessageApiRespData> UpdateCameraStatus(bool isOpen)
        {
            try
            {
                int status = isOpen == true ? 1 : 0;
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/update/camera/status", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    status = status
                }
                );
                if (entity == null)
                {
                    logger.Error("UpdateCameraStatus：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("UpdateCameraStatus：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("UpdateCameraStatus Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Same shape as UpdateCameraStatus, but targets the mic status path. isOpen true → status
        /// 1, false → 0.
        /// </summary>
        public async Task<MessageApiRespData> UpdateMicStatus(bool isOpen)
        {
            try
            {
                int status = isOpen == true ? 1 : 0;
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/update/mic/status", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    status = status
                }
                );
                if (entity == null)
                {
                    logger.Error("UpdateMicStatus：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("UpdateMicStatus：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("UpdateMicStatus Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Posts only the room, partner, timestamp and sign fields to the class watch path. There
        /// are no extra parameters.
        /// </summary>
        public async Task<MessageApiRespData> ClassDesktopWatch()
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/class/watch", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp
                }
                );
                if (entity == null)
                {
                    logger.Error("ClassDesktopWatch：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("ClassDesktopWatch：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("ClassDesktopWatch Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Carries no state of its own. The body holds only the shared identity and sign fields,
        /// posted to the screen switch path.
        /// </summary>
        public async Task<MessageApiRespData> ScreenSwitch()
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/screen/switch", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp
                }
                );
                if (entity == null)
                {
                    logger.Error("ScreenSwitch：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("ScreenSwitch：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("ScreenSwitch Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends lockStatus 1 to lock and 0 to unlock. The field name is lockStatus, unlike the
        /// status field used by the other toggles.
        /// </summary>
        public async Task<MessageApiRespData> StudentScreenLock(bool isLock)
        {
            try
            {
                int lockStatus = isLock == true ? 1 : 0;
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/screen/lock", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    lockStatus = lockStatus
                }
                );
                if (entity == null)
                {
                    logger.Error("StudentScreenLock：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("StudentScreenLock：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("StudentScreenLock Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Posts to the forbid path. allStu is 1 when isAll is true, and uCodes is filled only when
        /// isAll is false. For example, isAll false with ["u1","u2"] sends allStu 0 and uCodes
        /// "u1,u2". isAll true sends allStu 1 and uCodes null, whatever list was passed.
        /// </summary>
        public async Task<MessageApiRespData> ForbidChat(bool isAll, string operatorName, List<string> lstUserCode)
        {
            try
            {
                // The local name allowChat holds the all-students flag: true → 1, false → 0.
                int allowChat = isAll == true ? 1 : 0;

                String toUserCodeStr = null;

                // When isAll is true the list is ignored entirely. A null or empty list with isAll
                // false also leaves uCodes null.
                if (!isAll)
                {
                    if (lstUserCode != null && lstUserCode.Count > 0)
                    {
                        // Codes are joined in list order with commas and no spaces. Duplicates and
                        // empty strings are kept as given.
                        toUserCodeStr = String.Join(",", lstUserCode);
                    }
                }


                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/forbid", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    allStu = allowChat,
                    byName = operatorName,
                    uCodes = toUserCodeStr
                }
                );
                if (entity == null)
                {
                    logger.Error("ForbidChat：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("ForbidChat：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("ForbidChat Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Mirrors ForbidChat field for field but posts to the allow chat path. allStu and uCodes
        /// are built by the same rules, so isAll true always sends uCodes null.
        /// </summary>
        public async Task<MessageApiRespData> AllowChat(bool isAll, string operatorName, List<string> lstUserCode)
        {
            try
            {
                int allowChat = isAll == true ? 1 : 0;

                String toUserCodeStr = null;

                if (!isAll)
                {
                    if (lstUserCode != null && lstUserCode.Count > 0)
                    {
                        toUserCodeStr = String.Join(",", lstUserCode);
                    }
                }


                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/allow/chat", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    allStu = allowChat,
                    byName = operatorName,
                    uCodes = toUserCodeStr
                }
                );
                if (entity == null)
                {
                    logger.Error("AllowChat：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("AllowChat：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("AllowChat Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Answers hand-raise requests for the listed users: agree is 1 when isAgree is true, else
        /// 0. Unlike the chat methods, the user list is always joined, e.g. ["a"] gives uCodes "a".
        /// A null or empty list sends uCodes null.
        /// </summary>
        public async Task<MessageApiRespData> HandUpCall(List<string> lstUserCode, bool isAgree)
        {
            try
            {
                int agree = isAgree == true ? 1 : 0;

                String toUserCodeStr = null;

                if (lstUserCode != null && lstUserCode.Count > 0)
                {
                    toUserCodeStr = String.Join(",", lstUserCode);
                }


                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/hand/up/call", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    agree = agree,
                    uCodes = toUserCodeStr
                }
                );
                if (entity == null)
                {
                    logger.Error("HandUpCall：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("HandUpCall：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("HandUpCall Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the comma-joined user codes to the invite open camera path. A null or empty list
        /// results in uCodes null rather than an empty string.
        /// </summary>
        public async Task<MessageApiRespData> InviteOpenCamera(List<string> lstUserCode)
        {
            try
            {
                String toUserCodeStr = null;

                if (lstUserCode != null && lstUserCode.Count > 0)
                {
                    toUserCodeStr = String.Join(",", lstUserCode);
                }


                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/invite/open/camera", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    uCodes = toUserCodeStr
                }
                );
                if (entity == null)
                {
                    logger.Error("InviteOpenCamera：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("InviteOpenCamera：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("InviteOpenCamera Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Posts duration, the operator name and the comma-joined user codes to the kick out path.
        /// kickOutDuration is passed through without any range check, so zero or negative values
        /// reach the server as is.
        /// </summary>
        public async Task<MessageApiRespData> KickOut(int kickOutDuration, string operatorName, List<string> lstUserCode)
        {
            try
            {
                String toUserCodeStr = null;

                // ["x","y","z"] becomes "x,y,z". A null or empty list leaves the value null.
                if (lstUserCode != null && lstUserCode.Count > 0)
                {
                    toUserCodeStr = String.Join(",", lstUserCode);
                }

                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/kick/out", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    duration = kickOutDuration,
                    byName = operatorName,
                    uCodes = toUserCodeStr
                }
                );
                if (entity == null)
                {
                    logger.Error("KickOut：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("KickOut：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("KickOut Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the operator name and the joined user codes to the user free path. It has no
        /// duration field, and list handling matches KickOut.
        /// </summary>
        public async Task<MessageApiRespData> UserFree(string operatorName, List<string> lstUserCode)
        {
            try
            {

                String toUserCodeStr = null;

                if (lstUserCode != null && lstUserCode.Count > 0)
                {
                    toUserCodeStr = String.Join(",", lstUserCode);
                }

                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/user/free", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    byName = operatorName,
                    uCodes = toUserCodeStr
                }
                );
                if (entity == null)
                {
                    logger.Error("UserFree：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("UserFree：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("UserFree Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Posts only the shared identity and sign fields to the device path. Any device data comes
        /// back in the response, not from this client.
        /// </summary>
        public async Task<MessageApiRespData> DeviceInfo()
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/device", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp
                }
                );
                if (entity == null)
                {
                    logger.Error("DeviceInfo：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("DeviceInfo：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("DeviceInfo Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Takes no arguments. It signals a courseware change using only the shared fields.
        /// </summary>
        public async Task<MessageApiRespData> CoursewareChange()
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/courseware/change", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp
                }
                );
                if (entity == null)
                {
                    logger.Error("CoursewareChange：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("CoursewareChange：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("CoursewareChange Error:" + ex.Message, ex);
                return null;
            }
        }
       
        /// <summary>
        /// Toggles mic link state with status 1 for isOpen true and 0 for false. It is posted to a
        /// path separate from UpdateMicStatus.
        /// </summary>
        public async Task<MessageApiRespData> UpdateMicLinkStatus(bool isOpen)
        {
            try
            {
                int status = isOpen == true ? 1 : 0;
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/update/micLink/status", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    status = status
                }
                );
                if (entity == null)
                {
                    logger.Error("UpdateMicLinkStatus：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("UpdateMicLinkStatus：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("UpdateMicLinkStatus Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends a help request made up of the shared fields only.
        /// </summary>
        public async Task<MessageApiRespData> ForHelp()
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/help", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp
                }
                );
                if (entity == null)
                {
                    logger.Error("ForHelp：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("ForHelp：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("ForHelp Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends questionsetCode unchanged to the answer machine stop path. A null code is not
        /// checked here.
        /// </summary>
        public async Task<MessageApiRespData> StopAnswerMachine(string questionsetCode)
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/answer/machin/stop", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    questionsetCode=questionsetCode
                }
                );
                if (entity == null)
                {
                    logger.Error("StopAnswerMachine：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("StopAnswerMachine：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("StopAnswerMachine Error:" + ex.Message, ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sends one user's mic-link state: onLine is 1 when isOnline is true and 0 otherwise, with
        /// userCode as a single string rather than a joined list.
        /// </summary>
        public async Task<MessageApiRespData> MicLinkConnect(bool isOnline, string userCode)
        {
            try
            {
                int onLine = isOnline == true ? 1 : 0;

                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/mic/connect", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    onLine = onLine,
                    userCode = userCode
                }
                );
                if (entity == null)
                {
                    logger.Error("MicLinkConnect：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("MicLinkConnect：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("MicLinkConnect Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Joins the list into uCodes the same way as InviteOpenCamera, but posts to the mic invite
        /// path.
        /// </summary>
        public async Task<MessageApiRespData> MicInvite(List<string> lstUserCode)
        {
            try
            {
                String toUserCodeStr = null;

                if (lstUserCode != null && lstUserCode.Count > 0)
                {
                    toUserCodeStr = String.Join(",", lstUserCode);
                }

                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/mic/invite", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    uCodes = toUserCodeStr
                }
                );
                if (entity == null)
                {
                    logger.Error("MicInvite：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("MicInvite：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("MicInvite Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Targets exactly one user through the toUserCode field, not the comma-separated uCodes
        /// used by the multi-user calls.
        /// </summary>
        public async Task<MessageApiRespData> MicInviteCall(string toUserCode)
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/mic/invite/call", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    toUserCode = toUserCode
                }
                );
                if (entity == null)
                {
                    logger.Error("MicInviteCall：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("MicInviteCall：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("MicInviteCall Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Same body as MicInviteCall, with a single toUserCode, posted to the camera invite
        /// response path.
        /// </summary>
        public async Task<MessageApiRespData> InviteOpenCameraResponse(string toUserCode)
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/invite/open/camera/response", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    toUserCode = toUserCode
                }
                );
                if (entity == null)
                {
                    logger.Error("InviteOpenCameraResponse：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("InviteOpenCameraResponse：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("InviteOpenCameraResponse Error:" + ex.Message, ex);
                return null;
            }
        }


        /// <summary>
        /// Returns the detail variant of the response data. The envelope is read as
        /// MessageApiRespEntity4Detail, but its null and success checks match the other methods.
        /// </summary>
        public async Task<MessageApiRespData4Detail> MessageChat(string body, string gid)
        {
            try
            {                
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                // body and gid are passed through unchanged. This method does no encoding or
                // length checks.
                MessageApiRespEntity4Detail entity = await httpHelper.PostInvoker<MessageApiRespEntity4Detail>(serverUrl, "/evnevex/live/api/message/V2/chat", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,     
                    body= body,
                    gid = gid

                }
                );
                if (entity == null)
                {
                    logger.Error("MessageChat：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("MessageChat：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("MessageChat Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Starts (status 1) or stops (status 0) a roll call for the given user code. The detail
        /// envelope type is used for the response.
        /// </summary>
        public async Task<MessageApiRespData4Detail> RollCall(bool isStart, string userCode)
        {
            try
            {
                int state = isStart == true ? 1 : 0;

                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity4Detail entity = await httpHelper.PostInvoker<MessageApiRespEntity4Detail>(serverUrl, "/evnevex/live/api/message/V2/roll/call", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    status = state,
                    userCode = userCode
                }
                );
                if (entity == null)
                {
                    logger.Error("RollCall：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("RollCall：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("RollCall Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Serialises questionInfo with JsonHelper.ToJson and sends the text as the questionDetails
        /// field, alongside answer time, description, show-answer flag, the question's typeCode and
        /// the user code. A null questionInfo ends in an exception by the time typeCode is read at
        /// the latest, and the catch turns that into a logged null result.
        /// </summary>
        public async Task<MessageApiRespData4Detail> CreateQuestionAnswer(int answerTime, string desc, int flagShowAnswer, QuestionDetails questionInfo, string userCode)
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                string questionDetails = jaltatro.Common.JsonHelper.ToJson(questionInfo);
                // The C# literals are two backslashes and one backslash, so each doubled backslash
                // in the JSON text collapses to a single one. For example, serialized text a\\b
                // becomes a\b before it is posted.
                questionDetails = questionDetails.Replace("\\\\", "\\");

                // The body lists sign after timestamp here. Field order in the anonymous object
                // differs from other methods, but the same names are sent.
                MessageApiRespEntity4Detail entity = await httpHelper.PostInvoker<MessageApiRespEntity4Detail>(serverUrl, "/evnevex/live/api/message/V2/questionset/create", new
                {
                    roomId = roomId,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    sign = timestampSignInfo.Sign,
                    answerTime = answerTime,
                    desc = desc,
                    flagShowAnswer = flagShowAnswer,
                    questionDetails = questionDetails,
                    typeCode = questionInfo.typeCode,
                    userCode = userCode
                }
                );
                if (entity == null)
                {
                    logger.Error("CreateQuestionAnswer：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("CreateQuestionAnswer：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("CreateQuestionAnswer:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Posts the image URL unchanged to the cameraImg path. Its log entries are written under
        /// the name UpdateCameraImg.
        /// </summary>
        public async Task<MessageApiRespData> UpdateCameraImage(string imgUrl)
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/cameraImg", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    imgUrl = imgUrl
                }
                );
                if (entity == null)
                {
                    logger.Error("UpdateCameraImg：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("UpdateCameraImg：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("UpdateCameraImg Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Forwards the integer permission value unchanged. This method assigns no meaning to
        /// particular values and does no range check.
        /// </summary>
        public async Task<MessageApiRespData> UpdateStuImgAuthority(int imageSendPermissions)
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/imageSendPermissions", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    imageSendPermissions = imageSendPermissions
                }
                );
                if (entity == null)
                {
                    logger.Error("UpdateStuImgAuthority：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("UpdateStuImgAuthority：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("UpdateStuImgAuthority Error:" + ex.Message, ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sends the shared fields only to the group message path. HandleAnswerCard also posts to
        /// this same path.
        /// </summary>
        public async Task<MessageApiRespData> CommonGroupMessage()
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/group/message", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp
                }
                );
                if (entity == null)
                {
                    logger.Error("CommonGroupMessage：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("CommonGroupMessage：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("CommonGroupMessage Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Same shape as CommonGroupMessage, posted to the single message path with no extra
        /// fields.
        /// </summary>
        public async Task<MessageApiRespData> CommonSingleMessage()
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/single/message", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp
                }
                );
                if (entity == null)
                {
                    logger.Error("CommonSingleMessage：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("CommonSingleMessage：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("CommonSingleMessage Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Passes meetingMode straight into the body. Which integers are valid is up to the server.
        /// </summary>
        public async Task<MessageApiRespData> SwitchMeetingMode(int meetingMode)
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/switch/meeting/mode", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    meetingMode=meetingMode
                }
                );
                if (entity == null)
                {
                    logger.Error("SwitchMeetingMode：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("SwitchMeetingMode：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("SwitchMeetingMode Error:" + ex.Message, ex);
                return null;
            }
        }


        /// <summary>
        /// Posts testId and testCode to the group message path, the same path CommonGroupMessage
        /// uses, with testCode null when omitted. Its log entries use the name PublishAnswerCard.
        /// </summary>
        public async Task<MessageApiRespData> HandleAnswerCard(int testId, string testCode = null)
        {
            try
            {
                TimestampSignInfo timestampSignInfo = GetTimestampSign();
                MessageApiRespEntity entity = await httpHelper.PostInvoker<MessageApiRespEntity>(serverUrl, "/evnevex/live/api/message/V2/group/message", new
                {
                    roomId = roomId,
                    sign = timestampSignInfo.Sign,
                    partnerId = partnerId,
                    timestamp = timestampSignInfo.Timestamp,
                    testId=testId, 
                    testCode=testCode
                }
                );
                if (entity == null)
                {
                    logger.Error("PublishAnswerCard：Failed entity is null");
                    return null;
                }
                if (!entity.success)
                {
                    logger.Error("PublishAnswerCard：Failed, bizMsg=" + entity.bizMsg);
                    return null;
                }
                return entity.data;
            }
            catch (Exception ex)
            {
                logger.Error("PublishAnswerCard Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Pairs the timestamp with the sign derived from it. The two must be sent together because
        /// the sign is computed from that exact timestamp.
        /// </summary>
        private class TimestampSignInfo
        {
            public long Timestamp { get; set; }
            public string Sign { get; set; }
        }


    }
}
