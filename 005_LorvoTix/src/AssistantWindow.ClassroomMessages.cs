/*
 * Handles several kinds of incoming IM classroom messages for the assistant window: releasing
 * users from the blacklist, courseware changes, roll call, microphone invitations and replies to
 * raised hands. Each handler takes a dynamic message body and queues its work on the window's
 * dispatcher at imMessageDispatcherPriority, because it touches WPF controls and chat-area lists.
 * The roll-call handler is the exception: it stores the check-in id before it queues anything. The
 * blacklist and courseware handlers skip entries that carry the local App.userCode. Three of the
 * handlers catch and log their own exceptions.
 */
namespace LorvoTix {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Newtonsoft.Json;
    using jaltatro.CommonControl.ChatArea;
    using jaltatro.Entity.Com;
    using log4net;

    /// <summary>
    /// AssistantWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AssistantWindow : Window
    {

        /// <summary>
        /// Releases every user in msgBody.userList from the blacklist, apart from the local user.
        /// Each matching entity is marked as neither blacklisted nor online, and is then removed
        /// from the chat area's black list.
        /// </summary>
        private void HandleMessage4UserFree(dynamic msgBody) {
            jaltatro.Common.DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() => {
                try
                {
                    
                    // userList is converted with Newtonsoft's ToObject, so it must be a JSON array
                    // of strings; a missing or malformed field throws into the catch below.
                    List<string> _userLiset = msgBody.userList.ToObject<List<string>>();

                    List<jaltatro.Entity.Room.OnlineUserEntity> _blackUserList = this.chatArea.BlackUserList;
                    foreach (string itemCode in _userLiset)
                    {

                        if (itemCode != App.userCode)
                        {
                            
                            // FindIndex returns -1 for codes that are not on the black list, so
                            // those codes are ignored. The flags are cleared on the entity itself
                            // before RemoveBlackUser is called.
                            int itemIndex = _blackUserList.FindIndex(q => q.userCode == itemCode);
                            if (itemIndex >= 0)
                            {
                                this.logger.Info(string.Format("取消黑名单: userCode={0}, name={1}", 
                                    itemCode, _blackUserList[itemIndex].userName));
                                _blackUserList[itemIndex].isBlackUser = false;
                                _blackUserList[itemIndex].isOnline = false;
                                this.chatArea.RemoveBlackUser(itemCode);
                            }

                        }
                    }

                } catch (Exception ex) {
                    this.logger.Error("被踢出" + ex.Message, ex);
                }
            }), this.imMessageDispatcherPriority);
        }




        /// <summary>
        /// Reacts to another user switching courseware. Messages sent by the local user are
        /// ignored. ChangeCourseMsg then loads the course only if it is not already in the course
        /// list.
        /// </summary>
        private void HandleMessage4CourseChange(dynamic msgBody)
        {


            jaltatro.Common.DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() =>
            {
                this.logger.Info("课件变化");
                // Both values come from the dynamic body. If courseId is missing or is not
                // numeric, the conversion to int throws inside the queued action.
                string _userCode = msgBody.user.userCode;
                int _courseId = msgBody.courseId;
                if (_userCode != App.userCode)
                {
                    ChangeCourseMsg(_courseId);
                }
                
            }), this.imMessageDispatcherPriority);
        }
        /// <summary>
        /// 点名签到
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessage4RollCall(dynamic msgBody) {
            // Roll-call notice: the check-in id is stored at once. Only when flagOn equals 1 does
            // the window get restored from minimized, and checkTimeWindow's timer is started
            // through StartTimeNoShow(10).
            this.logger.Info("点名之后回调"+msgBody.checkInId);


            // App.checkInId is overwritten whatever the value of flagOn.
            App.checkInId = (int)msgBody.checkInId;
            int _flagOn = msgBody.flagOn;
            if (_flagOn==1)
            {
                jaltatro.Common.DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() => {
                    if (this.WindowState == WindowState.Minimized)
                    {
                        this.WindowState = WindowState.Normal;
                        this.Activate();                        
                    }
                    this.checkTimeWindow.StartTimeNoShow(10);
                }), this.imMessageDispatcherPriority, "点名");
            }
        }

       

       

        /// <summary>
        /// Handles an invitation to go on the microphone. The lambda is async, so it runs as
        /// fire-and-forget on the dispatcher. With no microphone, it declines through
        /// MicInviteCall(false, ...) and sends a reason text. Otherwise it opens one OK/Cancel box,
        /// and the answer is handled in Result_Closing.
        /// </summary>
        private void HandleMessage4MicInvite(dynamic msgBody) {
            jaltatro.Common.DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(async () => {

                try
                {

                    // The inviter is kept in toUserCode so that the reply, here or in
                    // Result_Closing, can be addressed to that user.
                    this.toUserCode = msgBody.user.userCode;


                    if (this.MicrophoneList == null || this.MicrophoneList.Count == 0)
                    {
                        bool b = await messageApiHelper.MicInviteCall(false, toUserCode,"暂无麦克风设备");
                        if (!b)
                        {
                            this.logger.Info("邀请上麦回复调用消息接口失败--111");
                        }
                    }
                    else
                    {
                        // A non-null resultInvite means a confirmation box is already open, so
                        // repeated invitations do not stack up extra boxes.
                        if (this.resultInvite == null)
                        {
                            resultInvite = jaltatro.CommonWindow.EvnevexMessageBox.Show("老师邀请上麦，是否同意？", "提示", MessageBoxButton.OKCancel, this, true);
                            resultInvite.Closing += Result_Closing;
                        }
                    }                    

                }
                catch (Exception ex)
                {
                    this.logger.Error("老师邀请上麦" + ex.Message, ex);
                }
            }), this.imMessageDispatcherPriority);
        }


        /// <summary>
        /// Reply to a raised hand. Only flagOn 0 is acted on here: the first user in userList is
        /// removed from the chat area's list of raised hands.
        /// </summary>
        private void HandleMessage4HandUpCall(dynamic msgBody)
        {
            jaltatro.Common.DispatcherExtension.BeginInvokeLogged(this.Dispatcher, new Action(() => {
                try
                {
                    int _flagOn = msgBody.flagOn;
                    if (_flagOn == 0)
                    {
                        string _userCode = msgBody.userList[0];
                        this.chatArea.RemoveHandUpUser(_userCode);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("老师同意拒绝举手" + ex.Message, ex);
                    // On any failure, the local raised-hand flag is reset so that the UI does not
                    // stay stuck in the hand-up state.
                    LorvoTix.CommonInfo.InteractiveInfo.IsHandUping = false;
                }
            }), this.imMessageDispatcherPriority);
        }
    }
}
