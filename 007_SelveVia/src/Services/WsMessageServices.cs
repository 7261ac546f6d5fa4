/*
 * Posts signed payloads to the live backend gateway and returns the parsed reply. Every method
 * follows the same steps: build a millisecond Unix timestamp, sign it as the MD5 of appKey
 * followed by that timestamp, then pass serverUrl, a relative path and an anonymous payload to
 * httpHelper.PostInvoker. The constructor fixes serverUrl and the AppImParam and registers
 * joinCode as a common parameter on the shared HttpHelper before any request is made. The Resp*
 * methods turn any exception into an empty entity, while TimOnline, ConfirmUserOnline and
 * SendGroupMessage return null, so callers must handle both outcomes.
 */
using jaltatro.Common.Md5;
using jaltatro.Entity;
using jaltatro.Help.HttpHelper;
using SelveVia.Const;
using SelveVia.Entity;
using SelveVia.Helper;
using log4net;
using System;
using System.Threading.Tasks;

namespace SelveVia.Services
{
    public class WsMessageServices
    {
        public const int RESULT_SUCCESS = 1; //成功
        public const int RESULT_ERROR = 0;//失败
        public const int RESULT_NOT_LOGIN = 4;
        /// <summary>
        /// Base gateway address used by every request; each method supplies only the relative path.
        /// </summary>
        string serverUrl;
        /// <summary>
        /// Supplies appKey for every signature, and roomId, partnerId and userCode for the Resp*
        /// payloads. It is read at call time, so later changes to the shared object show up in
        /// later requests.
        /// </summary>
        AppImParam appParam;
        private ILog logger = LogManager.GetLogger("MessageServices");

        /// <summary>
        /// http请求助手类
        /// </summary>
        public HttpHelper httpHelper = new HttpHelper();

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="serverUrl">provider-live-inner网关地址</param>
        /// <param name="param"></param>
        public WsMessageServices(string serverUrl, AppImParam param)
        {
            this.serverUrl = serverUrl;
            this.appParam = param;
            // AddCommonParam skips a null or empty joinCode, so nothing is registered in that
            // case.
            AddCommonParam("joinCode", param.joinCode);
        }

        /// <summary>
        /// 添加公共请求参数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddCommonParam(string key, string value)
        {
            // Null or empty values are ignored, which also means an existing key cannot be cleared
            // through this method.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            // Checking first lets a repeated key replace its earlier value instead of being added
            // a second time.
            if (httpHelper.CommonParams.ContainsKey(key))
            {
                httpHelper.CommonParams[key] = value;
            }
            else
            {
                httpHelper.CommonParams.Add(key, value);
            }
        }

        /// <summary>
        /// 消息接收通讯组件
        /// </summary>
        public async Task<BaseEntity> RespMessage(string url, string body)
        {
            try
            {
                // Computes milliseconds since the Unix epoch as UTC now minus the UTC epoch, so the
                // count does not depend on the machine's time zone or daylight saving.
                DateTime start = new DateTime(1970, 1, 1);
                long requestTime = (long)(DateTime.UtcNow - start).TotalMilliseconds;

                // The signature is MD5 over appKey and the decimal timestamp joined together: with
                // appKey "k" and requestTime 1000 the hashed text is "k1000". The same requestTime
                // goes into the payload, so both values travel together.
                string sign = MD5.GetMd5String(appParam.appKey + requestTime);
                // Unlike RespMessageWithUid, this payload carries no uid field.
                return await httpHelper.PostInvoker<BaseEntity>(serverUrl, url, new
                {
                    body = body,
                    roomId = appParam.roomId,
                    signStr = sign,
                    partnerId = appParam.partnerId,
                    requestTime = requestTime
                });
            }
            catch (Exception ex)
            {
                logger.Error("Request Error: " + (serverUrl + url) + ", " + ex.Message, ex);
                // Any exception from timing, signing or posting yields a fresh BaseEntity rather
                // than null, so the log is the only record of the failure.
                return new BaseEntity();
            }
        }

        /// <summary>
        /// 消息接收通讯组件
        /// </summary>
        public async Task<BaseEntity> RespMessageWithUid(string url, string body)
        {
            try
            {
                DateTime start = new DateTime(1970, 1, 1);
                long requestTime = (long)(DateTime.UtcNow - start).TotalMilliseconds;

                string sign = MD5.GetMd5String(appParam.appKey + requestTime);
                // Adds uid from appParam.userCode to the room payload, so the current user is sent
                // along with the body.
                return await httpHelper.PostInvoker<BaseEntity>(serverUrl, url, new
                {
                    body = body,
                    uid = appParam.userCode,
                    roomId = appParam.roomId,
                    signStr = sign,
                    partnerId = appParam.partnerId,
                    requestTime = requestTime
                });
            }
            catch (Exception ex)
            {
                logger.Error("Request Error: " + (serverUrl + url) + ", " + ex.Message, ex);
                return new BaseEntity();
            }
        }

        /// <summary>
        /// 消息接收通讯组件
        /// </summary>
        public async Task<BaseEntity> RespMessageMicInvi(string url, string body)
        {
            try
            {
                DateTime start = new DateTime(1970, 1, 1);
                long requestTime = (long)(DateTime.UtcNow - start).TotalMilliseconds;

                string sign = MD5.GetMd5String(appParam.appKey + requestTime);
                // maxSecond is fixed at 60 in this payload; callers cannot change it.
                return await httpHelper.PostInvoker<BaseEntity>(serverUrl, url, new
                {
                    body = body,
                    roomId = appParam.roomId,
                    maxSecond = 60,
                    signStr = sign,
                    partnerId = appParam.partnerId,
                    requestTime = requestTime
                });
            }
            catch (Exception ex)
            {
                logger.Error("Request Error: " + (serverUrl + url) + ", " + ex.Message, ex);
                return new BaseEntity();
            }
        }

