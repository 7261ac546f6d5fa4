/*
 * Uploads one recorded video and then registers it with the server, reporting progress and state
 * to the UI through change notifications. UploadFile runs on a worker thread and first refuses a
 * second concurrent run for the same entity. It then derives an upload tag from the file's CRC32,
 * asks the server how many bytes it already holds, and uploads the rest unless RemoteFileUrl is
 * already known. Finally it either links the file to a question or saves it as a live-course media
 * resource. Every bound property is written through the Dispatcher passed in; StopUpload sets the
 * flags UploadFile checks, and Login rebuilds a session from a hashed token and repeats the media
 * save.
 */
using log4net.Appender;
using log4net;
using System;
using System.IO;
using Newtonsoft.Json;
using System.Net;
using IxvoRix.Helper;
using System.Text;
using System.Collections.Specialized;
using System.Web;
using System.Timers;
using System.Windows.Threading;
using System.CodeDom;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows;
using jaltatro.Common;

namespace IxvoRix
{
    /// <summary>
    /// Holds one video's metadata, server addresses and credentials together with its upload state;
    /// INotifyPropertyChanged lets bound views follow FileType, IsUploading and UploadProgress.
    /// </summary>
    public class VideoInfoEntity : INotifyPropertyChanged
    {

        #pragma warning disable

        private ILog logger = LogManager.GetLogger("VideoInfoEntity");

        /// <summary>
        /// Guards the check-and-set of IsUploading at the start of UploadFile, so a second caller
        /// waits and then sees IsUploading already true.
        /// </summary>
        private object locker = new object();

        public OriginalVideoInfo OriginalVideoInfo { get; set; } = new OriginalVideoInfo();

        /// <summary>
        /// 输出文件全路径
        /// </summary>
        public string OutFilePath { get; set; }

        /// <summary>
        /// 直播编码：从note.xml中获取
        /// </summary>
        public string LiveCourseCode { get; set; }

        /// <summary>
        /// 时长（毫秒）
        /// </summary>
        public double EslipsTime { get; set; }

        /// <summary>
        /// 资源名称
        /// </summary>
        public string ResName { get; set; }

        /// <summary>
        /// 视频名称
        /// </summary>
        public string VideoName { get; set; }

        /// <summary>
        /// 创建时间：从note.xml中获取
        /// </summary>
        public string CreatTime { get; set; }

        /// <summary>
        /// 时序编号：按序号，从1依次是1,2,3...
        /// </summary>
        public string TimeOrder { get; set; }

        /// <summary>
        /// 视频文件最后完成传输的时间。
        /// </summary>
        public string SussTime { get; set; }
        /// <summary>
        /// 讲师
        /// </summary>
        public string TeacherName { get; set; }

        /// <summary>
        /// 视频大小,MB
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// 回放视频时长
        /// </summary>
        public string VideoTime { get; set; }

        /// <summary>
        /// Fallback cookie header name and value, used when the application-wide cookie pair or the
        /// city session is not set.
        /// </summary>
        public string CookieKey { get; set; }
        public string CookieVal { get; set; }
        /// <summary>
        /// Fallback account for Login, used only when App.loginAccount is empty.
        /// </summary>
        public string LoginAccount { get; set; }
        /// <summary>
        /// CITYbaseHtml
        /// </summary>
        public string BaseUrl { get; set; }
        /// <summary>
        /// Base address for the uploaded-size query in city mode or when App.isOne is "1"; the
        /// upload itself still goes to BaseUrl.
        /// </summary>
        public string CITY_HPST_URL { get; set; }
        /// <summary>
        /// Path segment placed between BaseUrl and the upload or saveMedia path in city mode.
        /// </summary>
        public string CityPath { get; set; }
        /// <summary>
        /// 1000典型案例库   1其他
        /// </summary>
        public string IsFamous { get; set; }

        public string UpLoadUrl { get; set; }

        public string LiveResUrl { get; set; }

