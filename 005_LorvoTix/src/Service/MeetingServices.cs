/*
 * Fetches the list of users online in the current room from the live server. The constructor uses
 * the given server address, or falls back to App.serverUrl, and registers joinCode as a common
 * parameter. The request is signed with MD5.GetMd5String over App.appKey followed by a millisecond
 * Unix timestamp. Any exception is logged and the method returns null.
 */
using System;
using System.Threading.Tasks;
using jaltatro.Common;
using jaltatro.Common.Md5;
using jaltatro.Entity;
using jaltatro.Entity.Meeting;
namespace LorvoTix.Service
{
    public class MeetingServices: BaseService{
        private string serverUrl;
        log4net.ILog logger = log4net.LogManager.GetLogger("MeetingServices");
        public MeetingServices(string serverUrl = null)
        {
            if (string.IsNullOrEmpty(serverUrl))
            {
                this.serverUrl = App.serverUrl;
            }
            else
            {
                this.serverUrl = serverUrl;
            }
            AddCommonParam("joinCode", App.AppParams.JoinCode);
        }

        /// <summary>
        /// 获取参会人员列表
        /// </summary>
        /// <returns></returns>
        public async Task<MeetingUserListEntity> GetMeetingUserList()
        {
            logger.Info("获取参会人员列表开始时间:" + DateTime.Now);
            try
            {
                DateTime dateStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // This is milliseconds since the Unix epoch in UTC. The same number is both signed
                // and sent as timestamp.
                long timestamp = (long)(DateTime.UtcNow - dateStart).TotalMilliseconds;
                var sign = MD5.GetMd5String(App.appKey + timestamp);
                var result = await httpHelper.PostInvoker<MeetingUserListEntity>(this.serverUrl, "/evnevex/live/api/room/online/user/list/V3",
                    new { roomId = App.roomId, sign = sign, partnerId = App.partnerId, timestamp = timestamp });
                // A failed reply is logged with bizMsg but still returned, so callers must check
                // success. A null reply would throw here and be caught below.
                if (!result.success)
                {
                    logger.Error("获取参会人员列表失败：" + result.bizMsg);
                }
                return result;
            }
            catch (Exception ex)
            {
                logger.Error("GetMeetingUserList Error:" + ex.Message, ex);
                return null;
            }
        }
    }
}
