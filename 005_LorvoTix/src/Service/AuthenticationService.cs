/*
 * Sends room-authentication requests to the server as HTTP POSTs through the inherited httpHelper
 * and returns the parsed response. Both methods sign the request with an MD5 of the application
 * key followed by a timestamp. They send that timestamp along so the server can check the key, and
 * they attach the OS version and the "showversion" app setting. Any failure is logged and turned
 * into a null result, so callers must test for null rather than catch exceptions.
 */
using LorvoTix.Common;
using jaltatro.Entity;
using jaltatro.Entity.Room;
using log4net;
using System;
using System.Configuration;
using System.Net;
using System.Threading.Tasks;

namespace LorvoTix.Service
{
    public class AuthenticationService : BaseService
    {
        private ILog logger = LogManager.GetLogger("RoomService");
        private string serverUrl;

        /// <summary>
        /// A null or empty argument falls back to App.serverUrl, so the parameterless form targets
        /// the application's configured server.
        /// </summary>
        public AuthenticationService(string serverUrl = null)
        {
            if (string.IsNullOrEmpty(serverUrl))
            {
                this.serverUrl = App.serverUrl;
            }
            else
            {
                this.serverUrl = serverUrl;
            }
        }

        /// <summary>
        /// 房间鉴权
        /// </summary>
        /// <returns></returns>
        public async Task<AuthenticationEntity> RoomAuthentication(
            string roomId, string liveUserCode, int userRole, 
            string userName, string avatar, int deviceType, string partnerId,
            string userCode, string content, string sessionId,string data)
        {

            try
            {
                // 构造时间戳
                var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // This is milliseconds since the Unix epoch in UTC; one second after the epoch
                // gives 1000.
                long timestamp = (long)(DateTime.UtcNow - start).TotalMilliseconds;
                // 鉴权秘钥
                var key = jaltatro.Common.Md5.MD5.GetMd5String(App.appKey + timestamp);
                var authentication = await httpHelper.PostInvoker<AuthenticationEntity>(serverUrl,
                    "/evnevex/live/api/message/chat/room/authentication",
                    new
                    {
                        roomId = roomId,
                        liveUserCode = liveUserCode,
                        userRole = userRole,
                        key= key,
                        userName = userName,
                        avatar = avatar,
                        deviceType = deviceType,
                        partnerId = partnerId,
                        timestamp = timestamp,
                        content=content,
                        userCode = userCode,
                        sessionId = sessionId,
                        data = data,
                        system = Environment.OSVersion,
                        versions = ConfigurationManager.AppSettings["showversion"]
                    }, null);
                return authentication;
            }
            catch (WebException ex)
            {
                string msg = "鉴权";
                LogWebException(logger, ex, msg);
                return null;
            }
            catch (Exception ex)
            {
                logger.Error("RoomAuthentication:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 房间邀请码鉴权
        /// </summary>
        /// <param name="joinCode">邀请码</param>
        /// <param name="userName">用户名</param>
        /// <param name="sessionId">会话id</param>
        /// <returns></returns>
        public async Task<JoinCodeAuthenticationEntity> RoomJoinCodeAuthentication(
            string joinCode, 
            string userName,
            string sessionId,
            string userCode)
        {
            try
            {
                // An empty user code is sent as null rather than as an empty string.
                if (string.IsNullOrEmpty(userCode)) {
                    userCode = null;
                }
                // 构造时间戳
                long timestamp = jaltatro.Common.DateTimeUtils.GetTimestamp(DateTime.Now);
                // 鉴权秘钥
                var evnevexKey = jaltatro.Common.Md5.MD5.GetMd5String(App.appKey + timestamp);
                var authentication = await httpHelper.PostInvoker<JoinCodeAuthenticationEntity>(serverUrl,
                    "/evnevex/live/api/message/chat/room/joinCode/authentication",
                    new
                    {
                        deviceType = App.deviceType,
                        joinCode = joinCode,
                        sessionId = sessionId,
                        evnevexKey = evnevexKey,
                        timestamp = timestamp,
                        userName = userName,
                        userCode = userCode,
                        system = Environment.OSVersion,
                        versions = ConfigurationManager.AppSettings["showversion"]
                    }, null);
                return authentication;
            }
            catch (WebException ex)
            {
                LogWebException(logger, ex, "RoomJoinCodeAuthentication Error");
                return null;
            }
            catch (Exception ex)
            {
                logger.Error("RoomJoinCodeAuthentication Error:" + ex.Message, ex);
                return null;
            }
        }
    }
}