        public string ChunkedInfoUrl { get; set; }
        /// <summary>
        /// Address of the uploaded file on the server; once set, UploadFile skips the transfer and
        /// sends this value as playPath or imgPath.
        /// </summary>
        public string RemoteFileUrl { get; set; }
        /// <summary>
        /// When not null and App.isOne is "1", UploadFile links the video to this question instead
        /// of saving a media resource.
        /// </summary>
        public string QuestionId { get; set; }

        /// <summary>
        /// Sent to the upload endpoint as the "module" form field.
        /// </summary>
        public string SubjectCode { get; set; }

        /// <summary>
        /// 是否手动打开了直播
        /// </summary>
        public bool NormalEnd { get; set; }

        /// <summary>
        /// 已完成
        /// </summary>
        public bool IsEnd { get; set; }
        /// <summary>
        /// 停止上传
        /// </summary>
        public bool IsStop { get; set; }

        /// <summary>
        /// Holds a state word rather than a number: UploadFile and StopUpload write "pause",
        /// "fail", "savefail" and "success".
        /// </summary>
        private string _fileType;
        /// <summary>
        /// 上传进度
        /// </summary>
        public string FileType
        {
            get { return _fileType; }
            set
            {
                _fileType = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileType"));
            }
        }

        /// <summary>
        /// True while an UploadFile run owns this entity; written only on the dispatcher thread.
        /// </summary>
        private bool _isUploading;
        public bool IsUploading
        {
            get { return _isUploading; }
            set
            {
                _isUploading = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsUploading"));
            }
        }

        /// <summary>
        /// Percent on a 0 to 100 scale: the transfer maps into 10 to 100, and a finished run sets
        /// exactly 100.
        /// </summary>
        private double _uploadProgress;
        public double UploadProgress
        {
            get { return _uploadProgress; }
            set
            {
                _uploadProgress = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UploadProgress"));
            }
        }