        /// <summary>
        /// 消息接收通讯组件
        /// </summary>
        public async Task<BaseEntityCheck> RespMessageWithUidCheck(string url, string body)
        {
            try
            {
                DateTime start = new DateTime(1970, 1, 1);
                long requestTime = (long)(DateTime.UtcNow - start).TotalMilliseconds;

                string sign = MD5.GetMd5String(appParam.appKey + requestTime);
                // Same payload as RespMessageWithUid plus the fixed maxSecond of 60, but the
                // reply is parsed as BaseEntityCheck.
                return await httpHelper.PostInvoker<BaseEntityCheck>(serverUrl, url, new
                {
                    body = body,
                    uid = appParam.userCode,
                    roomId = appParam.roomId,
                    maxSecond = 60,
                    signStr = sign,
                    partnerId = appParam.partnerId,
                    requestTime = requestTime
                });
            }
            catch (Exception ex)
            {
                logger.Error("Request Error: " + (serverUrl + url) + ", " + ex.Message, ex);
                // Failure yields a default BaseEntityCheck, matching the declared return type.
                return new BaseEntityCheck();
            }
        }

        /// <summary>
        /// 消息接收通讯组件
        /// </summary>
        public async Task<BaseEntity> RespMessageWithGid(string url, string body,string gid)
        {
            try
            {
                DateTime start = new DateTime(1970, 1, 1);
                long requestTime = (long)(DateTime.UtcNow - start).TotalMilliseconds;

                string sign = MD5.GetMd5String(appParam.appKey + requestTime);
                // The gid argument is sent under the name requestId, alongside uid and roomId.
                return await httpHelper.PostInvoker<BaseEntity>(serverUrl, url, new
                {
                    body = body,
                    requestId = gid,
                    uid = appParam.userCode,
                    roomId = appParam.roomId,
                    signStr = sign,
                    partnerId = appParam.partnerId,
                    requestTime = requestTime
                });
            }
            catch (Exception ex)
            {
                logger.Error("Request Error: " + (serverUrl + url) + ", " + ex.Message, ex);
                return new BaseEntity();
            }
        }

        /// <summary>
        /// tim在线
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public async Task<BaseEntity> TimOnline(string partnerId, string roomId, string uid)
        {
            try
            {
                DateTime start = new DateTime(1970, 1, 1);
                long requestTime = (long)(DateTime.UtcNow - start).TotalMilliseconds;

                string sign = MD5.GetMd5String(appParam.appKey + requestTime);
                // partnerId, roomId and uid come from the arguments rather than appParam, yet the
                // signature still uses appParam.appKey. The arguments can therefore name a
                // different room than the one this instance was built with.
                return await httpHelper.PostInvoker<BaseEntity>(serverUrl, UrlConst.URL_TIM_ONLINE, new
                {
                    uid = uid,
                    roomId = roomId,
                    signStr = sign,
                    partnerId = partnerId,
                    requestTime = requestTime
                });
            }
            catch (Exception ex)
            {
                logger.Error("TimOnline:" + ex.Message, ex);
                // Returns null on failure, unlike the Resp* methods, so callers must null-check
                // before reading the result.
                return null;
            }
        }

        /// <summary>
        /// 发送上线指令
        /// </summary>
        public async Task<BaseEntity> ConfirmUserOnline(string partnerId, string roomId, string uid)
        {
            try
            {
                DateTime start = new DateTime(1970, 1, 1);
                long requestTime = (long)(DateTime.UtcNow - start).TotalMilliseconds;

                string sign = MD5.GetMd5String(appParam.appKey + requestTime);
                // Same payload shape as TimOnline, posted to the confirm-online path instead.
                return await httpHelper.PostInvoker<BaseEntity>(serverUrl, UrlConst.URL_CONFIRM_ONLINE, new
                {
                    uid = uid,
                    roomId = roomId,
                    signStr = sign,
                    partnerId = partnerId,
                    requestTime = requestTime
                });
            }
            catch (Exception ex)
            {
                logger.Error("ConfirmUserOnline:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 发送群消息（此方法有有签到功能
        /// </summary>
        /// <param name="messageBody"></param>
        /// <param name="toGroups"></param>
        /// <returns></returns>
        public async Task<BaseEntity> SendGroupMessage(string messageBody, string toGroups, string partnerId, string roomId)
        {
            try
            {
                DateTime start = new DateTime(1970, 1, 1);
                long requestTime = (long)(DateTime.UtcNow - start).TotalMilliseconds;

                string sign = MD5.GetMd5String(appParam.appKey + requestTime);
                // Content is sent as messageBody rather than body, with the recipient groups as
                // the single string toGroups. partnerId and roomId come from the arguments.
                return await httpHelper.PostInvoker<BaseEntity>(serverUrl, UrlConst.URL_SEND_GROUP_MESSAGE, new
                {
                    signStr = sign,
                    partnerId = partnerId,
                    requestTime = requestTime,
                    roomId = roomId,
                    messageBody = messageBody,
                    toGroups = toGroups
                });
            }
            catch (Exception ex)
            {
                logger.Error("SendGroupMessage:" + ex.Message, ex);
                // Null on failure, as with TimOnline.
                return null;
            }
        }
    }
}
