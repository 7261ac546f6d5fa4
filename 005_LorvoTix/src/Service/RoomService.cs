/*
 * Wraps the live-room HTTP API: each public async method builds an anonymous-object payload, signs
 * it, sends it through httpHelper as a GET or POST to a fixed path under serverUrl, and returns
 * the deserialized entity. Most methods read the room, partner and user identifiers from static
 * App state, while the later ones take partnerId, roomId or a user code as arguments. Every
 * request is signed the same way: a timestamp t is sent as timeStamp, and the MD5 of App.appKey
 * followed by t is sent as signature. Exceptions never leave a method. Each one catches, logs
 * through the shared log4net logger and returns null, 0, -1 or false, so callers must check the
 * result before using it. No method here calls another, so they can run in any order once App
 * holds the values they read.
 */
using jaltatro.Common;
using jaltatro.Common.Md5;
using jaltatro.Entity;
using jaltatro.Entity.Question;
using jaltatro.Entity.Room;
using LorvoTix.Entity.Room;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using log4net;

namespace LorvoTix.Service
{
    /// <summary>
    /// Beyond serverUrl and the logger, the class keeps no per-call state. Every method rebuilds
    /// its timestamp, signature and payload from scratch on each call.
    /// </summary>
    public class RoomService : BaseService
    {
        /// <summary>
        /// Base address given as the first argument to every httpHelper call. It is fixed in the
        /// constructor and never reassigned, so one instance always talks to the same server.
        /// </summary>
        private string serverUrl;
        /// <summary>
        /// A single named log4net logger shared by all methods. Success traces go to Info, and both
        /// business failures and caught exceptions mostly go to Error.
        /// </summary>
        private ILog logger = LogManager.GetLogger("RoomService");

        public RoomService(string serverUrl = null)
        {
            // A null or empty argument falls back to App.serverUrl. That value is read once, here,
            // so later changes to App.serverUrl do not reach an instance that already exists.
            if (string.IsNullOrEmpty(serverUrl))
            {
                this.serverUrl = App.serverUrl;
            }
            else
            {
                this.serverUrl = serverUrl;
            }

            // Registers App.AppParams.JoinCode under the key "joinCode" through AddCommonParam.
            // The value is captured when the service is constructed, not when a request is made.
            AddCommonParam("joinCode", App.AppParams.JoinCode);
        }

        /*
         * 开播
         */
        public async Task<BaseEntity> StartBroadcast()
        {

            // Logged before the try, so the start time is recorded even when signing or the
            // request fails.
            logger.Info("开播时间:" + DateTime.Now);
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Milliseconds since the Unix epoch in UTC. The cast to long truncates rather than
                // rounds, so a TotalMilliseconds of 1234.9 gives t = 1234.
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                // The signature is the MD5 of App.appKey concatenated with t's decimal text. With
                // t = 1234 the hashed string is App.appKey followed by "1234". The same t must be
                // sent as timeStamp, or the pair no longer matches.
                string s = MD5.GetMd5String(App.appKey + t);

                // roomId and partnerId go out exactly as App holds them, without the
                // Convert.ToInt32 step that several later methods apply.
                BaseEntity result = await this.httpHelper.PostInvoker<BaseEntity>(this.serverUrl, "/evnevex/live/api/room/start/broadcast", new
                {
                    roomId = App.roomId,
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t
                });


                // The null-conditional makes this test true both when the response is missing and
                // when its code is anything other than 1, and it avoids a NullReferenceException
                // on a null result. bizMsg is null in the first case.
                if (result?.code != 1)
                {
                    logger.Error("开播失败：" + result?.bizMsg);
                }
                // The entity is returned even after a logged failure, so callers still need to
                // inspect code themselves.
                return result;
            }
            catch (Exception e)
            {
                logger.Error("StartBroadcast Error:" + e.Message, e);
                // A null return covers both a thrown exception and httpHelper returning nothing,
                // so callers cannot tell the two apart.
                return null;
            }
        }