        /// <summary>
        /// Raised from the setters on whatever thread sets them; this class always sets them inside
        /// dispatcher calls, so WPF handlers run on the UI thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false only when an upload is already running; every other path, including
        /// failure and pause, returns true, and the outcome is read from FileType, IsEnd and
        /// UploadProgress.
        /// </summary>
        public bool UploadFile(Dispatcher dispatcher)
        {
            logger.Info("UploadFile--before locaker");

            // Dispatcher.Invoke is synchronous, so IsUploading is already true before the lock is
            // released and no second thread can slip in between the check and the set.
            lock (locker)
            {
                if (IsUploading)
                {
                    logger.Info("UploadFile: " + OutFilePath + "视频文件正在上传，重复开启上传线程");
                    return false;
                }

                dispatcher.Invoke(new Action(() =>
                {
                    IsUploading = true;

                }));
            }

            logger.Info("UploadFile--after locaker");

            // Decides the final state in the finally block: any failed step sets it, and only a
            // run that leaves it false is marked as success.
            var isFail = false;
            try
            {
                logger.Info("UploadFile: " + OutFilePath + "开始上传");

                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

                //初始化HttpUtilize实例
                HttpUtilize httpUtilize = new HttpUtilize();
                //文件上传进度事件注册
                httpUtilize.UploadProgress += (value) =>
                {
                    // Maps the transfer's own percentage into the 10 to 100 band, so 0 shows as
                    // 10, 50 as 55 and 100 as 100; BeginInvoke avoids blocking the transfer thread
                    // on the UI.
                    var fileEntity = new Action(() =>
                    {
                        UploadProgress = 10 + (value * 0.9);
                    });
                    dispatcher.BeginInvoke(fileEntity);
                    // The handler always returns true.
                    return true;
                };

                var headers = new System.Collections.Specialized.NameValueCollection();
                // Marks every request of this run with an env=green header whenever App.IS_GREEN
                // is set.
                if (!string.IsNullOrEmpty(App.IS_GREEN))
                {
                    headers.Add("env", "green");
                }

                CRC appCrc = new CRC();

                // Checksum of the file's contents; the same file yields the same value, which ties
                // a resumed upload to its earlier partial one.
                var crc32 = appCrc.getCRC32(OutFilePath);


                StringBuilder result = new StringBuilder();
                // Hashes the CRC text rather than the file, so the tag costs one pass over the
                // file (for the CRC) and is fixed by the file's content.
                var md5ByteArr = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(crc32));

                // Each byte becomes two uppercase hex digits, giving a 32-character tag;
                // SelectMany flattens the characters and Concat joins them.
                result.Append(string.Concat(md5ByteArr.SelectMany(x => x.ToString("X2"))));


                var uploadTag = result.ToString();

                // Form fields sent along with the upload body; the uploaded-size query below uses
                // its own URL-style string.
                System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
                nvc.Add("FileName", OutFilePath);
                nvc.Add("crcCode", crc32);
                nvc.Add("uploadTag", uploadTag);
                nvc.Add("module", SubjectCode);
                nvc.Add("ext", Path.GetExtension(OutFilePath));

                string postUrl = BaseUrl + App.URL_CHECKED_INFO;
                // City mode and App.isOne "1" share the city query address and city session; the
                // header collection chosen here is reused for the upload request.
                if (IsFamous == App.LIVE_TYPE_CITY || App.isOne =="1")
                {

                    // Prefers the shared city session; otherwise falls back to this entity's own
                    // cookie.
                    if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                    {
                        headers.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                    }
                    else
                    {
                        headers.Add(CookieKey, CookieVal);
                    }
                    postUrl = CITY_HPST_URL + App.URL_CHECKED_INFO;
                }
                else
                {
                    // The application-wide cookie is used only when both name and value are set;
                    // otherwise this entity's own pair is sent.
                    if (!string.IsNullOrEmpty(App.cookieKey) && !string.IsNullOrEmpty(App.cookieVal))
                    {
                        headers.Add(App.cookieKey,App.cookieVal);
                    }
                    else
                    {
                        headers.Add(CookieKey, CookieVal);
                    }
                }

                // Asks the server how much of the file with this tag it already holds.
                string uploadRequestStr = "uploadTag=" + uploadTag + "&" + "file=" + OutFilePath;

                string respStr = null;
                // Stays 0 when the query fails, so the upload then restarts from the first byte.
                long uploadSize = 0;


                try
                {
                    respStr = httpUtilize.Post_WebClient(postUrl, uploadRequestStr, headers, null, null, null);
                    dynamic uploadedSize = JsonConvert.DeserializeObject(respStr);
                    logger.Debug("查询文件已传信息回复：" + respStr);


                    // Responses carry either a success flag or a numeric code; a missing flag is
                    // filled in from code, with 1 meaning success and anything else failure, so
                    // the check below sees a boolean.
                    if (uploadedSize.success == null)
                    {
                        if (uploadedSize.code == 1)
                        {
                            uploadedSize.success = true;
                        }
                        else
                        {
                            uploadedSize.success = false;
                        }
                    }
                    // An unsuccessful answer leaves uploadSize at 0 and shows no progress.
                    if (uploadedSize.success == false)
                    {
                        dispatcher.Invoke(new Action(() =>
                        {
                            UploadProgress = 0;

                        }));
                    }
                    else
                    {
                        dispatcher.Invoke(new Action(() =>
                        {
                            UploadProgress = 100 * uploadedSize.fileSize / Length;

                        }));
                        // The byte count the server reports becomes the offset the upload resumes
                        // from.
                        uploadSize = Convert.ToInt64((uploadedSize).fileSize);

                        logger.Debug(string.Format("查询文件{0}已上传大小：{1}", OutFilePath, uploadSize));
                    }


                }
                catch (System.Net.WebException e)
                {
                    // Keeps at most the first 200 characters of the reply in the log.
                    if (!string.IsNullOrEmpty(respStr))
                    {
                        var maxLength = Math.Min(200, respStr.Length);
                        respStr = respStr.Substring(0, maxLength);
                    }
                    logger.Error("查询文件已传信息异常: uploadTag=" + uploadTag + "\nrespStr:" + respStr);

                    dispatcher.Invoke(new Action(() =>
                    {
                        UploadProgress = 0;

                    }));
                    // Logs the details of the WebException through the shared helper.
                    jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, e, "查询文件已传信息异常");
                }
                catch (System.Exception e)
                {
                    if (!string.IsNullOrEmpty(respStr))
                    {
                        var maxLength = Math.Min(200, respStr.Length);
                        respStr = respStr.Substring(0, maxLength);
                    }
                    logger.Error("查询文件已传信息异常: uploadTag=" + uploadTag + "\nrespStr:" + respStr, e);

                    dispatcher.Invoke(new Action(() =>
                    {
                        UploadProgress = 0;
                    }));
                }

