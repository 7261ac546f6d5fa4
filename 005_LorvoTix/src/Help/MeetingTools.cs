/*
 * Keeps a local, thread-shared list of the other meeting participants in step with the server:
 * TimerGetMeetingUserList loads once and then reloads every 30 seconds, and each load merges the
 * remote list into MeetingUserList under a static lock. The merge runs in two phases: under the
 * lock it swaps entity references, collects newcomers and drops users the server no longer
 * reports; then on the dispatcher's thread it copies display fields, appends newcomers, re-sorts
 * by name and raises OnMeetingUserListChanged. The query methods read the same list under the same
 * lock, so paging, search and counts see whatever the last merge or sort left.
 */
using jaltatro.Common;
using jaltatro.Entity.Meeting;
using LorvoTix.Service;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Threading;

namespace LorvoTix.Help
{
    public class MeetingTools
    {
        private ILog logger = log4net.LogManager.GetLogger("MeetingTools");
        private Timer reloadUserListTimer = new Timer();

        /// <summary>
        /// Size of the last successful remote list, which includes the current user, unlike
        /// MeetingUserList.
        /// </summary>
        public int AllMeetingUserCount { get; set; }
        /// <summary>
        /// Value is in seconds; it is converted to milliseconds when the timer is set up.
        /// </summary>
        private int reloadIntervalSecond = 30; //默认30秒

        MeetingServices mettingServices = new MeetingServices(null);
        private List<MeetingOnlineUserVo> MeetingUserList = new List<MeetingOnlineUserVo>();

        /// <summary>
        /// Static, so every MeetingTools instance shares this one lock even though each has its own
        /// list.
        /// </summary>
        private static object UserListLocker = new object();
        /// <summary>
        /// Thread for the second merge phase: VO display fields are written and
        /// OnMeetingUserListChanged is raised there.
        /// </summary>
        private Dispatcher dispatcher;

