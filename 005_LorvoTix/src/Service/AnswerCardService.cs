/*
 * Calls the exercise endpoints of the live server under /evnevex/live/api/exercise. Each method
 * takes a timestamp and signs it with MD5.GetMd5String over App.appKey followed by that timestamp.
 * It then posts an anonymous object carrying both values through the inherited httpHelper. The
 * constructor fixes the server address and registers joinCode as a common parameter, so every
 * request from an instance carries it. No exception escapes: each is logged and turned into null,
 * false or an empty entity, depending on the method.
 */
using System;
using System.Threading.Tasks;
using jaltatro.Common;
using jaltatro.Common.Md5;
using jaltatro.Entity;
using jaltatro.Entity.AnswerCard;

namespace LorvoTix.Service
{
   public class AnswerCardService: BaseService
    {
        /// <summary>
        /// This is the base address for every PostInvoker call made by this instance. It is set
        /// once in the constructor.
        /// </summary>
        private string serverUrl;
        log4net.ILog logger = log4net.LogManager.GetLogger("AnswerCardService");
        public AnswerCardService(string serverUrl = null)
        {
            // A null or empty argument falls back to App.serverUrl, so a parameterless
            // construction uses the app's default server.
            if (string.IsNullOrEmpty(serverUrl))
            {
                this.serverUrl = App.serverUrl;
            }
            else
            {
                this.serverUrl = serverUrl;
            }
            // AddCommonParam ignores an empty JoinCode, and in that case requests are sent without
            // joinCode.
            AddCommonParam("joinCode", App.AppParams.JoinCode);
        }