                // Upload address: BaseUrl plus the upload path, or in city mode and when App.isOne
                // is "1", with CityPath in between.
                postUrl = BaseUrl + App.URL_UPLOAD;
                if (IsFamous == App.LIVE_TYPE_CITY || App.isOne == "1")
                {
                    postUrl = BaseUrl + CityPath + App.URL_UPLOAD;
                }
                var uploadResult = "";
                // Skips the transfer when the file address is already known, so repeating a run
                // after a failed linking step does not upload the file again.
                if (string.IsNullOrEmpty(RemoteFileUrl))
                {
                    logger.Debug(string.Format("开始上传文件:{0}, upSize={1}", OutFilePath, uploadSize));

                    // Starts at byte uploadSize and passes this entity along with the headers and
                    // form fields built above.
                    uploadResult = httpUtilize.UploadFile(this, postUrl, OutFilePath, uploadSize, headers, nvc, Encoding.UTF8);
                    dynamic resdata = JsonConvert.DeserializeObject(uploadResult);
                    if (resdata.success == null)
                    {
                        if (resdata.code == 1)
                        {
                            resdata.success = true;
                        }
                        else
                        {
                            resdata.success = false;
                        }
                    }
                    if (resdata.success == false)
                    {
                        isFail = true;
                        // A failure while IsStop is set is treated as a pause rather than an
                        // error.
                        if (IsStop)
                        {
                            logger.Info("暂停上传" + VideoName + ";" + uploadResult);

                            dispatcher.Invoke(new Action(() =>
                            {
                                IsUploading = false;
                                FileType = "pause";
                                UploadProgress = 100 * resdata.uploadedsize / Length;
                            }));
                            // Returning still runs the finally block, which sees IsStop set,
                            // clears it and sets progress back to 0.
                            return true;
                        }

                        logger.Error("上传视频失败：" + VideoName + ";" + uploadResult);
                        dispatcher.Invoke(new Action(() =>
                        {
                            IsUploading = false;
                            FileType = "fail";
                        }));
                        // FileType stays "fail" because the finally block only resets progress and
                        // IsUploading when isFail is set.
                        return true;
                    }
                    else
                    {
                        dispatcher.Invoke(new Action(() =>
                        {
                            // Recorded on the dispatcher thread so bindings see the new address;
                            // later steps read it as playPath or imgPath.
                            RemoteFileUrl = resdata.url.ToString();
                        }));
                    }
                }
                else
                {
                    logger.Debug("文件已上传：" + RemoteFileUrl);
                }

