/*
 * Handles a hand-raise message on the UI thread, where the chat area's online-user list can be
 * read safely. Work is queued with BeginInvoke at ApplicationIdle priority, so the caller returns
 * at once and the list changes only once the dispatcher has no higher-priority work. The message
 * carries `flagOn` and a `user` object. A raise adds that user to the chat area's hand-up list and
 * a lowering removes them by user code.
 */
using HyPenAssis;
using LorvoTix.Help;
using Newtonsoft.Json;
using log4net;
using SelveVia;
using jaltatro;
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.Entity;
using jaltatro.Entity.Room;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Drawing;
using System.Windows.Forms;
using LorvoTix.Service;
using Xceed.Wpf.Toolkit;
using System.Media;
using WindowsPoint = System.Windows.Point;
using System.Xml.Serialization;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
namespace LorvoTix
{
    /// <summary>
    /// HomePageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageWindow : Window
    {
        private void HandleMessage4HandUp(dynamic msgBody)
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                int flag = (int)msgBody.flagOn;
                string userCode = (string)msgBody.user.userCode;
                // Only a value of exactly 1 counts as a raise. Any other value, such as 0 or 2,
                // takes the removal branch.
                if(flag == 1)
                {
                   OnlineUserEntity student = chatArea.FindOnlineUserByCode(userCode);
                   // A raiser who is not in the online list is still shown. A temporary entity is
                   // built from the message's own name, role, device type and avatar, so
                   // `msgBody.user` must carry those fields.
                   if (student == null)
                   {
                       logger.Info("举手消息人员不在用户列表里:" + userCode);
                       student = new OnlineUserEntity { userCode = userCode,userName=(string)msgBody.user.userName,userRole=Convert.ToInt32(msgBody.user.userRole),deviceType=Convert.ToInt32(msgBody.user.deviceType)};
                       string avatar = (string)msgBody.user.avatar;
                       student.avatar = LorvoTix.Help.CommonHelper.GetAvatar(avatar, student.userCode, null, null);
                   }
                   chatArea.AddHandUpUser(student);
                }
                else
                {
                   chatArea.RemoveHandUpUser(userCode); 
                }
                
            }),System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);

        }
    }
}
