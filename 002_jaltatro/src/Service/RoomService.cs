/*
 * Calls the room server's question-report and chat-room-check endpoints for the answer window.
 * Each call signs the request with the MD5 of appKey followed by a timestamp. It then posts
 * roomId, partnerId, the timestamp and the signature, plus the call's own fields, through
 * httpHelper.PostInvoker. Any exception becomes a logged error and a null result, so callers must
 * treat null as failure.
 */
using jaltatro.Common;
using jaltatro.Common.Md5;
using jaltatro.Entity;
using jaltatro.Entity.Question;
using log4net;
using System;
using System.Threading.Tasks;

namespace jaltatro.Service
{
    /// <summary>
    /// 答题窗口用到的房间接口
    /// </summary>
    public class RoomService
    {
        private ILog logger = LogManager.GetLogger("RoomService");
        private Help.HttpHelper.HttpHelper httpHelper = new Help.HttpHelper.HttpHelper();
        private string serverUrl;
        private string roomId;
        private string partnerId;
        private string appKey;

        /// <summary>
        /// All four values are kept for the object's lifetime and are sent, or used for signing, on
        /// every request.
        /// </summary>
        public RoomService(string serverUrl, string roomId, string partnerId, string appKey)
        {
            this.serverUrl = serverUrl;
            this.roomId = roomId;
            this.partnerId = partnerId;
            this.appKey = appKey;
        }

        //返回问题信息
        public async Task<NewQuestionRepEntity> GetQuestionReport(string questionsetCode, string joinCode)
        {
            try
            {
                // The timestamp is whole milliseconds since the Unix epoch in UTC. The same value
                // goes into both the signature and the body, so the server can recompute
                // MD5(appKey + timeStamp).
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(appKey + t);

                NewQuestionRepEntity result = await httpHelper.PostInvoker<NewQuestionRepEntity>(serverUrl, "/evnevex/live/api/questionset/report", new
                {
                    roomId = roomId,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s,
                    questionsetCode = questionsetCode,
                    joinCode = joinCode
                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("GetQuestionReport:" + e.Message, e);
                return null;
            }
        }

        /*
         * 校验参加码对应的聊天室是否仍有效
         */
        public async Task<BaseEntity> CheckChatRoom(string joinCode)
        {
            try
            {
                // Here the timestamp comes from DateTimeUtils.GetTimestamp applied to local time.
                // It is appended to appKey for the signature and also sent as timeStamp.
                long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                string s = MD5.GetMd5String(appKey + t);

                BaseEntity result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/message/chat/room/check", new
                {
                    roomId = roomId,
                    partnerId = partnerId,
                    joinCode = joinCode,
                    signature = s,
                    timeStamp = t
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("CheckChatRoom Error:" + e.Message, e);
                return null;
            }
        }
    }
}