                // Question mode: attaches the uploaded file to QuestionId as type 30 and never
                // performs the media save below.
                if (App.isOne == "1" && QuestionId != null)
                {
                    var saveNvc = new System.Collections.Specialized.NameValueCollection();
                    if (!string.IsNullOrEmpty(App.IS_GREEN))
                    {
                        saveNvc.Add("env", "green");
                    }
                    string saveUrl = BaseUrl + App.cityPath + App.URL_SAVEIMAGE;
                    // Uses the cached city session when present; otherwise fetches a city token
                    // once and stores it in App.CITY_TOKEN_SESSIONID4CITY for later requests.
                    if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                    {
                        saveNvc.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                    }
                    else
                    {
                        Helper.HttpHelper httpHelper3 = new Helper.HttpHelper(App.BASE_URL);
                        App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + httpHelper3.CityToken(null);
                        saveNvc.Add(App.cookieKey,App.CITY_TOKEN_SESSIONID4CITY);
                    }
                    // Links the file at display order 1 to the question.
                    string saveStr = "dispOrder=1&imgPath=" + RemoteFileUrl + "&imgType=30&questionId=" + QuestionId;
                    var saveResult = "";
                    try
                    {
                        saveResult = httpUtilize.Post_WebClient(saveUrl, saveStr, saveNvc, null, null, null);
                        dynamic saveResultData = JsonConvert.DeserializeObject(saveResult);
                        // Here code 0 means failure; NOT_LOGGED is logged separately, but no new
                        // login is attempted in this path.
                        if (saveResultData.code == 0)
                        {
                            if (saveResultData.bizCode == "NOT_LOGGED")
                            {
                                logger.Error("视频关联问题错误:未登录");
                            }
                            else
                            {
                                logger.Error("视频关联问题错误" + saveResultData.msg);
                            }
                            dispatcher.Invoke(new Action(() =>
                            {
                                FileType = "savefail";
                            }));
                            isFail = true;
                        }
                    }
                    catch (WebException e)
                    {
                        if (!string.IsNullOrEmpty(saveResult))
                        {
                            var maxLength = Math.Min(200, saveResult.Length);
                            saveResult = saveResult.Substring(0, maxLength);
                        }
                        isFail = true;
                        dispatcher.Invoke(new Action(() =>
                        {
                            FileType = "savefail";

                        }));
                        jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, e, "图片关联问题错误");
                    }
                    catch (System.Exception e)
                    {
                        if (!string.IsNullOrEmpty(saveResult))
                        {
                            var maxLength = Math.Min(200, saveResult.Length);
                            saveResult = saveResult.Substring(0, maxLength);
                        }
                        isFail = true;
                        dispatcher.Invoke(new Action(() =>
                        {
                            FileType = "savefail";
                        }));
                        logger.Error("图片关联问题错误,", e);
                    }
                    // Always returns after the question step; whether the run counts as success is
                    // settled by isFail in finally.
                    return true;

                }

                //调用资源库保存对象
                var nvc1 = new System.Collections.Specialized.NameValueCollection();
                // Default media save address, with isAjax=true in the query string.
                var postMediaUrl = BaseUrl + App.URL_LIVE_RES + "?isAjax=true";
                // Only city mode switches to the city saveMedia address; App.isOne alone does not,
                // unlike the upload address above.
                if (IsFamous == App.LIVE_TYPE_CITY)
                {

                    // In city mode only the city session is sent; there is no fallback to this
                    // entity's own cookie.
                    if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                    {
                        nvc1.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                    }
                   postMediaUrl = BaseUrl + CityPath + "/live4city/uploadRes/saveMedia?isAjax=true";
                }
                else
                {
                    if (!string.IsNullOrEmpty(App.cookieKey) && !string.IsNullOrEmpty(App.cookieVal))
                    {
                        nvc1.Add(App.cookieKey, App.cookieVal);
                    }
                    else
                    {
                        nvc1.Add(CookieKey, CookieVal);
                    }
                }
                if (!string.IsNullOrEmpty(App.IS_GREEN))
                {
                    nvc1.Add("env", "green");
                }
                // resSize is the file size in bytes, and mediaDurationMS drops the fraction of
                // EslipsTime, so 12345.9 ms is sent as 12345.
                string mediaReqParam = string.Format("liveCourseCode={0}&resName={1}&&timeOrder={2}&suffix=.mp4&resSize={3}&playPath={4}&mediaDurationMS={5}&isAjax=true",
                    LiveCourseCode,
                    VideoName,
                    TimeOrder,
                    new FileInfo(OutFilePath).Length,
                    RemoteFileUrl,
                    (long)EslipsTime);
                logger.Debug("开始资源关联：parameter=" + mediaReqParam);