        /// <summary>
        /// 查询作业列表
        /// </summary>
        /// <returns></returns>
        public async Task<ExerciseListEntity> GetExerciseList()
        {
            // Every method logs its start with DateTime.Now appended to the message text.
            logger.Info("查询作业列表:" + DateTime.Now);
            try
            {
                // The sign and the timestamp come from the same value, and both go in the body, so
                // the two fields sent always match.
                var timestamp = DateTimeUtils.GetTimestamp (DateTime.Now);
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                // The list is requested for App.userCode and App.roomId. The reply is returned
                // without checking success, so callers must inspect it themselves.
                var result = await httpHelper.PostInvoker<ExerciseListEntity>(serverUrl, "/evnevex/live/api/exercise/teacher/mylist",
                    new { userCode=App.userCode, roomId = App.roomId, sign = sign, partnerId = App.partnerId, timestamp = timestamp });
                return result;
            }
            catch (Exception ex)
            {
                logger.Error("GetExerciseList Error:" + ex.Message, ex);
                // Any exception thrown by the signing or the post becomes null, so callers must
                // check for null.
                return null;
            }
        }
        /// <summary>
        /// 查询某学生做题的题目列表
        /// </summary>
        /// <returns></returns>
        public async Task<BaseEntity> GetStudentQuestion(string testId)
        {
            // StudentName from App.AppParams is used only in the log text. It is not sent to the
            // server.
            logger.Info(string.Format("查询{0}做题的题目列表", App.AppParams.StudentName) + DateTime.Now);
            try
            {
                // This computes milliseconds since the Unix epoch in UTC inline, instead of
                // calling DateTimeUtils. For example, 1.5 seconds after the epoch gives 1500.
                DateTime dateStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long timestamp = (long)(DateTime.UtcNow - dateStart).TotalMilliseconds;
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                var result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/exercise/student/exercise",
                    new { testId = testId, sign = sign, partnerId = App.partnerId, timestamp = timestamp });
                return null;
            }
            catch (Exception ex)
            {
                logger.Error("GetStudentQuestion Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 创建作业
        /// </summary>
        /// <param name="resName"></param>
        /// <returns></returns>
        public async Task<CreateExerciseResEntity> CreateExercise(string resName)
        {
            logger.Info("创建作业" + DateTime.Now);
            try
            {
                DateTime dateStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long timestamp = (long)(DateTime.UtcNow - dateStart).TotalMilliseconds;
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                var result = new CreateExerciseResEntity();
                result = await httpHelper.PostInvoker<CreateExerciseResEntity>(serverUrl, "/evnevex/live/api/exercise/create",
                    new { testName = resName, createCode = App.userCode, roomId = App.roomId, sign = sign, partnerId = App.partnerId, timestamp = timestamp });
                return result;
            }
            catch (Exception ex)
            {
                logger.Error("CreateExercise Error:" + ex.Message, ex);
                // Unlike the other methods here, a failure returns an empty entity instead of
                // null. Callers get a non-null object whose fields hold default values.
                return new CreateExerciseResEntity();
            }
        }

        /// <summary>
        /// 保存测验题目
        /// </summary>
        /// <returns></returns>
        public async Task<SaveQuestionReturnEntity> SaveQuestionList(QuestionEditInfoEntity questionEditInfoEntity)
        {
            logger.Info("创建作业" + DateTime.Now);
            try
            {
                var timestamp = DateTimeUtils.GetTimestamp(DateTime.Now);
                // The whole edit entity is serialized to one JSON string and sent as the single
                // field questionStr, not as separate fields.
                var questionStr = JsonHelper.ToJson(questionEditInfoEntity);
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                var result = await httpHelper.PostInvoker<SaveQuestionReturnEntity>(serverUrl, "/evnevex/live/api/exercise/question/saveQuestionList",
                    new { questionStr = questionStr, updateCode = App.userCode, roomId = App.roomId, sign = sign, partnerId = App.partnerId, timestamp = timestamp });
                // Only a successful reply reaches the caller. A reply marked unsuccessful is
                // logged with msg and becomes null. If PostInvoker returned null, reading success
                // would throw, and the catch below would also return null.
                if (result.success)
                {
                    return result;
                }
                else
                {
                    logger.Error("SaveQuestionList Failed:" + result.msg);
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("SaveQuestionList Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 发布接口之前check
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ExerciseCheck(string testId)
        {
            // The check reports success through a bool only. The reply itself is discarded.
            logger.Info("调用发布接口之前check题目是否出成功" + DateTime.Now);
            try
            {
                var timestamp = DateTimeUtils.GetTimestamp(DateTime.Now);
                var sign = MD5.GetMd5String(App.appKey + timestamp);

                // The body carries testId with updateCode and roomId, the same fields that
                // ExercisePublish sends.
                var result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/exercise/exercise/check",
                    new { testId = testId, updateCode = App.userCode, roomId = App.roomId, sign = sign, partnerId = App.partnerId, timestamp = timestamp });
                if (result.success)
                {
                    return true;
                }
                else
                {
                    // Failure here logs bizMsg, whereas SaveQuestionList and
                    // GetExerciseQuestionList log msg.
                    logger.Error("ExerciseCheck Failed:" + result.bizMsg);
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("ExerciseCheck Error:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Publishes the test named by testId and returns the raw reply without checking success.
        /// Null comes back only when an exception is thrown.
        /// </summary>
        public async Task<BaseEntity> ExercisePublish(string testId)
        {
            logger.Info("发布测验接口" + DateTime.Now);
            try
            {
                var timestamp = DateTimeUtils.GetTimestamp(DateTime.Now);
                var sign = MD5.GetMd5String(App.appKey + timestamp);

                var result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/exercise/exercise/publish",
                    new { testId = testId, updateCode = App.userCode, roomId = App.roomId, sign = sign, partnerId = App.partnerId, timestamp = timestamp });

                return result;
            }
            catch (Exception ex)
            {
                logger.Error("ExercisePublish Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 查询某测验的题目列表
        /// </summary>
        /// <param name="testCode"></param>
        /// <returns></returns>
        public async Task<ExerciseQuestionListResponseEntity> GetExerciseQuestionList(string testCode)
        {
            logger.Info("查询某测验的题目列表" + DateTime.Now);
            try
            {
                var timestamp = DateTimeUtils.GetTimestamp(DateTime.Now);
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                // The testCode parameter is sent under the field name testId.
                var result = await httpHelper.PostInvoker<ExerciseQuestionListResponseEntity>(serverUrl, "/evnevex/live/api/exercise/questionList",
                    new { testId = testCode, updateCode = App.userCode, roomId = App.roomId, sign = sign, partnerId = App.partnerId, timestamp = timestamp });
                if (result.success)
                {
                    // Only a successful reply is returned. An unsuccessful one is logged with msg
                    // and becomes null.
                    return result;
                }
                else
                {
                    logger.Error("GetExerciseQuestionList Failed:" + result.msg);
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetExerciseQuestionList Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 查询某测验的题目列表
        /// </summary>
        /// <param name="testCode"></param>
        /// <returns></returns>
        public async Task<ChapterResponseEntity> GetExerciseQuestions(string testCode)
        {
            logger.Info("查询某测验的题目列表" + DateTime.Now);
            try
            {
                var timestamp = DateTimeUtils.GetTimestamp(DateTime.Now);
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                // This sends the same body as GetExerciseQuestionList but posts it to /questions
                // and parses the reply as ChapterResponseEntity. Its log messages reuse the
                // GetExerciseQuestionList name.
                var result = await httpHelper.PostInvoker<ChapterResponseEntity>(serverUrl, "/evnevex/live/api/exercise/questions",
                    new { testId = testCode, updateCode = App.userCode, roomId = App.roomId, sign = sign, partnerId = App.partnerId, timestamp = timestamp });
                if (result.success)
                {
                    return result;
                }
                else
                {
                    logger.Error("GetExerciseQuestionList Failed:" + result.msg);
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetExerciseQuestionList Error:" + ex.Message, ex);
                return null;
            }
        }
        /// <summary>
        /// 查询题目列表
        /// </summary>
        /// <returns></returns>
        public async Task<BaseEntity> GetQuestiontypeList()
        {
            logger.Info("查询题目列表" + DateTime.Now);
            try
            {
                DateTime dateStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long timestamp = (long)(DateTime.UtcNow - dateStart).TotalMilliseconds;
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                var result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/exercise/question/questiontype/list",
                    new { sign = sign, partnerId = App.partnerId, timestamp = timestamp });
                return null;
            }
            catch (Exception ex)
            {
                logger.Error("GetQuestiontypeList Error:" + ex.Message, ex);
                return null;
            }
        }


        /// <summary>
        /// 删除某一题目
        /// </summary>
        /// <returns></returns>
        public async Task<bool> QuestionDelete(int testId, string questionCode)
        {
            logger.Info("查询题目列表" + DateTime.Now);
            try
            {
                var timestamp = DateTimeUtils.GetTimestamp(DateTime.Now);
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                // Here testId is an int, while the check, publish and status calls take it as a
                // string.
                var result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/exercise/question/delete",
                    new
                    {
                        testId = testId, questionCode = questionCode, updateCode = App.userCode,
                        roomId = App.roomId, sign = sign, partnerId = App.partnerId, timestamp = timestamp
                    });
                // An unsuccessful reply is not logged; only exceptions are.
                if (result.success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("QuestionDelete Error:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 更新测验状态
        ///关闭答题或者清空题目用到
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateStatus(string testId, int status)
        {
            logger.Info("查询题目列表" + DateTime.Now);
            try
            {
                var timestamp = DateTimeUtils.GetTimestamp(DateTime.Now);
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                // Only testId and status are sent with the signature, without updateCode or
                // roomId.
                var result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/exercise/update/status",
                    new { testId = testId, status = status,
                         sign = sign, partnerId = App.partnerId, timestamp = timestamp
                    });
                // Both a rejected reply and an exception give false, so callers cannot tell them
                // apart.
                if (result.success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("UpdateStatus Error:" + ex.Message, ex);
                return false;
            }
        }


        /// <summary>
        /// 修改测验考名称
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateExercise(string testCode,string testName)
        {
            logger.Info("修改测验名" + DateTime.Now);
            try
            {
                var timestamp = DateTimeUtils.GetTimestamp(DateTime.Now);
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                // The test is identified by testCode rather than testId, and only the new name is
                // sent with the signature.
                var result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/exercise/update/exercise",
                    new
                    {
                        testCode = testCode,
                        testName = testName,
                        sign = sign,
                        partnerId = App.partnerId,
                        timestamp = timestamp
                    });
                if (result.success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("UpdateExercise Error:" + ex.Message, ex);
                return false;
            }

        }

        /// <summary>
        /// 某测验信息（包含状态分类）－学生列表
        /// </summary>
        /// <returns></returns>
        public async Task<ExerciseStudentEntity> GetExerciseStudents(string testId, int status, int pageNo,int pageSize)
        {
            logger.Info(string.Format("查询{0}列表", App.AppParams.StudentName) + DateTime.Now);
            try
            {
                DateTime dateStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long timestamp = (long)(DateTime.UtcNow - dateStart).TotalMilliseconds;
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                // A status of 20 is sent as null, and any other value is sent unchanged. For
                // example, status 20 gives status = null, and status 1 gives status = 1.
                int? studentStatus = null;
                if (20 != status)
                {
                    studentStatus = status;
                }

                // The pageNo and pageSize values are forwarded as given, with no range check here.
                // The reply is returned without checking success.
                var result = await httpHelper.PostInvoker<ExerciseStudentEntity>(serverUrl, "/evnevex/live/api/exercise/exercise/students",
                    new
                    {
                        testId = testId,
                        status = studentStatus,
                        roomId = App.roomId,
                        sign = sign,
                        partnerId = App.partnerId,
                        timestamp = timestamp,
                        pageNo = pageNo,
                        pageSize = pageSize
                    });
                return result;
            }
            catch (Exception ex)
            {
                logger.Error("ExerciseStudents Error:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 删除测验
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DeleteExercise(int testId)
        {
            logger.Info("删除作业：" + DateTime.Now);
            try
            {
                var timestamp = DateTimeUtils.GetTimestamp(DateTime.Now);
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                // The delete request sends userCode together with testId. False covers both a
                // rejected reply and an exception.
                var result = await httpHelper.PostInvoker<BaseEntity>(serverUrl, "/evnevex/live/api/exercise/delete",
                    new
                    {
                        userCode = App.userCode,
                        testId = testId,
                        sign = sign,
                        partnerId = App.partnerId,
                        timestamp = timestamp
                    });
                if (result.success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                logger.Error("DeleteExercise Error:" + ex.Message, ex);
                return false;
            }
        }
    }
}