        /*
         * 获取推流地址
         */
        public async Task<PushStreamEntity> GetPushStream()
        {
            try
            {
                // The start and end log lines bracket the request, which shows how long it took.
                // The end line is written only when no exception occurs.
                logger.Info("获取拉流地址开始:" + DateTime.Now);
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);

                // Sent as a GET. App.userCode is passed twice, as userCode and as userNo, and
                // App.userName is sent as userNick.
                PushStreamEntity result = await this.httpHelper.GetInvoker<PushStreamEntity>(this.serverUrl, "/evnevex/live/api/room/get/push/stream", new
                {
                    userCode = App.userCode,
                    userRole = App.userRole,

                    roomId = App.roomId,
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t,

                    userNo = App.userCode,
                    userNick = App.userName
                });

                logger.Info("获取拉流地址结束:" + DateTime.Now);
                return result;
            }
            catch (Exception e)
            {
                logger.Error("GetPushStream Error:" + e.Message, e);
                return null;
            }
        }

        /**
         * 获取房间信息
         */
        public async Task<jaltatro.Entity.Room.RoomEntity> GetRoomInfo()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);

                // The type is written with its full namespace because both jaltatro.Entity.Room
                // and LorvoTix.Entity.Room are imported. The full name pins it to the jaltatro
                // one.
                jaltatro.Entity.Room.RoomEntity result = await this.httpHelper.GetInvoker<jaltatro.Entity.Room.RoomEntity>(this.serverUrl, "/evnevex/live/api/room/get/id", new
                {
                    roomId = App.roomId,
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("GetRoomInfo Error:" + e.Message, e);
                return null;
            }
        }

        //下课
        public async Task<BaseEntity> RoomFinish()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);

                // The response is parsed as a RoomEntity but returned as a BaseEntity. That
                // compiles only because RoomEntity is assignable to BaseEntity, and callers see
                // only the base members unless they cast.
                jaltatro.Entity.Room.RoomEntity result = await this.httpHelper.PostInvoker<jaltatro.Entity.Room.RoomEntity>(this.serverUrl, "/evnevex/live/api/room/finish", new
                {
                    roomId = App.roomId,
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("下课结束直播:" + e.Message, e);
                return null;
            }
        }

        /*
       * 签到信息
       */
        public async Task<CheckCallEntity> CheckCallInfo()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                // Converted before any request is made. If App.roomId or App.partnerId cannot be
                // turned into an int, Convert throws, nothing is sent, and the catch returns null.
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);
                // App.checkInId is read at call time, so it must already be set when this runs.
                // The ids go out as ints, not in their App form.
                CheckCallEntity result = await httpHelper.PostInvoker<CheckCallEntity>(serverUrl, "/evnevex/live/api/room/report/check/checkIn", new
                {
                    roomId = roomId,
                    checkInId = App.checkInId,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s
                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("CheckCallInfo:" + e.Message, e);
                return null;
            }
        }

        /*
         * 获取rtmp连麦流
         */
        public async Task<MicPushStreamModel> GetMicPushStream(int? micConnectId)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                // A null micConnectId is passed through as null. The caller's role, code and name
                // identify who is asking for the push stream.
                MicPushStreamModel result = await this.httpHelper.PostInvoker<MicPushStreamModel>(this.serverUrl, "/evnevex/live/api/room/get/mic/connect/push/stream", new
                {
                    userRole = App.userRole,
                    roomId = roomId,
                    userCode = App.userCode,
                    userName = App.userName,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s,
                    micConnectId = micConnectId

                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("GetRoomPullStream:" + e.Message, e);
                return null;
            }
        }

        /*
        * 获取直播间的流地址
        */
        public async Task<RoomPullStreamEntity> GetRoomPullStream()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);
                // Sent as a GET, unlike the mic-stream requests around it, which are POSTs. Only
                // the caller's userCode identifies the viewer.
                RoomPullStreamEntity result = await this.httpHelper.GetInvoker<RoomPullStreamEntity>(this.serverUrl, "/evnevex/live/api/room/get/pull/stream", new
                {
                    roomId = roomId,
                    userCode = App.userCode,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s
                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("GetRoomPullStream Error:" + e.Message, e);
                return null;
            }
        }




        /*
         * 获取连麦拉流地址
         */
        public async Task<MicPullStreamModel> GetMicPullStream(string micUserCode)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                // micUserCode picks whose connected stream to pull. App.userRole is sent alongside
                // it as the requester's role.
                MicPullStreamModel result = await this.httpHelper.PostInvoker<MicPullStreamModel>(this.serverUrl, "/evnevex/live/api/room/get/mic/connect/pull/stream", new
                {
                    roomId = roomId,
                    micUserCode = micUserCode,
                    userRole = App.userRole,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s

                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("MicPullStreamModel Error:" + e.Message, e);
                return null;
            }
        }

        /*
         * 获取连麦列表 
         */

        public async Task<MicConnectListModel> GetMicConnectList()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                // Carries only the room, partner and signing fields. The list is scoped entirely
                // by roomId.
                MicConnectListModel result = await this.httpHelper.PostInvoker<MicConnectListModel>(this.serverUrl, "/evnevex/live/api/room/mic/connect/list", new
                {
                    roomId = roomId,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error(" 获取连麦列表:" + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Serializes the question details into a JSON string that travels as one field,
        /// questionInfo. A null questionInfo fails either in serialization or at
        /// questionInfo.typeCode, and in both cases the catch returns null.
        /// </summary>
        public async Task<QuestionRepEntity> CreateQuestionAnswer_Old(int answerTime, string desc, int flagShowAnswer, QuestionDetails questionInfo)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);
                // The question object becomes JSON text before it goes into the payload.
                string json = JsonHelper.ToJson(questionInfo);
                // Every two-backslash sequence in the JSON text collapses to a single backslash.
                // For example, the characters \\n become \n.
                json = json.Replace(@"\\", @"\");
                // limitTime is always sent as 60, independent of the answerTime argument. typeCode
                // is taken straight from the object, outside the JSON string.
                QuestionRepEntity result = await httpHelper.PostInvoker<QuestionRepEntity>(serverUrl, "/evnevex/live/api/questionset/create", new
                {
                    userCode = App.userCode,
                    roomId = roomId,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s,
                    answerTime = answerTime,
                    limitTime = 60,
                    desc = desc,
                    flagShowAnswer = flagShowAnswer,
                    questionInfo = json,
                    typeCode = questionInfo.typeCode
                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("CreateQuestionAnswer:" + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// questionsetCode selects which question set to close. limitTime is sent as 60, the same
        /// fixed value used when a set is created.
        /// </summary>
        public async Task<BaseEntity> FinishQuestionAnswer(string questionsetCode)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                BaseEntity result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/questionset/finish", new
                {
                    userCode = App.userCode,
                    roomId = roomId,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s,
                    limitTime = 60,
                    questionsetCode = questionsetCode
                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("FinishQuestionAnswer:" + e.Message, e);
                return null;
            }
        }

        //返回问题信息
        public async Task<QuestionRepEntity> GetQuestionAnswer(string questionsetCode)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                // Reads one question set back by its code. The response comes in the same
                // QuestionRepEntity shape that creation returns.
                QuestionRepEntity result = await httpHelper.PostInvoker<QuestionRepEntity>(serverUrl, "/evnevex/live/api/questionset/get/questionset", new
                {
                    roomId = roomId,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s,
                    questionsetCode = questionsetCode
                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("UpdateNotice:" + e.Message, e);
                return null;
            }
        }

        //返回问题信息
        public async Task<NewQuestionRepEntity> GetQuestionReport(string questionsetCode)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                // Same request fields as GetQuestionAnswer but a different path, and the response
                // is parsed as NewQuestionRepEntity instead.
                NewQuestionRepEntity result = await httpHelper.PostInvoker<NewQuestionRepEntity>(serverUrl, "/evnevex/live/api/questionset/report", new
                {
                    roomId = roomId,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s,
                    questionsetCode = questionsetCode
                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("UpdateNotice:" + e.Message, e);
                return null;
            }
        }

        /*
         * 更新公告
         */
        public async Task<BaseEntity> UpdateNotice(string noticeTxt)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                // noticeTxt is sent unchanged. A null or empty text is not checked here and goes
                // to the server as given.
                BaseEntity result = await this.httpHelper.PostInvoker<BaseEntity>(this.serverUrl, "/evnevex/live/api/room/update/notice", new
                {
                    roomId = roomId,
                    noticeTxt = noticeTxt,
                    partnerId = partnerId,
                    timeStamp = t,
                    signature = s
                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("UpdateNotice:" + e.Message, e);
                return null;
            }
        }

        /*
         * 获取当前聊天信息(默认:不做用户类型过滤)
         */
        public async Task<RoomChatHis> GetChatHistory()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                // pageSize is always 10. currentUserRole and currentUserCode come from App, and
                // the server receives them with the request.
                RoomChatHis m = await this.httpHelper.PostInvoker<RoomChatHis>(this.serverUrl, "/evnevex/live/api/room/chat/history", new
                {
                    partnerId = partnerId,
                    roomId = roomId,
                    signature = s,
                    timeStamp = t,
                    pageSize = 10,
                    currentUserRole = App.userRole,
                    currentUserCode = App.userCode
                });

                // The whole response is serialized back to JSON for the Info log, so each call
                // writes its full content to the log.
                logger.Info("GetChatHistory:" + JsonHelper.ToJson(m));
                return m;
            }
            catch (Exception e)
            {
                logger.Error("GetChatHistory:" + e.Message, e);
                return null;
            }
        }

        /*
         * 获取黑名单列表
         */
        public async Task<BlackRoomOnlineUser> GetBlackUserList()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                // Scoped by room and by App.userCode. The response is logged in full below, just
                // as in GetChatHistory.
                BlackRoomOnlineUser m = await this.httpHelper.PostInvoker<BlackRoomOnlineUser>(this.serverUrl, "/evnevex/live/api/room/black/list", new
                {
                    partnerId = partnerId,
                    roomId = roomId,
                    signature = s,
                    timeStamp = t,
                    userCode = App.userCode
                });

                logger.Info("GetBlackUserList:" + JsonHelper.ToJson(m));
                return m;
            }
            catch (Exception e)
            {
                logger.Error("GetBlackUserList:" + e.Message, e);
                return null;
            }
        }

        /*
         * 获取直播间在线用户
         */
        public async Task<jaltatro.Entity.Room.RoomOnlineUser> GetOnlineUser()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);
                int partnerId = Convert.ToInt32(App.partnerId);

                // Same fields as the blacklist request. Only the path and the response type
                // differ.
                jaltatro.Entity.Room.RoomOnlineUser m = await this.httpHelper.PostInvoker<jaltatro.Entity.Room.RoomOnlineUser>(this.serverUrl, "/evnevex/live/api/room/online/user/list", new
                {
                    partnerId = partnerId,
                    roomId = roomId,
                    signature = s,
                    timeStamp = t,
                    userCode = App.userCode
                });

                logger.Info("GetOnlineUser:" + JsonHelper.ToJson(m));
                return m;
            }
            catch (Exception e)
            {
                logger.Error("GetOnlineUser:" + e.Message, e);
                return null;
            }
        }


        /**
         * 获取资源列表
         */
        public async Task<CourseResListEntity> GetCourseResList()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                // roomId and partnerId are sent raw, like in StartBroadcast, so a non-numeric App
                // value does not fail on this side before the request.
                CourseResListEntity result = await this.httpHelper.PostInvoker<CourseResListEntity>(this.serverUrl, "/evnevex/live/api/upload/list", new
                {
                    roomId = App.roomId,
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t,
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("GetCourseResList:" + e.Message, e);
                return null;
            }
        }

        /**
         * 添加资源
         */
        public async Task<CourseResEntity> AddCourseRes(string resType, string fileName, string path, string suffix, long fileSize)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);

                // Describes an uploaded file by type, name, path, suffix and size in bytes.
                // courseWareType is always sent as 10, and roomName comes from App.
                CourseResEntity result = await this.httpHelper.PostInvoker<CourseResEntity>(this.serverUrl, "/evnevex/live/api/upload/build", new
                {
                    resType = resType,
                    roomId = App.roomId,
                    roomName = App.roomName,
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t,
                    fileName = fileName,
                    path = path,
                    suffix = suffix,
                    fileSize = fileSize,
                    courseWareType = 10
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("AddCourseRes:" + e.Message, e);
                return null;
            }
        }

        /**
         * 删除资源
         */
        public async Task<BaseEntity> DeleteCourseRes(int id)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);

                // id names the resource to delete. The room fields are sent as in AddCourseRes,
                // minus the file details.
                BaseEntity result = await this.httpHelper.PostInvoker<BaseEntity>(this.serverUrl, "/evnevex/live/api/upload/delete", new
                {
                    roomId = App.roomId,
                    roomName = App.roomName,
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t,
                    id = id
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("AddCourseRes:" + e.Message, e);
                return null;
            }
        }


        /**
         * 添加课件画板
         */
        public async Task<ResCanvasEntity> AddResCanvas(string path, int page, int courseWareId)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);

                logger.Info("添加课件画板 ");
                // Links one board page to a resource through courseWareId and page number. path is
                // passed through unchanged.
                ResCanvasEntity result = await this.httpHelper.PostInvoker<ResCanvasEntity>(this.serverUrl, "/evnevex/live/api/room/drawing/board/insert", new
                {
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t,
                    roomId = App.roomId,
                    path = path,
                    page = page,
                    courseWareId = courseWareId,
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("AddResCanvas:" + e.Message, e);
                return null;
            }
        }



        /**
         * 强制下线
         */
        public async Task<ForceOfflineEntity> ForceOffline(int forceCount)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);
                int roomId = Convert.ToInt32(App.roomId);


                // forceCount is passed through unchanged. Only roomId is converted to int here,
                // while partnerId goes out raw.
                ForceOfflineEntity m = await this.httpHelper.PostInvoker<ForceOfflineEntity>(this.serverUrl, "/evnevex/live/api/room/force/offline", new
                {
                    roomId = roomId,
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t,
                    userCode = App.userCode,
                    forceCount = forceCount
                });

                return m;
            }
            catch (WebException webEx)
            {
                string methodName = "挤人";
                LogWebException(logger, webEx, methodName);
                return null;
            }
            catch (Exception e)
            {
                logger.Error("ForceOffline Error:" + e.Message, e);
                return null;
            }
        }
        /**
          * 更新拉流时间,更新为现在的时间
          * @return
          */
        public async Task<int> updatePushTime()
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);

                int roomId = Convert.ToInt32(App.roomId);


                BaseEntity m = await this.httpHelper.PostInvoker<BaseEntity>(this.serverUrl, "/evnevex/live/api/room/update/push/stream/time", new
                {
                    roomId = roomId,
                    signature = s,
                    partnerId = App.partnerId,
                    timeStamp = t
                });

                // Folds the response into an int: 1 only when a response exists and its code is 1.
                // A null response, any other code such as 2, or an exception all give 0.
                if (m != null)
                {
                    if (m.code == 1)
                    {
                        //成功回调
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }

            }
            catch (Exception e)
            {
                logger.Error("updatePushTime Error:" + e.Message, e);
                return 0;
            }
        }



        /*
  * 获取IM连接密文
  */
        public async Task<jaltatro.Entity.Room.TimUserSigEntity> GetTimUserSig(string partnerId, string uid)
        {
            // partnerId and uid come from the caller, but the signature still uses App.appKey, so
            // the key and the partner need not come from the same place.
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);

                jaltatro.Entity.Room.TimUserSigEntity result = await this.httpHelper.PostInvoker<jaltatro.Entity.Room.TimUserSigEntity>(this.serverUrl, "/evnevex/live/api/message/tencent/get/sig", new
                {
                    userCode = uid,
                    signature = s,
                    partnerId = partnerId,
                    timeStamp = t
                });
                return result;
            }
            catch (WebException webEx)
            {
                string methodName = "GetTimUserSig";
                // The WebException may carry the server's error response. Its body is read so the
                // log shows what the server said, not just the transport message.
                var response = webEx.Response;
                // Placeholder kept when there is no response or no stream, so the log line still
                // has content.
                string errInfo = "【无response内容】";
                if (response != null)
                {
                    var responseStream = response.GetResponseStream();
                    if (responseStream != null)
                    {
                        // Disposing the reader also disposes the response stream it wraps, once
                        // ReadToEnd has the full body.
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            errInfo = reader.ReadToEnd();
                        }
                    }
                }
                if (string.IsNullOrEmpty(methodName))
                {
                    methodName = "网络请求异常：url=" + response?.ResponseUri?.AbsoluteUri + ", " + webEx.Message + "\n" + errInfo;
                }
                else
                {
                    // Builds the log text from the label, the URL, the exception message, a
                    // newline and the body. For example, "GetTimUserSig: url=<uri>, <message>"
                    // followed by the server's error text.
                    methodName += ": url=" + response?.ResponseUri?.AbsoluteUri + ", " + webEx.Message + "\n" + errInfo;
                }
                logger.Error(methodName, webEx);
                // Closes the response after its body has been read and logged. A missing response
                // is skipped by the null-conditional.
                response?.Close();
                return null;
            }
            catch (Exception e)
            {
                logger.Error("RoomAuthentication:" + e.Message, e);
                return null;
            }
        }





        /*
         * 房间在线状态
         */
        public async Task<BaseEntity> TimOnline(string partnerId, string roomId, string uid)
        {
            try
            {
                DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long t = (long)((DateTime.UtcNow - sTime).TotalMilliseconds);
                string s = MD5.GetMd5String(App.appKey + t);

                // Every identifier comes from the arguments. App contributes only appKey, for the
                // signature.
                BaseEntity result = await this.httpHelper.PostInvoker<BaseEntity>(this.serverUrl, "/evnevex/live/api/message/onLine", new
                {
                    userCode = uid,
                    roomId = roomId,
                    signature = s,
                    partnerId = partnerId,
                    timeStamp = t
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("TimOnline:" + e.Message, e);
                return null;
            }
        }

        public async Task<jaltatro.Entity.Room.UserSessionEntity> GetUserSession(string partnerId, string roomId, string uid, int userRole)
        {
            try
            {
                // The timestamp comes from DateTimeUtils.GetTimestamp with local DateTime.Now, not
                // the inline UTC computation above. The signature is still the MD5 of App.appKey
                // plus whatever value it returns.
                long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                string s = MD5.GetMd5String(App.appKey + t);

                // userRole is the int argument, not App.userRole, so the caller chooses the role
                // the session is requested for.
                jaltatro.Entity.Room.UserSessionEntity result = await this.httpHelper.PostInvoker<jaltatro.Entity.Room.UserSessionEntity>(serverUrl, "/evnevex/live/api/message/get/user/session", new
                {
                    userCode = uid,
                    roomId = roomId,
                    signature = s,
                    partnerId = partnerId,
                    timeStamp = t,
                    userRole = userRole
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("GetUserSession:" + e.Message, e);
                return null;
            }
        }

        /*
         * 教师上线
         */
        public async Task<BaseEntity> ConfirmUserOnline(string partnerId, string roomId, string uid)
        {
            try
            {
                long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                string s = MD5.GetMd5String(App.appKey + t);

                // Same signing and argument-supplied identifiers as TimOnline, posted to the
                // room's confirm-online path.
                BaseEntity result = await this.httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/room/confirm/online", new
                {
                    userCode = uid,
                    roomId = roomId,
                    signature = s,
                    partnerId = partnerId,
                    timeStamp = t
                });
                return result;
            }
            catch (Exception e)
            {
                logger.Error("ConfirmUserOnline:" + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// 获取聊天室消息序列号
        /// </summary>
        public async Task<long> GetMessageSequenct(string partnerId, string roomId)
        {
            try
            {
                long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                string s = MD5.GetMd5String(App.appKey + t);

                jaltatro.Entity.Room.GetMessageSequenceEntity result = await this.httpHelper.PostInvoker<jaltatro.Entity.Room.GetMessageSequenceEntity>(serverUrl, "/evnevex/live/api/message/get/messageSequence", new
                {
                    roomId = roomId,
                    signature = s,
                    partnerId = partnerId,
                    timeStamp = t
                });

                // -1 means failure here. A success with data "128" returns 128. An empty data or a
                // false success returns -1, and non-numeric data or a null result throws, which
                // the catch also turns into -1.
                if (result.success)
                {
                    if (!string.IsNullOrEmpty(result.data))
                    {
                        return Convert.ToInt64(result.data);
                    }
                    else
                    {
                        logger.Error("GetMessageSequenct Failed: messageSequence is empty");
                        return -1;
                    }
                }
                else
                {
                    logger.Error("GetMessageSequenct Failed:" + result.bizCode);
                    return -1;
                }
            }
            catch (Exception e)
            {
                logger.Error("GetMessageSequenct Error:" + e.Message, e);
                return -1;
            }
        }

        /// <summary>
        /// 获取当前连麦学生房间转推流地址
        /// </summary>
        public async Task<string> GetMicRetweetUrl(string partnerId, string roomId, string speakerUserCode)
        {
            try
            {
                long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                string s = MD5.GetMd5String(App.appKey + t);

                jaltatro.Entity.Room.GetMicRetweetEntity result = await this.httpHelper.PostInvoker<jaltatro.Entity.Room.GetMicRetweetEntity>(serverUrl, "/evnevex/live/api/room/get/mic/retweet/url", new
                {
                    roomId = roomId,
                    speakerUserCode = speakerUserCode,
                    signature = s,
                    partnerId = partnerId,
                    timeStamp = t
                });

                // Both success and a non-null data are required before mic is read. If result
                // itself is null, the condition throws and the catch returns null.
                if (result.success && result.data != null)
                {
                    logger.Info("GetMicRetweetUrl Success:" + result.data.mic);
                    // The returned URL is whatever mic holds and is not checked, so it can still
                    // be null or empty.
                    return result.data.mic;
                }
                else
                {
                    logger.Error("GetMicRetweetUrl Failed:" + result.bizCode);
                    return null;
                }
            }
            catch (Exception e)
            {
                logger.Error("GetMicRetweetUrl Error:" + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// 房间熔断
        /// </summary>
        public async Task<bool> RoomFusing(string partnerId, string roomId)
        {
            try
            {
                long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                string s = MD5.GetMd5String(App.appKey + t);

                BaseEntity result = await this.httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/room/fuse", new
                {
                    roomId = roomId,
                    signature = s,
                    partnerId = partnerId,
                    timeStamp = t
                });

                // Collapses the response to a bool: true only when success is set. A false success
                // or any exception gives false.
                if (result.success)
                {
                    logger.Error("RoomFusing Success");
                    return true;
                }
                else
                {
                    logger.Error("RoomFusing Failed:" + result.bizCode);
                    return false;
                }
            }
            catch (Exception e)
            {
                logger.Error("RoomFusing Error:" + e.Message, e);
                return false;
            }
        }

        /*
        * 获取直播间在线用户 (按权重排序，身份分页查询)
        */
        public async Task<jaltatro.Entity.Room.RoomOnlineUserV2> GetOnlineUserV2(string partnerId, string roomId, string userName = "")
        {
            try
            {
                long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                string s = MD5.GetMd5String(App.appKey + t);

                // The userName filter defaults to an empty string and is sent as given. Unlike
                // GetOnlineUser, no userCode is sent.
                jaltatro.Entity.Room.RoomOnlineUserV2 result = await this.httpHelper.PostInvoker<jaltatro.Entity.Room.RoomOnlineUserV2>(this.serverUrl, "/evnevex/live/api/room/online/user/list/V2", new
                {
                    partnerId = partnerId,
                    roomId = roomId,
                    signature = s,
                    timeStamp = t,
                    userName = userName
                });

                return result;
            }
            catch (Exception e)
            {
                logger.Error("GetOnlineUserV2:" + e.Message, e);
                return null;
            }
        }
        /*
         * 获取在线直播间Logo Info
         */
        public async Task<jaltatro.Entity.Room.SettingLogoEntity> GetSettingLogo(string partnerId, string joinCode)
        {
            try
            {
                long t = DateTimeUtils.GetTimestamp(DateTime.Now);
                string s = MD5.GetMd5String(App.appKey + t);

                // Sent as a GET. The joinCode argument is passed explicitly, apart from the one
                // registered in the constructor.
                jaltatro.Entity.Room.SettingLogoEntity result = await httpHelper.GetInvoker<jaltatro.Entity.Room.SettingLogoEntity>(this.serverUrl, "/evnevex/live/api/setting/user/get/code", new
                {
                    partnerId = partnerId,
                    joinCode = joinCode,
                    signature = s,
                    timeStamp = t
                });
                return result;
            }
            catch (WebException webEx)
            {
                string methodName = "GetSettingLogo Error";
                LogWebException(logger, webEx, methodName);
                return null;
            }
            catch (Exception e)
            {
                logger.Error("GetSettingLogo Error:" + e.Message, e);
                return null;
            }
        }

    }
}
