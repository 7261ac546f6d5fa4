/*
 * Handles incoming classroom notifications for the home window: answer-sheet results,
 * image-permission changes, classroom-setting changes and a system-token change. Each handler
 * reads fields from a dynamic message body. The settings handlers compare most values with the
 * copies cached in InteractiveInfo, update the cache on the calling thread, and then queue the
 * matching UI change through the window's Dispatcher, so a repeated notification with unchanged
 * values leaves the UI alone. Any exception is caught and logged, including a missing field that
 * fails its cast, and that drops the rest of the message.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonWindow;
using jaltatro.Entity;
using jaltatro.Service;
using log4net;
using Newtonsoft.Json.Linq;
using static jaltatro.Common.DispatcherExtension;

namespace LorvoTix
{
    public partial class HomePageWindow : Window
    {
        /// <summary>
        /// 课堂答题卡返回
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessageClassAnswerSheetResponse(dynamic msgBody)
        {
            try
            {
                // A null body is ignored without logging.
                if (msgBody != null)
                {
                    string testCode = msgBody.testCode;
                    // Both fields are read before dispatching, so the UI lambda only touches plain
                    // captured values. A body without correctRate reports a rate of 0.
                    double correctRate = msgBody.correctRate != null ? msgBody.correctRate : 0;
                    // answerCardWin is only touched inside the dispatched action, never from the
                    // message thread.
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        answerCardWin.ResponseAnswer(testCode, correctRate);
                    }));
                }
            }
            catch (Exception e)
            {
                logger.Error("HomePageWindow HandleMessageClassAnswerSheetResponse Error:" + e.Message, e);
            }
        }

        /// <summary>
        /// 课堂设置图片权限变更信息通知
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessageClassSettingsImgChange(dynamic msgBody)
        {
            try
            {
                int imageSendPermissions = (int)msgBody.imageSendPermissions;
                // Only a changed value is applied. The cache is written before the UI work is
                // queued, so a second identical notification arriving before that work runs is
                // already skipped.
                if (imageSendPermissions != LorvoTix.CommonInfo.InteractiveInfo.ImageSendPermissions)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.ImageSendPermissions = imageSendPermissions;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        // A permission of 1 turns image upload off; any other value, such as the 2
                        // or 3 sent from the settings dialog, turns it on.
                        chatArea.CanUploadImage = imageSendPermissions != 1;
                        // settingWindow can be null when the settings dialog has not been created,
                        // so the update is skipped in that case.
                        if (settingWindow != null)
                        {
                            settingWindow.ChangeAuthorityStuImg(imageSendPermissions);
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                logger.Error("HomePageWindow HandleMessageClassSettingsImgChange Error:" + e.Message, e);
            }
        }

        /// <summary>
        /// 课堂设置变更信息通知
        /// </summary>
        /// <param name="msgBody"></param>
        private void HandleMessageClassSettingsChange(dynamic msgBody)
        {
            try
            {
                // The four int casts throw when their field is absent, which abandons the whole
                // message. chatFrequency is a nullable cast, so an explicit null survives as null.
                int imageSendPermissions = (int)msgBody.imageSendPermissions;
                int flagAllowHelp = (int)msgBody.flagAllowHelp;
                string helpUrl = msgBody.helpUrl;
                int flagOpenMicConnect = (int)msgBody.flagOpenMicConnect;
                int? chatFrequency = (int?)msgBody.chatFrequency;

                // Unlike the other settings, the mic-connect state is applied on every
                // notification, not only on change. A value of 0 sets IsBlodLink and shows
                // btnAllowHandUp; any other value clears it and shows btnForbidHandUp.
                if (flagOpenMicConnect == 0)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.IsBlodLink = true;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        this.btnForbidHandUp.Visibility = Visibility.Collapsed;
                        this.btnAllowHandUp.Visibility = Visibility.Visible;
                    }));
                }
                else
                {
                    LorvoTix.CommonInfo.InteractiveInfo.IsBlodLink = false;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        this.btnAllowHandUp.Visibility = Visibility.Collapsed;
                        this.btnForbidHandUp.Visibility = Visibility.Visible;
                    }));
                }
                // The help URL only counts when flagAllowHelp is 1. Otherwise it is treated as
                // null, so switching help off clears the cached URL and infowin receives null.
                if (flagAllowHelp != 1)
                {
                    helpUrl = null;
                }
                if (helpUrl != LorvoTix.CommonInfo.InteractiveInfo.HelpUrl)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.HelpUrl = helpUrl;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        // The lambda reads the cached HelpUrl when it runs rather than the
                        // captured local, so it applies whatever value is current at that moment.
                        if (infowin != null)
                            infowin.ChangeHelpUrl(LorvoTix.CommonInfo.InteractiveInfo.HelpUrl);
                    }));
                }
                // The comparison includes null, so a change from 5 to null counts as a change, and
                // so does null to 5.
                if (chatFrequency != LorvoTix.CommonInfo.InteractiveInfo.LiveRoomInfo.chatFrequency)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.LiveRoomInfo.chatFrequency = chatFrequency;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        // The frequency is scaled by 1000, so 5 becomes a limit of 5000. A null
                        // frequency sets the limit to 0.
                        if (LorvoTix.CommonInfo.InteractiveInfo.LiveRoomInfo.chatFrequency != null)
                            this.chatArea.ChatControl.SendChatMsgLimitTime = (LorvoTix.CommonInfo.InteractiveInfo.LiveRoomInfo.chatFrequency.Value) * 1000;
                        else
                            this.chatArea.ChatControl.SendChatMsgLimitTime = 0;
                    }));
                }
                // Same change check and UI update as HandleMessageClassSettingsImgChange, so
                // either notification keeps the chat area and settings dialog in step.
                if (imageSendPermissions != LorvoTix.CommonInfo.InteractiveInfo.ImageSendPermissions)
                {
                    LorvoTix.CommonInfo.InteractiveInfo.ImageSendPermissions = imageSendPermissions;
                    Dispatcher.BeginInvokeLogged(new Action(() =>
                    {
                        chatArea.CanUploadImage = imageSendPermissions != 1;
                        if (settingWindow != null)
                        {
                            settingWindow.ChangeAuthorityStuImg(imageSendPermissions);
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                logger.Error("HomePageWindow HandleMessageClassSettingsChange Error:" + e.Message, e);
            }
        }

        /// <summary>
        /// 房间SysToken变更
        /// </summary>
        public void HandleMessageSysTokenChange()
        {
            // The whole check runs as an async lambda on the Dispatcher, so the dialog and the
            // close happen on the UI thread. Because an Action gives no task to observe,
            // exceptions must be caught inside the lambda.
            Dispatcher.BeginInvokeLogged(new Action(async () =>
            {
                try
                {
                    RoomService roomService = new RoomService(App.serverUrl, App.roomId, App.partnerId, App.appKey);
                    BaseEntity baseEntity = await roomService.CheckChatRoom(App.joinCode);
                    // A null response is ignored. Only a non-null response whose code is not 1
                    // ends the session.
                    if (baseEntity != null && 1 != baseEntity.code)
                    {
                        EvnevexMessageBox.ShowDialog("参加码已失效，请退出重试", this);
                        // The flag is set before teardown starts, so code running during the close
                        // can see why the window is closing.
                        isJoinCodeChanged = true;
                        Action action = () =>
                        {
                            // isDirectClose is set immediately before Close, inside the callback
                            // that DoCloseHomePageWindow runs last.
                            isDirectClose = true;
                            Close();
                        };
                        DoCloseHomePageWindow(action);
                    }
                }
                catch (Exception e)
                {
                    logger.Error("邀请码变更" + e.Message, e);
                }
            }));
        }
    }
}
