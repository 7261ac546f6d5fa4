using HyPenAssis;
using HyPenAssis.Control;
using HyPenAssis.PenDevice.Util;
using LorvoTix.Control;
using LorvoTix.Help;
using LorvoTix.Manager;
using LorvoTix.Model;
using LorvoTix.Resource;
using JalbeLio.Control;
using Newtonsoft.Json;
using PdfControlDLL.Control;
using log4net;
using Neusoft.NFCAC.Sockets.Client;
using SelveVia;
using SelveVia.WebsocketPublicParam;
using jaltatro;
using jaltatro.Api;
using jaltatro.Common;
using jaltatro.CommonControl.ChatArea;
using jaltatro.CommonControl.MediaElementExtensions;
using jaltatro.CommonControl.RollCarousel;
using jaltatro.Entity;
using jaltatro.Entity.Room;
using jaltatro.Entity.Teacher;
using jaltatro.Message;
using jaltatro.Message.Room;
using jaltatro.Util;
using bzt_video.Entity;
using blueberry;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using LorvoTix.Util;
using System.Drawing;
using System.Windows.Forms;
using PdfControlDLL.PageRecord;
using LorvoTix.ucExplainToClass;
using LorvoTix.PracticeCenter;
using HyPenAssis.Services;
using LorvoTix.PptAssist;
using LorvoTix.Service;
using Xceed.Wpf.Toolkit;
using LorvoTix.DirectSeeding;
using LorvoTix.Files.ViewModel;
using LorvoTix.Opration;
using System.Media;
using WindowsPoint = System.Windows.Point;
using System.Xml.Serialization;
using System.Net.Sockets;
using jaltatro.CommonControl.Common;
using System.Runtime.CompilerServices;
using LorvoTix.Jiaxiang_Control;
using MeetingRoomMediaStream;
using MeetingRoomMediaStream.Service.Message;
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
                if(flag == 1)
                {
                   OnlineUserEntity student = chatArea.FindOnlineUserByCode(userCode);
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
