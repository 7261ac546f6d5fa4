/*
 * Handles tutor-type websocket messages according to their state field. open and close start and
 * stop the assist view. asking records a new question id and creates a timestamped folder for
 * whiteboard images. endask ends the assist and updates the whiteboard. img downloads an image,
 * runs the upload check on it and shows it on the UI thread. Messages with any other state are
 * ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Net;//包含了Internet访问的公共语言运行库类
using System.IO;//包含了系统输入输出的公共语言运行库类
using log4net;
using WebSocketSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxvoRix;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// message is the dynamic JSON object from Behavior_OnWsMessage; data is read only by the
        /// asking and img branches.
        /// </summary>
        private void HandleTutorWsMessage(dynamic message)
        {
            dynamic data = message.data;

            if (message.state == "open")
            {

                OpenAssist();
            }
            else if (message.state == "close")
            {
                logger.Info("message.state == close");
                CloseAssist("messageclose");
            }
            //开始回答问题
            else if (message.state == "asking")
            {       
                
                string questionId = data.questionId;
                // userName is updated on every asking message, even when the question id repeats.
                App.userName = data.userName;
                
                // Only a new questionId starts a new folder; with a yyyyMMddHHmmss stamp S the
                // path becomes WHITEBOARD_BASE_SAVE_PATH + S + "\", and Base64ToImage prefixes
                // saved pages with the same S.
                if (App.questionId != questionId)
                {                    

                    App.questionId = questionId;
                    logger.Info("收到学生传过来的questionId"+ questionId);
                   
                    //创建白板图片保存路径
                    App.WHITEBOARD_SAVE_TIMER = DateTime.Now.ToString("yyyyMMddHHmmss");
                    App.WHITEBOARD_SAVE_PATH = App.WHITEBOARD_BASE_SAVE_PATH + App.WHITEBOARD_SAVE_TIMER + "\\";
                    if (!Directory.Exists(App.WHITEBOARD_SAVE_PATH))
                    {                        
                        Directory.CreateDirectory(App.WHITEBOARD_SAVE_PATH);
                    }


                }
                
            }

            //结束提问
            else if (message.state == "endask")
            {
             
                EndAssist();
                UpdateWhiteBoard();
              
            }
            //老师发起课件
            else if (message.state == "img" )
            {
                string url = data.imgurl;

                logger.Info("学生上传的图片路径：" + data.imgurl);
                HttpUtilize httpUtl = new HttpUtilize();

                httpUtl.GetDownFileLength(url);


                if (!Directory.Exists(App.tutorImgPath))
                {
                    Directory.CreateDirectory(App.tutorImgPath);
                }

                // The downloaded, compressed, changed, A4 and upload variants all share this
                // second-resolution stamp, so each batch's files sort together.
                string tutorTimer = DateTime.Now.ToString("yyyyMMddHHmmss");

                logger.Info("创建课件批次" + tutorTimer);
                
                App.tutorDownImgPath = App.tutorImgPath +  tutorTimer + ".png";
                App.tutorDownYasuoPath = App.tutorImgPath + tutorTimer + "_yasuo.png";

                App.tutorDownChangeImgPath = App.tutorImgPath + tutorTimer + "_change.png";
                App.tutorA4TmpPath = App.tutorImgPath + tutorTimer + "_a4tmp.png";
                App.tutorA4UploadPath= App.tutorImgPath + tutorTimer + "_upload.png";

                // When DownloadFile returns false, this branch is skipped and the message is
                // otherwise dropped.
                if (httpUtl.DownloadFile(url, App.tutorDownImgPath))
                {

                    // A result of -1 from EvnevexUploadImg means the image failed the content
                    // check, so it is neither shown nor sent on.
                    if (EvnevexUploadImg() == -1)
                    {
                        System.Windows.MessageBox.Show("课件添加失败，聊天上传的图片包含敏感信息", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    
                    try
                    {
                        // Dispatcher.Invoke runs the display and the BjyUploadImg call
                        // synchronously on the window's thread; errors are logged and then
                        // rethrown to the caller.
                        this.Dispatcher.Invoke(new Action(() =>
                        {                                             
                            CreateNewImg(App.tutorDownImgPath);
                            //补丁：发消息给必要云
                            BjyUploadImg();
                        }));
                        
                    }
                    catch (Exception FbE)
                    {
                        logger.Error("展示图片错误" + FbE.Message, FbE);
                        throw;
                    }

                }

            }


          
        }
    }
}