                string mediaRespStr = "";
                try
                {
                    mediaRespStr = httpUtilize.Post_WebClient(postMediaUrl, mediaReqParam, nvc1, null, null, null);
                    logger.Debug("资源关联结束：rs=" + mediaRespStr);
                    dynamic resdata = JsonConvert.DeserializeObject(mediaRespStr);

                    if (resdata.success == null)
                    {
                        if (resdata.code == 1)
                        {
                            resdata.success = true;
                        }
                        else
                        {
                            resdata.success = false;
                        }
                    }
                    if (resdata.success == false)
                    {
                        // An expired session triggers Login, which logs in again and repeats this
                        // media save itself.
                        if (resdata.bizCode == "NOT_LOGGED")
                        {
                            // When Login succeeds, isFail stays false and the run ends as success;
                            // when it fails, the entity is marked "savefail".
                            if (!Login(dispatcher))
                            {
                                logger.Error("关联资源中心错误:未登录" + resdata.msg);

                                dispatcher.Invoke(new Action(() =>
                                {
                                    FileType = "savefail";
                                }));
                                isFail = true;
                                return true;
                            }
                        }
                        else if (resdata.msg != null && resdata.msg.ToString().Contains("未授权"))
                        {
                            // A message containing "未授权" gets the same treatment as NOT_LOGGED,
                            // but a failed login here does not return early; the return below ends
                            // the run either way.
                            if (!Login(dispatcher))
                            {
                                logger.Error("关联资源中心错误:未登录" + resdata.msg);

                                dispatcher.Invoke(new Action(() =>
                                {
                                    FileType = "savefail";
                                }));
                                isFail = true;
                            }
                        }
                        else
                        {
                            logger.Error("关联资源中心错误" + resdata.msg);

                            dispatcher.Invoke(new Action(() =>
                            {
                                FileType = "savefail";
                            }));
                            isFail = true;
                        }
                        // Every unsuccessful save ends the run here; only a successful save falls
                        // through to the final return.
                        return true;
                    }
                }
                catch (WebException e)
                {
                    if (!string.IsNullOrEmpty(mediaRespStr))
                    {
                        var maxLength = Math.Min(200, mediaRespStr.Length);
                        mediaRespStr = mediaRespStr.Substring(0, maxLength);
                    }
                    // A transport error in the media save counts as a failed run, and FileType
                    // shows "savefail".
                    isFail = true;

                    dispatcher.Invoke(new Action(() =>
                    {
                        FileType = "savefail";
                    }));
                    logger.Error("关联资源中心错误, parameter=" + mediaReqParam + "\nrespStr:" + mediaRespStr);
                    jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, e, "关联资源中心错误");
                }
                catch (System.Exception e)
                {
                    if (!string.IsNullOrEmpty(mediaRespStr))
                    {
                        var maxLength = Math.Min(200, mediaRespStr.Length);
                        mediaRespStr = mediaRespStr.Substring(0, maxLength);
                    }
                    isFail = true;

                    dispatcher.Invoke(new Action(() =>
                    {
                        FileType = "savefail";
                    }));
                    logger.Error("关联资源中心错误, parameter=" + mediaReqParam + "\nrespStr:" + mediaRespStr, e);
                }
            }
            catch (System.Exception e)
            {
                // Catches anything not handled by the inner blocks, such as the CRC, the upload or
                // parsing its reply, and marks the entity "fail".
                logger.Error("上传视频异常", e);
                isFail = true;
                dispatcher.Invoke(new Action(() =>
                {
                    IsUploading = false;
                    FileType = "fail";
                }));
            }
            finally
            {
                // Runs after every return above; the three branches below are exclusive and decide
                // the final UI state.
                dispatcher.Invoke(new Action(() =>
                {
                    // A stop overrides both success and failure: IsStop is cleared so the next
                    // UploadFile call starts normally.
                    if (IsStop)
                    {
                        IsUploading = false;
                        UploadProgress = 0;
                        IsStop = false;
                        FileType = "pause";
                        return;
                    }

                    // Success sets IsEnd, stamps SussTime with the local time, and shows a tray
                    // balloon when the launcher window exists.
                    if (!isFail)
                    {
                        UploadProgress = 100;
                        FileType = "success";
                        IsEnd = true;
                        IsUploading = false;
                        SussTime = DateTime.Now.ToString();
                        App.LauncherWindow?.notifyIcon.ShowBalloonTip(1000, "温馨提示", (this.VideoName+"视频上传成功"), System.Windows.Forms.ToolTipIcon.None);
                    }
                    else
                    {
                        // FileType is left as set by the failing step, so "fail" and "savefail"
                        // stay visible.
                        UploadProgress = 0;
                        IsUploading = false;
                    }

                }));

            }

            // Reached after a normal finish or a caught exception; in both cases the outcome is in
            // the properties.
            return true;

        }

        /// <summary>
        /// Only changes flags on the dispatcher thread; UploadFile reads IsStop after the upload
        /// call returns and again in its finally block.
        /// </summary>
        public void StopUpload(Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
            {

                IsUploading = false;
                // Must be set before UploadFile's finally block runs for the run to end as a pause
                // instead of success or failure.
                IsStop = true;
                FileType = "pause";

            }));

        }

        /// <summary>
        /// 免密登录
        /// </summary>
        /// <param name="dispatcher"></param>
        /// <returns></returns>
        public bool Login(Dispatcher dispatcher)
        {
            // Logs in again without a password and, on success, repeats the media save; it returns
            // true only when that save succeeds, and false on a null login reply, a failed save or
            // any exception.
            HttpUtilize httpUtilize = new HttpUtilize();

            //msdn上的毫秒级随机数生成方法：获得自 1970 年 1 月 1 日 00:00（UTC）到指定时间的时间间隔总毫秒数。
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Milliseconds since the Unix epoch, taken by subtracting the UTC epoch from the UTC
            // current time; it goes into both the hash and the request.
            long timestamp = (long)(DateTime.UtcNow - startTime).TotalMilliseconds;
            Console.WriteLine(timestamp);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            string theString = "";

            string mLoginAccount = "";

            // The application-wide account wins over this entity's LoginAccount.
            if (!string.IsNullOrEmpty(App.loginAccount))
            {
                theString = App.loginAccount + App.tokenKey + timestamp;

                mLoginAccount = App.loginAccount;
            }
            else
            {
                theString = LoginAccount + App.tokenKey + timestamp;

                mLoginAccount = LoginAccount;
            }

          
             
            StringBuilder result = new StringBuilder();

            // The token is the MD5 of account, App.tokenKey and timestamp concatenated in that
            // order, sent below as 32 lowercase hex digits.
            var md5ByteArr = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(theString));

            result.Append(string.Concat(md5ByteArr.SelectMany(x => x.ToString("X2"))));


            // deviceType is fixed at 11, and areaCode comes from App.
            string loginReqParam = string.Format("loginAccount={0}&areaCode={1}&token={2}&timestamp={3}&deviceType=11", mLoginAccount, App.areaCode, result.ToString().ToLower(), timestamp);
            string postUrl = BaseUrl + App.URL_PATH_LOGIN;
            try
            {
                // A non-null reply is taken as the new web session id.
                string respStr = httpUtilize.PostLogin_WebClient(postUrl, loginReqParam, null, null, null, null);
                if (respStr != null)
                {
                    // Stored application-wide, so every later request that uses App.cookieVal,
                    // including other entities, sends the new session.
                    App.cookieVal = "_sessionid4web_=" + respStr;
                    // Same media parameters as the save in UploadFile, so the retry registers the
                    // same resource.
                    string param = string.Format("liveCourseCode={0}&resName={1}&timeOrder={2}&suffix=.mp4&resSize={3}&playPath={4}&mediaDurationMS={5}&isAjax=true",
                    LiveCourseCode,
                    VideoName,
                    TimeOrder,
                    new FileInfo(OutFilePath).Length,
                    RemoteFileUrl,
                    (long)EslipsTime);
                    string postParam1 = BaseUrl + App.URL_LIVE_RES + "?isAjax=true";
                    var nvc1 = new System.Collections.Specialized.NameValueCollection();
                    // City mode also fetches a fresh city token from BaseUrl and caches it in
                    // App.CITY_TOKEN_SESSIONID4CITY before the save.
                    if (IsFamous == App.LIVE_TYPE_CITY)
                    {
                        Helper.HttpHelper httpHelper3 = new Helper.HttpHelper(BaseUrl);
                        App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + httpHelper3.CityToken(BaseUrl);
                        if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                        {
                            nvc1.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                        }

                        postParam1 = BaseUrl + CityPath + "/live4city/uploadRes/saveMedia?isAjax=true";
                    }
                    else
                    {
                        // Pairs the new session value with App.cookieKey, or with this entity's
                        // CookieKey when that name is empty.
                        if (!string.IsNullOrEmpty(App.cookieKey))
                        {
                            nvc1.Add(App.cookieKey, App.cookieVal);
                        }
                        else
                        {
                            nvc1.Add(CookieKey, App.cookieVal);
                        }
                    }
                    if (!string.IsNullOrEmpty(App.IS_GREEN))
                    {
                        nvc1.Add("env", "green");
                    }
                    try
                    {
                        // Success is read with the same success-or-code rule used in UploadFile.
                        dynamic resData = JsonConvert.DeserializeObject(httpUtilize.Post_WebClient(postParam1, param, nvc1, null, null, null));

                        if (resData.success == null)
                        {
                            if (resData.code == 1)
                            {
                                resData.success = true;
                            }
                            else
                            {
                                resData.success = false;
                            }
                        }
                        // A failed retry marks "savefail" here; the caller in UploadFile then sets
                        // isFail.
                        if (resData.success == false)
                        {
                            logger.Error("关联资源中心错误" + resData.msg);
                            dispatcher.Invoke(new Action(() =>
                            {
                                FileType = "savefail";
                            }));
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    catch (WebException e)
                    {
                        if (!string.IsNullOrEmpty(respStr))
                        {
                            var maxLength = Math.Min(200, respStr.Length);
                            respStr = respStr.Substring(0, maxLength);
                        }
                        dispatcher.Invoke(new Action(() =>
                        {
                            FileType = "savefail";
                        }));
                        jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, e, "关联资源中心错误");
                        return false;
                    }
                    catch (Exception e)
                    {
                        if (!string.IsNullOrEmpty(respStr))
                        {
                            var maxLength = Math.Min(200, respStr.Length);
                            respStr = respStr.Substring(0, maxLength);
                        }
                        dispatcher.Invoke(new Action(() =>
                        {
                            FileType = "savefail";
                        }));
                        logger.Error("关联资源中心错误", e);
                        return false;
                    }
                }
                // A null login reply counts as a failed login without changing FileType.
                return false;
            }
            catch (WebException t)
            {
                // Transport errors during login are logged and reported as false, leaving the
                // caller to mark the failure.
                jaltatro.HelpWindows.HttpUtilize.WebExceptionLogger(logger, t, "Login免密登录错误");
                return false;
            }
            catch (Exception e)
            {
                logger.Error("Login免密登录错误", e);
                return false;
            }

        }


        #pragma warning restore
    }
}
