/*
 * Handles classroom messages whose bodies arrive as dynamic JSON: lifting blacklisting, course
 * changes, hand-up replies, roll calls and notices. Most handlers run their body through
 * Dispatcher.BeginInvokeLogged, so the chat area and window state are changed on the UI thread.
 * Roll call instead reads its fields and stores the check-in id before queuing only the UI part.
 */
using jaltatro.CommonControl;
using jaltatro.Common;
using jaltatro.Entity;
using LorvoTix.CommonInfo;
using LorvoTix.Views;
using ZaltaVex;
using log4net;
using SelveVia;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using JalbeLio;
using jaltatro.Entity.Room;
using ElreVio;
using MoonPdfLib;
using System.Timers;
using System.Windows.Interop;
using EvnevexPptAssist;

namespace LorvoTix
{
    public partial class HomePageWindow : Window
    {
        private void HandleMessage4UserFree(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    // userList is converted to a list of codes. The current user's own code and
                    // codes not on the blacklist are skipped. A match is marked not black and
                    // offline before it is removed from the chat area's blacklist.
                    List<string> userList = msgBody.userList.ToObject<List<string>>();
                    var blackUserList = this.chatArea.BlackUserList;
                    foreach (var itemCode in userList)
                    {
                        if (itemCode != App.userCode)
                        {
                            int index = blackUserList.FindIndex(user => user.userCode == itemCode);
                            if (index >= 0)
                            {
                                this.logger.Info($"取消黑名单: userCode={itemCode}, name={blackUserList[index].userName}");
                                blackUserList[index].isBlackUser = false;
                                blackUserList[index].isOnline = false;
                                this.chatArea.RemoveBlackUser(itemCode);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("被踢出" + ex.Message, ex);
                }

            }));
        }

        private void HandleMessage4CourseChange(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                string userCode = (string)msgBody.user.userCode;
                int courseId = Convert.ToInt32(msgBody.courseId);
                this.logger.Info(string.Format("课件变化：userCode={0}, courseId={1}", userCode, courseId));
                // A change sent by the current user is not applied again; only other users' course
                // changes call ChangeCourseMsg.
                if (userCode != App.userCode)
                {
                    this.ChangeCourseMsg(courseId);
                }
            }));
        }
        private void HandleMessage4HandUpCall(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                try
                {
                    // Only flagOn 0, a refusal, is acted on: it removes the first user in userList
                    // from the hand-up list. Other values do nothing.
                    int flag = (int)msgBody.flagOn;
                    if (flag == 0)//拒绝
                    {
                        string userCode = (string)msgBody.userList[0];
                        this.chatArea.RemoveHandUpUser(userCode);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error("老师同意拒绝举手" + ex.Message, ex);
                    // If the body cannot be read, the local hand-up flag is reset so the user is
                    // not left in a raised-hand state.
                    InteractiveInfo.IsHandUping = false;
                }

            }));
        }

        private void HandleMessage4RollCall(dynamic msgBody)
        {
            this.logger.Info("点名之后回调" + msgBody.checkInId);
            // The check-in id is stored even when the roll call is not being opened.
            App.checkInId = (int)msgBody.checkInId;
            int flagOn = (int)msgBody.flagOn;
            if (flagOn == 1)//开启
            {
                this.Dispatcher.BeginInvokeLogged(new Action(() =>
                {
                    // When roll call opens, a minimized window is restored and activated, then the
                    // check timer starts with 10 and is not shown.
                    if (this.WindowState == WindowState.Minimized)
                    {
                        this.WindowState = WindowState.Normal;
                        this.Activate();
                    }
                    this.checkTimeWindow.StartTimeNoShow(10);
                }));
            }
        }
        private void HandleMessage4Notice(dynamic msgBody)
        {
            this.Dispatcher.BeginInvokeLogged(new Action(() =>
            {
                // A null body clears the notice text; otherwise its content field replaces it.
                if (msgBody != null)
                {
                    string con = (string)msgBody.content;
                    this.logger.Info("收到公告：" + con);
                    this.chatArea.NoticeText = con;
                }
                else
                {
                    this.logger.Info("收到公告：");
                    this.chatArea.NoticeText = "";
                }
            }));
        }


    }
}
