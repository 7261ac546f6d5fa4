/*
 * Uploads whiteboard chunk files one at a time. Each file gets an upload tag made by taking an MD5
 * of its CRC32 string, and is sent to the chunked disk upload endpoint with cookie headers and
 * form fields. On success, the returned id, or the data element itself, is added to
 * whiteBoardInfoList in upload order, which later becomes the display order in
 * UploadAllWhiteBoardImg. A rejection that carries a non-pass content check is recorded through
 * SaveBlockLog. Each file has its own try block, so one failure does not stop the rest.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Clipboard = System.Windows.Clipboard;
using System.Windows.Media;
using Color = System.Drawing.Color;
using WindowState = System.Windows.WindowState;
using Process = System.Diagnostics.Process;
using System.Reflection;
using System.Data;
using IxvoRix.Helper;
using Newtonsoft.Json;
using jaltatro.Common;

namespace IxvoRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// 上传板书图片
        /// </summary>
        /// <param name="whiteEntityList"></param>
        private void UploadWhiteBoardImg(List<WhiteBoardUploadEntity> whiteEntityList)
        {
            foreach (WhiteBoardUploadEntity wite in whiteEntityList)
            {
                try
                {
                    //先把文件上传，获取上传结果
                    MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();
                    //CRC32
                    CRC crc = new CRC();
                    HttpUtilize up = new HttpUtilize();
                    System.Collections.Specialized.NameValueCollection header = new System.Collections.Specialized.NameValueCollection();

                    // The normal cookie is added here, and the city token below is added under the
                    // same key; NameValueCollection keeps both values under that key.
                    header.Add(App.cookieKey, App.cookieVal);
                    if (!string.IsNullOrEmpty(App.IS_GREEN))
                    {
                        header.Add("env", "green");
                    }
                    // The tag is the uppercase hex MD5 of the UTF-8 bytes of the CRC32 string, so
                    // the 16-byte hash gives 32 characters, and the same CRC string always gives
                    // the same tag.
                    string excErrors = crc.getCRC32(wite.ChunkFile);
                    string md5Val = new string(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(excErrors)).SelectMany(x => x.ToString("X2")).ToArray());
                    System.Collections.Specialized.NameValueCollection formKeyValue = new System.Collections.Specialized.NameValueCollection();
                    formKeyValue.Add("chunkFile", wite.ChunkFile);
                    formKeyValue.Add("module", wite.Module);
                    formKeyValue.Add("needCompress", "false");
                    formKeyValue.Add("uploadTag", md5Val);
                    formKeyValue.Add("ext", wite.Ext);


                    string hostUp = App.BASE_URL + App.cityPath + "/dataDepot/chunkedDiskUpload.shtml";
                    // Shares the cached city token with UploadAllWhiteBoardImg and fetches and
                    // caches one only when it is empty.
                    if (!string.IsNullOrEmpty(App.CITY_TOKEN_SESSIONID4CITY))
                    {
                        header.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                    }
                    else
                    {
                        HttpHelper httpUtil = new HttpHelper(App.BASE_URL);
                        App.CITY_TOKEN_SESSIONID4CITY = "_sessionid4city_=" + httpUtil.CityToken(null);
                        header.Add(App.cookieKey, App.CITY_TOKEN_SESSIONID4CITY);
                    }

                    dynamic d_up = JsonConvert.DeserializeObject(up.UploadFileImg(hostUp, wite.ChunkFile, 0, header, formKeyValue, Encoding.UTF8));

                    // Maps code to success when the success field is missing: code 1 becomes true
                    // and any other code false.
                    if (d_up.success == null)
                    {
                        if (d_up.code == 1)
                        {
                            d_up.success = true;
                        }
                        else
                        {
                            d_up.success = false;
                        }
                    }

                    // Success is decided by upoadFlag; the first data element supplies its id when
                    // it has one, and otherwise the element itself is stored as imgAddress.
                    if (d_up.upoadFlag == true)
                    {
                        var obj= d_up.data[0];
                        WhiteBoardInfoEntity info = new WhiteBoardInfoEntity();
                        info.coursewareName = wite.FileName;
                        if (obj.id !=null)
                        {
                            info.imgAddress = obj.id;
                        }else
                        {
                            info.imgAddress = obj;
                        }
                       
                        whiteBoardInfoList.Add(info);
                        logger.Info("板书的图片上传成功：imgAddress：" + obj);

                    }
                    else
                    {
                        // Only when the first element has a checkRes whose suggestion is not
                        // "pass" are its id and JSON passed to SaveBlockLog and its
                        // suggestionValue logged.
                        if (d_up.data != null && d_up.data[0].checkRes != null)
                        {
                            if (d_up.data[0].checkRes.suggestion != "pass")
                            {
                                string blockJson = JsonHelper.ToJson(d_up.data[0]);
                                string blockId = d_up.data[0].id;
                                SaveBlockLog(blockId, blockJson);
                                logger.Error("上传图片存在敏感信息：" + d_up.data[0].checkRes.suggestionValue);
                            }
                        }
                        logger.Error("获取课件图片" + App.tutorDownImgPath + "id 失败");
                    }


                }
                catch (Exception e)
                {
                    logger.Error("板书的图片上传失败" + wite.ChunkFile + "id 失败" + e.Message, e);
                }
            }

        }
    }
}
