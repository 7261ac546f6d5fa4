/*
 * Saves and submits whiteboard images for the current question. Base64ToImage decodes a page image
 * from a message and writes it as a PNG into the folder that the asking message created, clearing
 * isWaitCreateImg whether or not it succeeds. UploadAllWhiteBoardImg posts each entry of
 * whiteBoardInfoList, which UploadWhiteBoardImg fills, to the save-image endpoint with the
 * question id and a display order starting at 1.
 */
using IxvoRix.Helper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Timers;
using System.Windows;

namespace IxvoRix
{
    public partial class MainWindow : Window
    {
        private void UploadAllWhiteBoardImg()
        {
            try
            {
                // The question id is read once, so every post in the loop carries the same id even
                // if App.questionId changes partway through.
                string questionId = App.questionId;
                HttpUtilize httpUtilize = new HttpUtilize();
                NameValueCollection nvc = new NameValueCollection();
                if (!string.IsNullOrEmpty(App.IS_GREEN))
                {
                    nvc.Add("env", "green");
                }

                string url = App.BASE_URL + App.cityPath + App.URL_SAVEIMAGE;
                
                // Uses the cached city session token; if none is cached, it fetches one with
                // CityToken and stores it in App with the "_sessionid4city_=" prefix for later
                // calls.
                if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                {
                    nvc.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                }
                else
                {
                    HttpHelper evnevexHttpHelper = new HttpHelper(App.BASE_URL);
                    App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + evnevexHttpHelper.CityToken(null);
                    nvc.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                }

                logger.Info("板书上传：" + url);
                // dispOrder is incremented before use, so two entries post dispOrder=1 and
                // dispOrder=2, each with imgType=20.
                int dispOrder = 0;
                foreach (WhiteBoardInfoEntity imgInfo in whiteBoardInfoList)
                {
                    dispOrder++;
                    string data = "dispOrder=" + dispOrder + "&imgPath=" + imgInfo.imgAddress + "&imgType=20&questionId=" + questionId;
                    dynamic resultObj = JsonConvert.DeserializeObject(httpUtilize.Post_WebClient(url, data, nvc, null, null, null));
                    // Code 0 counts as failure and any other code as success; a failure is only
                    // logged and the loop continues, but an exception ends the loop and the
                    // remaining images are not posted.
                    if (resultObj.code == 0)
                    {
                        logger.Error("提交板书课件失败 success=false" + data);
                    }
                    else
                    {
                        logger.Info("提交板书课件成功" + data);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("提交板书课件失败" + ex.Message,ex);
            }
        }
        /// <summary>
        /// Expects data.docid, data.pageid and data.connect, the last holding the base64 image.
        /// </summary>
        private void Base64ToImage(dynamic data)
        {
            try
            {
                string docid = data.docid;
                string pageid = data.pageid;
                string base64 = data.connect;

                // Rejects ids that contain characters listed by Path.GetInvalidFileNameChars, such
                // as '\' or '/', so each id stays a single file-name segment.
                if (!IsPlainFileNamePart(docid) || !IsPlainFileNamePart(pageid))
                {
                    throw new ArgumentException("docid or pageid contains characters not allowed in a file name");
                }

                if (!System.IO.Directory.Exists(App.WHITEBOARD_SAVE_PATH))
                {
                    System.IO.Directory.CreateDirectory(App.WHITEBOARD_SAVE_PATH);
                }

                // Timer stamp "S", docid "d1" and pageid "3" give WHITEBOARD_SAVE_PATH +
                // "S_d1_3.png"; an existing file is deleted first, so the latest page image
                // replaces it.
                string filePath = App.WHITEBOARD_SAVE_PATH + App.WHITEBOARD_SAVE_TIMER + "_" + docid + "_" + pageid + ".png";

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // Strips the data-URI prefixes listed here; plain base64 passes through unchanged,
                // while any other prefix makes FromBase64String throw, which the catch below logs.
                base64 = base64.Replace("data:image/png;base64,", "")
                    .Replace("data:image/jgp;base64,", "")
                    .Replace("data:image/jpg;base64,", "")
                    .Replace("data:image/jpeg;base64,", "");

                // The stream stays open as long as the Image that reads from it; copying into a
                // Bitmap and saving as PNG writes PNG whatever the source format was.
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(Convert.FromBase64String(base64)))
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                using (System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(image))
                {
                    bitMap.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
                }

                logger.Info("Base64ToImage图片保存" + filePath + "时间：" + DateTime.Now);
                isWaitCreateImg = false;
            }
            catch (Exception ex)
            {
                // The flag is cleared on the error path as well, so a failed decode does not leave
                // it set.
                isWaitCreateImg = false;
                logger.Error("base64转图片错误" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true for null, and a null id adds nothing to the file name.
        /// </summary>
        private static bool IsPlainFileNamePart(string value)
        {
            return value == null || value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
