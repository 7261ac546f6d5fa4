/*
 * Handles an ajax web socket message that records a kicked user by posting to a URL carried in the
 * message. The state chooses the payload: "city" posts userCode with the message's liveCourseCode,
 * and "app" posts userCode with App.liveInfoId as bizCode. Both branches add an env header when
 * App.IS_GREEN is set. Both also add a cookie header from App.CITY_TOKEN_SESSIONID4CITY, fetching
 * and caching a city token first when none is stored. The reply's success flag, or its code when
 * success is absent, decides which log line is written, and any exception is logged rather than
 * thrown.
 */
using System;
using System.Windows;
using log4net;
using IxvoRix.Helper;
using Newtonsoft.Json;
using System.Collections.Specialized;


namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private void  HandleAjaxWsMessage(dynamic message)
        {

            try
            {

               dynamic data = message.data;

              dynamic  state = message.state;

              // States other than city and app fall through and do nothing.
              if (state == "city")
              {

                  String url = data.url;

                  // The payload nests a second data object: message.data.url is the target, while
                  // message.data.data holds userCode and liveCourseCode.
                  String userCode = data.data.userCode;

                  String liveCourseCode = data.data.liveCourseCode;

                  logger.Info("记录踢人url:" + url + "userCode:" + userCode + "liveCourseCode:" + liveCourseCode);

                  HttpUtilize hu = new HttpUtilize();


                  NameValueCollection nvc = new NameValueCollection();

                  if (! String.IsNullOrEmpty(App.IS_GREEN))
                  {
                      nvc.Add("env", "green");

                  }
                  string url1 = url;

                  string posdata = "userCode=" + userCode + "&liveCourseCode=" + liveCourseCode;
                  // 带cookie
                  if (!String.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                  {
                      nvc.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                  }
                  else
                  {
                      HttpHelper httpHelper = new HttpHelper(App.BASE_URL);

                      // The cookie is cached in App, so later messages in either branch reuse it
                      // without another token request. A null token still stores the prefix alone,
                      // which counts as non-empty afterwards.
                      App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + httpHelper.CityToken();

                      nvc.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                  }

                 // The last three arguments to Post_WebClient are null, and the reply is parsed as
                 // untyped JSON.
                 dynamic reponse =JsonConvert.DeserializeObject (hu.Post_WebClient(url1 ,posdata ,nvc,
                      null,null,null));

                 if (reponse != null)
                 {

                     // Replies that carry code instead of success are normalised here. Code 1
                     // counts as success and anything else as failure, so the single check below
                     // covers both reply shapes.
                     if (reponse.success == null)
                     {
                         if (reponse.code == 1)
                         {
                             reponse.success = true;

                         }
                         else
                         {
                             reponse.success = false;
                         }

                     }

                     if (reponse.success == false)
                     {
                         // A failure logs the server's msg; a reply that parses to null writes no
                         // result line.
                         logger.Info("记录踢人失败userCode:" + userCode + "liveCourseCode:" + liveCourseCode + reponse.msg);
                     }
                     else
                     {
                         logger.Info("记录踢人成功userCode:" + userCode + "liveCourseCode:" + liveCourseCode);
                     }
                 }
              }
              else if (state == "app")
              {

                  String url = data.url;

                  String userCode = data.data.userCode;

                  // This branch takes the business code from App.liveInfoId, not from the message,
                  // although the log lines still label it liveCourseCode.
                  String bizCode = App.liveInfoId;

                  logger.Info("记录踢人url:" +url + "userCode:" + userCode + "liveCourseCode:" + bizCode);

                  HttpUtilize hu = new HttpUtilize();


                  NameValueCollection nvc = new NameValueCollection();

                  if (!string.IsNullOrEmpty(App.IS_GREEN))
                  {
                      nvc.Add("env", "green");
                  }

                  string url1 = url;

                  if (!String.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                  {
                      nvc.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                  }
                  else
                  {
                      HttpHelper httpHelper = new HttpHelper(App.BASE_URL);
                      App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + httpHelper.CityToken();
                      nvc.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                  }



                  // Posted as bizCode here, where the city branch posts liveCourseCode.
                  string posdata = "userCode=" + userCode + "&bizCode=" + bizCode;

                dynamic response =JsonConvert.DeserializeObject(hu.Post_WebClient(url1, posdata, nvc,
                      null, null, null));

                  if (response != null)
                  {


                      if (response.success == null)
                      {

                          if (response.code == 1)
                          {
                              response.success = true;
                          }else
                          {
                              response.success = false;
                          }
                      }

                      if (response.success == false)
                      {
                          // Failures in this branch log at Error level, while the city branch logs
                          // them at Info.
                          logger.Error("记录踢人失败" + userCode + "liveCourseCode:" + bizCode + response.msg);
                      }
                      else
                      {
                          logger.Info("记录踢人成功userCode:" + userCode + "liveCourseCode:" + bizCode);
                      }
                  }

              }
          
          }catch(Exception e)
          {
              // Catches failures from dynamic member access, the token fetch, the post and the
              // JSON parse alike, so a malformed message ends here.
              logger.Error("记录踢人失败"+e.Message,e);
          }


        }
    }
}
