/*
 * Base class for the service classes. It gives each instance its own HttpHelper and lets
 * subclasses store key-value pairs in httpHelper.CommonParams, which the subclasses here fill in
 * their constructors. It also offers a helper that logs the URL, message and response body of a
 * failed web request.
 */
using jaltatro.Help.HttpHelper;
using System;
using System.IO;
using System.Net;
namespace LorvoTix.Service
{
    public class BaseService
    {
        /// <summary>
        /// Because this is an instance field, each service object has its own helper and its own
        /// set of common parameters.
        /// </summary>
        public HttpHelper httpHelper = new HttpHelper();
        /// <summary>
        /// 全局添加公共参数，所有请求均会带上
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddCommonParam(string key, string value)
        {
            // Null or empty values are dropped, which leaves any earlier value for that key in
            // place.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Setting an existing key overwrites its value, so a repeated key never reaches Add.
            if (httpHelper.CommonParams.ContainsKey(key))
            {
                httpHelper.CommonParams[key] = value;
            }
            else
            {
                httpHelper.CommonParams.Add(key, value);
            }
        }

        protected void LogWebException(log4net.ILog logger, Exception ex, string msg)
        {
            // Exceptions of any other type are ignored, and nothing is logged for them.
            if (ex is WebException)
            {
                WebException webEx = ex as WebException;
                var response = webEx.Response;
                string data = "【无response内容】";
                if (response != null)
                {
                    var stream = response.GetResponseStream();
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            data = sr.ReadToEnd();
                        }
                    }
                }
                string url = response != null && response.ResponseUri != null ? response.ResponseUri.AbsoluteUri : "";
                if (response != null)
                {
                    // The response is closed only after its body and URI have been read.
                    response.Close();
                }
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "网络请求异常：url=" + url + ", " + webEx.Message + "\n" + data;
                }
                else
                {
                    // For example, with msg "Save", the entry becomes "Save: url=" followed by the
                    // address, the exception message, a newline and the body.
                    msg = msg + ": url=" + url + ", " + webEx.Message + "\n" + data;
                }

                logger.Error(msg, webEx);
            }
        }
    }
}
