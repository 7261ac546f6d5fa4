/*
 * Uploads a local screenshot to the server's screenshot endpoint and writes the server's reply
 * back onto the image entity held by the parameters. Both methods build the same URL from the base
 * URL, send the caller's cookie as a header, post the file through HttpUtilize and parse the JSON
 * reply dynamically. The first method trusts a success flag and stores the returned data as the
 * object id. The second also sends a CRC32 code and an MD5 tag derived from it, reads file
 * metadata from the first reply entry, and turns content-check rejections and any exception into a
 * false result.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ZaltaVex.Const;
using ZaltaVex.ParamEntity;
using jaltatro;
using jaltatro.Common;
using jaltatro.Entity.Room;
using jaltatro.HelpWindows;
using log4net;
using Newtonsoft.Json;

namespace ZaltaVex.Student
{
    public class StudentBusinessService : BaseBusinessService
    {
        ILog logger = LogManager.GetLogger("StudentBusinessService");

        public StudentBusinessService(BusinessPlatform platform, string baseUrl) : base(platform, baseUrl)
        {
        }

        /// <summary>
        /// 截图
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool UploadImg(UploadImgParams param)
        {
            HttpUtilize httpUtil = new HttpUtilize();
            NameValueCollection headerMap = new NameValueCollection();
            string reqUrl = null;
            reqUrl = this.baseUrl + UrlConst.URL_SCREENSHOT_UPLOAD;
            // The cookie key and value come straight from the caller, so the request carries
            // whatever session the caller is logged in with.
            headerMap.Add(param.cookieKey, param.cookieVal);
            MD5CryptoServiceProvider m = new MD5CryptoServiceProvider();
            CRC CRC32 = new CRC();
            string crcCode = CRC32.getCRC32(param.localImgEntity.LocalPath);
            string sDataMd5 = new string(m.ComputeHash(Encoding.UTF8.GetBytes(crcCode)).SelectMany(x => x.ToString("X2")).ToArray());
            NameValueCollection paramMap = new NameValueCollection();
            paramMap.Add("chunkFile", param.localImgEntity.LocalPath);
            paramMap.Add("module", "img_upload/live2t");
            paramMap.Add("ext", Path.GetExtension(param.localImgEntity.LocalPath));
            logger.Info("截图上传reqUrl：" + reqUrl);
            // No exception handling here, so a network failure or unparsable reply propagates to
            // the caller instead of returning false.
            string result = httpUtil.UploadFileImg(reqUrl, param.localImgEntity.LocalPath, 0, headerMap, paramMap, Encoding.UTF8);
            logger.Info("截图上传 resp：" + result);
            dynamic json = JsonConvert.DeserializeObject(result);
            if (json.success == true)
            {
                // The reply's data field is taken as the object id string; storing it on the
                // entity is the only way the caller learns the uploaded id.
                string id = json.data;
                param.localImgEntity.ObjectId = id;
                logger.Info(string.Format("截图上传成功 objectId={0}", id));
                return true;
            }
            else
            {
                logger.Error("上传图片" + param.localImgEntity.LocalPath + "的失败");
                return false;
            }
        }
        /// <summary>
        /// 截图-白板
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>

        public bool UploadBJYImg(UploadImgParams param)
        {
            // Any exception in the upload, parsing or field access, such as an empty data array,
            // is logged and reported as false.
            try
            {
                HttpUtilize httpUtil = new HttpUtilize();
                NameValueCollection headerMap = new NameValueCollection();
                string reqUrl = null;
                reqUrl = this.baseUrl + UrlConst.URL_SCREENSHOT_UPLOAD;
                headerMap.Add(param.cookieKey, param.cookieVal);
                //计算出文件的CRC32码，再由CRC32码生成MD5作为上传标识
                MD5CryptoServiceProvider m = new MD5CryptoServiceProvider();
                CRC CRC32 = new CRC();
                string crcCode = CRC32.getCRC32(param.localImgEntity.LocalPath);
                // Hashes the UTF-8 bytes of the CRC32 text and formats each of the 16 MD5 bytes as
                // two uppercase hex digits, giving a 32-character upload tag.
                string sDataMd5 = new string(m.ComputeHash(Encoding.UTF8.GetBytes(crcCode)).SelectMany(x => x.ToString("X2")).ToArray());
                NameValueCollection paramMap = new NameValueCollection();
                paramMap.Add("FileName", param.localImgEntity.LocalPath);
                paramMap.Add("crcCode", crcCode);
                paramMap.Add("uploadTag", sDataMd5);
                paramMap.Add("ext", Path.GetExtension(param.localImgEntity.LocalPath));
                logger.Info("截屏图片上传reqUrl：" + reqUrl);
                string result = httpUtil.UploadFileImg(reqUrl, param.localImgEntity.LocalPath, 0, headerMap, paramMap, Encoding.UTF8);
                logger.Info("截屏图片上传resp：" + result);
                dynamic json = JsonConvert.DeserializeObject(result);
                if (json.upoadFlag == true)
                {
                    // Only the first entry of the data array is used; its id, name, extension and
                    // length fill the entity.
                    var data = json.data[0];
                    param.localImgEntity.ObjectId = data.id;
                    param.localImgEntity.AttachmentName = data.filename;
                    param.localImgEntity.Suffix = data.fileext;
                    param.localImgEntity.AttachmentSize = data.filelength;
                    return true;
                }
                else
                {
                    // A false flag does not end the upload yet, because the first reply entry may
                    // still describe a stored file.
                    dynamic s = json.data[0];
                    // Any content check whose suggestion is not "pass" rejects the image, even
                    // when an id was also returned.
                    if (s.checkRes != null && s.checkRes.suggestion != "pass")
                    {
                        string checkJson = JsonHelper.ToJson(s);
                        string checkId = s.id;
                        logger.Error(string.Format("上传图片{0}存在敏感信息：{1}", param.localImgEntity.LocalPath, (object)s.checkRes.suggestionValue));
                        return false;
                    }
                    // With no rejecting check, a non-empty id is accepted and fills the entity
                    // exactly as the success branch does.
                    if (s.id != null && !"".Equals(s.id))
                    {
                        param.localImgEntity.ObjectId = s.id;
                        param.localImgEntity.AttachmentName = s.filename;
                        param.localImgEntity.Suffix = s.fileext;
                        param.localImgEntity.AttachmentSize = s.filelength;
                        return true;
                    }
                    // Reached when the reply has neither a rejecting check nor a usable id.
                    logger.Error("上传图片" + param.localImgEntity.LocalPath + "的id 失败");
                    return false;
                }
            }
            catch (System.Exception e)
            {
                logger.Error("截屏图片上传错误:" + e.Message, e);
                return false;
            }
        }
    }
}