        public MeetingTools(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public delegate void OnMeetingUserListChangedHandler(List<MeetingOnlineUserVo> lstNewUserVo);
        /// <summary>
        /// Receives only the users added by the latest merge, or null when none were added; updated
        /// and removed users are not passed.
        /// </summary>
        public event OnMeetingUserListChangedHandler OnMeetingUserListChanged;

        /// <summary>
        /// 进来先调用服务器接口加载参会人员列表，然后定时更新列表
        /// </summary>
        public void TimerGetMeetingUserList()
        {
            try
            {
                // LoadRemoteUserList is async void and is not awaited, so the timer starts while
                // the first load may still be running.
                LoadRemoteUserList();
                reloadUserListTimer.Interval = reloadIntervalSecond * 1000;
                // Each call adds another Elapsed handler, so calling this method twice makes every
                // tick load twice; call it once per instance.
                reloadUserListTimer.Elapsed += new ElapsedEventHandler(ReloadUserListTimerTick);
                reloadUserListTimer.AutoReset = true;//重复激活
                reloadUserListTimer.Enabled = true;
                reloadUserListTimer.Start();
            }
            catch (Exception ex)
            {
                logger.Error("TimerGetMeetingUserList Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the merge takes
        /// the lock and hands VO updates to the dispatcher.
        /// </summary>
        private void ReloadUserListTimerTick(Object sender, EventArgs e)
        {
            LoadRemoteUserList();//定时更新
        }

        /// <summary>
        /// Callers cannot await this method; any failure, including one after an await, ends in the
        /// catch below and is only logged.
        /// </summary>
        public async void LoadRemoteUserList()
        {
            try
            {
                // A null result or success == false logs a failure and leaves the local list
                // untouched.
                MeetingUserListEntity userListEntity = await mettingServices.GetMeetingUserList();
                if (userListEntity != null && userListEntity.success)
                {
                    if (userListEntity.data != null)
                    {
                        List<MeetingUserEntity> lstUserRemote = userListEntity.data.userList;
                        if (lstUserRemote != null && lstUserRemote.Count >= 0)
                        {
                            //获取到总人数
                            AllMeetingUserCount = lstUserRemote.Count;

                            List<MeetingOnlineUserVo> lstUpdateUser = new List<MeetingOnlineUserVo>();
                            List<MeetingUserEntity> lstNewUser = new List<MeetingUserEntity>();

                            lock (UserListLocker)
                            {
                                //更新已存在的用户信息，以及拿到不存在的用户
                                foreach (MeetingUserEntity userEntity in lstUserRemote)
                                {
                                    // The current user is skipped here, so they never enter
                                    // MeetingUserList.
                                    if (userEntity.userCode == App.userCode)
                                    {
                                        continue;//排除自己
                                    }
                                    MeetingOnlineUserVo existedUserVo = MeetingUserList.Find(u => u.UserCode == userEntity.userCode);
                                    if (existedUserVo != null)
                                    {
                                        // Only the entity reference is swapped under the lock; its
                                        // fields are copied later on the dispatcher, and the
                                        // existing VO object keeps its Index.
                                        existedUserVo.UserEntity = userEntity;
                                        lstUpdateUser.Add(existedUserVo);
                                    }
                                    else
                                    {
                                        lstNewUser.Add(userEntity);
                                    }
                                }

                                //判断下线
                                int removeCount = MeetingUserList.RemoveAll(userVo =>
                                {
                                    int count = lstUserRemote.Count(u => u.userCode == userVo.UserCode);
                                    if (count == 0)//不存在
                                    {
                                        return true;
                                    }
                                    return false;
                                });
                                if (removeCount > 0)
                                {
                                    logger.Info(string.Format("刷新用户源：下线{0}人", removeCount));
                                }
                            }
                            // Between releasing the lock and this delegate running, another
                            // refresh can change MeetingUserList, which is why newcomers are
                            // checked again below.
                            await dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (lstUpdateUser != null && lstUpdateUser.Count > 0)
                                {
                                    foreach (MeetingOnlineUserVo userVo in lstUpdateUser)
                                    {
                                        userVo.UserName = userVo.UserEntity.userName;
                                        userVo.DeviceType = userVo.UserEntity.deviceType;
                                        userVo.UserRole = userVo.UserEntity.userRole;
                                        // An empty or missing path clears the screenshot rather
                                        // than keeping the previous one.
                                        if (!string.IsNullOrEmpty(userVo.UserEntity.screenshotUrl))//获取图片
                                        {
                                            userVo.ScreenshotUrl = GetFullImageUrl(userVo.UserEntity.screenshotUrl);
                                        }
                                        else
                                        {
                                            userVo.ScreenshotUrl = null;
                                        }
                                        userVo.EnterTime = userVo.UserEntity.msgTime;
                                    }
                                }

                                List<MeetingOnlineUserVo> lstNewUserVoList = null;
                                if (lstNewUser != null && lstNewUser.Count > 0)
                                {
                                    lstNewUserVoList = new List<MeetingOnlineUserVo>();
                                    lock (UserListLocker)
                                    {
                                        // Provisional numbering continues after the current count:
                                        // with 3 entries, newcomers get Index 4, 5 and so on,
                                        // until the re-sort below renumbers everyone.
                                        int nextIndex = MeetingUserList.Count;
                                        foreach (MeetingUserEntity newUserEntity in lstNewUser)
                                        {
                                            // Two overlapping refreshes can queue the same user;
                                            // this check keeps one VO per user code.
                                            if (MeetingUserList.Exists(u => u.UserCode == newUserEntity.userCode))
                                            {
                                                continue;//已由其他刷新加入
                                            }
                                            MeetingOnlineUserVo userVo = new MeetingOnlineUserVo()
                                            {
                                                UserEntity = newUserEntity,
                                                Index = ++nextIndex
                                            };
                                            userVo.UserName = userVo.UserEntity.userName;
                                            userVo.DeviceType = userVo.UserEntity.deviceType;
                                            userVo.UserRole = userVo.UserEntity.userRole;
                                            // Only null is tested here, so an empty path produces
                                            // an empty ScreenshotUrl through GetFullImageUrl
                                            // rather than null.
                                            if (userVo.UserEntity.screenshotUrl != null) //获取图片
                                            {
                                                userVo.ScreenshotUrl = GetFullImageUrl(userVo.UserEntity.screenshotUrl);
                                            }
                                            else
                                            {
                                                userVo.ScreenshotUrl = null;
                                            }
                                            userVo.EnterTime = userVo.UserEntity.msgTime;
                                            MeetingUserList.Add(userVo);
                                            lstNewUserVoList.Add(userVo);
                                        }
                                    }
                                }

                                // Called for its side effect: sorts MeetingUserList by UserName
                                // ascending and renumbers Index from 1; the returned list is
                                // ignored.
                                QueryMeetingUserList(0, "userName", ""); // 默认按照名称排序

                                if (OnMeetingUserListChanged != null)
                                {
                                    // Raised even when nothing was added, with a null argument in
                                    // that case.
                                    OnMeetingUserListChanged(lstNewUserVoList);
                                }
                            }));
                        }
                    }
                }
                else
                {
                    logger.Info("获取参会人员列表失败");
                }
            }
            catch (Exception ex)
            {
                logger.Error("LoadRemoteUserList Error:" + ex.Message, ex);
            }
        }

        public string GetFullImageUrl(string subUrl)
        {
            if (string.IsNullOrEmpty(subUrl))
            {
                return "";
            }
            if (subUrl.StartsWith("http://") || subUrl.StartsWith("https://"))
            {
                return subUrl;
            }
            // The leading slash is added first so the prefix test and both joins work on one form.
            if (!subUrl.StartsWith(@"/")) subUrl = @"/" + subUrl;
            if (subUrl.StartsWith(Const.DOWNLOAD_FILE))
            {
                return App.serverUrl + subUrl;
            }
            return App.serverUrl + Const.DOWNLOAD_FILE + subUrl;
        }

        /// <summary>
        /// 公告牌接口调用
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public List<MeetingOnlineUserVo> GetMeetingUserGonggeList(int start, int end,int count)
        {
            // Returns a page [start, end) of the list, padded from the front up to count items
            // when the list holds more than count. Example: 10 users, start 8, end 12, count 4:
            // realEnd is 10, items 8 and 9 are taken, then items 0 and 1 fill the page.
            List<MeetingOnlineUserVo> lstUserVo = new List<MeetingOnlineUserVo>();
            try
            {
                lock (UserListLocker)
                {
                    if (MeetingUserList != null && MeetingUserList.Count > 0)
                    {
                        // When end lies inside the list it is an exclusive bound; otherwise the
                        // slice runs to the end of the list.
                        int realEnd = end <= MeetingUserList.Count - 1 ? end : MeetingUserList.Count;
                        for (int i = start; i < realEnd; i++)
                        {
                            lstUserVo.Add(MeetingUserList[i]);
                        }

                        int count2 = lstUserVo.Count;

                        // No padding when the whole list fits within count, so a short list yields
                        // a short page.
                        if (MeetingUserList.Count > count && count2 <= count)
                        {
                            for (int i = 0; i < (count - count2); i++)
                            {
                                lstUserVo.Add(MeetingUserList[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An out-of-range start throws inside the loop; the error is logged and the items
                // gathered so far are returned.
                logger.Error("GetMeetingUserGonggeList Error:" + ex.Message, ex);
            }

            return lstUserVo;
        }

        /// <summary>
        /// Replaces the shared list with a sorted copy, renumbers it and returns the users whose
        /// name contains userName; an empty userName returns everyone.
        /// </summary>
        public List<MeetingOnlineUserVo> QueryMeetingUserList(int sortType, string sortName, string userName)
        {
            List <MeetingOnlineUserVo> findList = new List<MeetingOnlineUserVo>();
            try
            {
                lock (UserListLocker)
                {
                    if (MeetingUserList == null || MeetingUserList.Count == 0) return findList;

                    // sortType below 1 sorts ascending, anything else descending; sortName
                    // "msgTime" sorts by EnterTime, any other value by UserName.
                    if (sortType < 1)
                    {
                        if ("msgTime".Equals(sortName))
                        {
                            // OrderBy is stable, so users with equal keys keep their previous
                            // relative order.
                            MeetingUserList = MeetingUserList.OrderBy(item => item.EnterTime).ToList();
                        }
                        else
                        {
                            MeetingUserList = MeetingUserList.OrderBy(item => item.UserName).ToList();
                        }
                    }
                    else
                    {
                        if ("msgTime".Equals(sortName))
                        {
                            MeetingUserList = MeetingUserList.OrderByDescending(item => item.EnterTime).ToList();
                        }
                        else
                        {
                            MeetingUserList = MeetingUserList.OrderByDescending(item => item.UserName).ToList();
                        }
                    }

                    for (int i = 0; i < MeetingUserList.Count; i++)
                    {
                        // Index is 1-based and follows the latest sort, so each sort changes it
                        // for every holder of these VOs.
                        MeetingUserList[i].Index = i + 1;
                    }
                    findList = MeetingUserList.FindAll(user =>
                    {
                        if (string.IsNullOrEmpty(userName)) return true;
                        // Case-sensitive substring match; with a non-empty filter, a user whose
                        // UserName is null makes this throw, which is logged and gives an empty
                        // result while the new sort stays in place.
                        if (user.UserName.IndexOf(userName) >= 0)
                        {
                            return true;
                        }
                        return false;
                    });//模糊匹配

                    if (findList == null || findList.Count == 0)
                    {
                        return findList;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("QueryMeetingUserList Error:" + ex.Message, ex);
            }
            return findList;
        }
        /// <summary>
        /// 查询所有在线用户列表
        /// </summary>
        /// <returns></returns>
        public List<MeetingOnlineUserVo> GetAllMeetingUserList()
        {
            // Returns a new list holding the same VO objects, so callers can iterate it without
            // the lock while merges continue; changes to the VOs themselves are still shared.
            List<MeetingOnlineUserVo> findList = new List<MeetingOnlineUserVo>();
            try
            {
                lock (UserListLocker)
                {
                    if (MeetingUserList != null)
                    {
                        foreach (MeetingOnlineUserVo user in MeetingUserList)
                        {
                            findList.Add(user);
                        }                   
                    }               
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetAllMeetingUserList Error:" + ex.Message, ex);
            }
            return findList;
        }

        /// <summary>
        /// Counts only other participants in the local list, so it can differ from
        /// AllMeetingUserCount by the current user and by newcomers not yet added.
        /// </summary>
        public int GetMeetingUserListCount()
        {
            if (MeetingUserList == null)
                return 0;
            int count = 0;
            lock (UserListLocker)
            {
                count = MeetingUserList.Count;
            }
            return count;
        }

        /// <summary>
        /// Removes the first entry with the given code; returns true whether or not one was found,
        /// and false only when an exception is caught.
        /// </summary>
        public bool RemoveMeetingOnlineUser(string userCode)
        {
            try
            {
                lock (UserListLocker)
                {
                    if (MeetingUserList != null)
                    {
                        //查找当前用户
                        int index = MeetingUserList.FindIndex(u => u.UserCode == userCode);
                        if (index >= 0)//已存在
                        {
                            MeetingUserList.RemoveAt(index);
                        }
                    }
                }
                return true;

            } catch (Exception ex)
            {
                logger.Error("AddMeetingOnlineUser Error:" + ex.Message, ex);
                return false;
            }


        }
    }
}
