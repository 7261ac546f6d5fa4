/*
 * Runs the sign-in sequence a client goes through before it can use a live room, and reports each
 * outcome as an AuthenticationResultInfo rather than throwing. StartAuthentication asks the
 * authentication service whether entry is allowed, either with the app's room and user values or
 * with a join code, and maps service error codes to result values. AfterAuth then turns the
 * returned live status into a refusal dialog or into entry. EnterLiveRoom fetches an IM signature,
 * configures the IM client, copies room settings into the shared App and InteractiveInfo state,
 * and connects. WaitForceOffline is a separate call that asks the room service to force users
 * offline and returns whether it succeeded.
 */
using jaltatro.Common;
using jaltatro.Entity.Room;
using LorvoTix.CommonInfo;
using LorvoTix.Service;
using SelveVia.Const;
using log4net;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace LorvoTix.Help
{
    /// <summary>
    /// 鉴权Helper
    /// </summary>
    public class AuthenticationHelper
    {
        /// <summary>
        /// One logger shared by every method; its name is the tag on all entries written here,
        /// including the serialized service responses.
        /// </summary>
        ILog logger = LogManager.GetLogger("AuthenticationHelper");
        /// <summary>
        /// 鉴权过程监听
        /// </summary>
        /// <param name="step"></param>
        public delegate void OnAuthenticationStepChangedHandler(AuthenticationStep step);
        /// <summary>
        /// 监听鉴权过程
        /// </summary>
        public event OnAuthenticationStepChangedHandler OnAuthenticationStepChanged;
        /// <summary>
        /// 踢人的次数
        /// </summary>
        public int ForceCount { get; set; } = 1;

        /// <summary>
        /// Owner window for the modal dialogs AfterAuth shows, so they stay on top of the caller's
        /// window.
        /// </summary>
        Window hostWin;
        /// <summary>
        /// 直播间服务
        /// </summary>
        RoomService roomService;
        /// <summary>
        /// 鉴权服务
        /// </summary>
        AuthenticationService authenticationService;
        /// <summary>
        /// The window passed in is used only as the dialog owner in AfterAuth; nothing here reads
        /// it before a refusal status comes back.
        /// </summary>
        public AuthenticationHelper(Window window)
        {
            this.hostWin = window;
            // Both services are built once per helper and reused by StartAuthentication and
            // EnterLiveRoom; the null argument is passed to each constructor as it stands.
            roomService = new RoomService(null);
            authenticationService = new AuthenticationService(null);
        }

        /// <summary>
        /// 开始鉴权流程
        /// </summary>
        /// <returns></returns>
        public async Task<AuthenticationResultInfo> StartAuthentication()
        {
            try
            {
                // A fresh id for each call. It goes to the authentication request and, if entry
                // proceeds, is stored in App.authSessionId by AfterAuth, so a retry sends a
                // different id.
                var authSessionId = Guid.NewGuid().ToString();
                string timGroupId = null;
                // These stay at their defaults until a successful response fills them. A
                // liveAuthStatus of 0 matches none of the refusal cases in AfterAuth, so it leads
                // straight into EnterLiveRoom.
                int liveAuthStatus = 0;
                long messageSequence = 0;

                #region 用户进入直播间的鉴权流程
                // An empty or null join code selects the direct path, which sends the room, user
                // and device values already held in App. Any non-empty code selects the join-code
                // path below, which gets those identity values from the server.
                if (string.IsNullOrEmpty(App.AppParams.JoinCode))
                {
                    //调用直播服务鉴权是否允许进入直播间
                    var auth = await authenticationService.RoomAuthentication(App.roomId, App.userCode, App.userRole, App.userName, App.avatar, App.deviceType
                        , App.partnerId, App.userCode, null, authSessionId, App.bizData);
                    // Serializing the response only feeds the log, so a failure here is logged and
                    // swallowed and does not stop the authentication.
                    try
                    {
                        var strAuth = JsonHelper.ToJson(auth);
                        logger.Info("鉴权返回值：" + strAuth);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("鉴权获取返回值错误" + ex.Message, ex);
                    }
                    // A null response, which the direct path treats as a failed service call, ends
                    // with AuthFailed and no error code or message.
                    if (auth == null)
                    {
                        logger.Info("签权接口调用失败");
                        return new AuthenticationResultInfo() { Result = AuthenticationResult.AuthFailed };
                    }

                    // A code of 1 is the only success on this path. The status, IM group id and
                    // message sequence are kept for AfterAuth, except that a status of 6 stops
                    // here with EntryTimeError.
                    if (auth.code == 1)
                    {
                        liveAuthStatus = auth.data.liveAuthStatus;
                        timGroupId = auth.data.groupId;
                        messageSequence = auth.data.messageSequence;
                        if (auth.data != null)
                        {
                            if (auth.data.liveAuthStatus == 6)
                            {
                                return new AuthenticationResultInfo()
                                {
                                    Result = AuthenticationResult.EntryTimeError
                                };
                            }
                        }
                    }
                    else
                    {
                        // Each failure code gets its own result. 700100003 maps to
                        // SystemTimeError, and any other code maps to AuthFailed with the server's
                        // code and message, unless the returned data still carries status 6.
                        if (auth.code == 700100003)
                        {
                            return new AuthenticationResultInfo()
                            {
                                Result = AuthenticationResult.SystemTimeError,
                                ErrorCode = auth.code.Value,
                                ErrorMsg = auth.msg
                            };
                        }
                        else
                        {
                            // A failed response can still carry data. A status of 6 takes priority
                            // over the generic AuthFailed, so the caller can tell an entry-time
                            // refusal from other failures.
                            if (auth.data != null)
                            {
                                if (auth.data.liveAuthStatus == 6)
                                {
                                    return new AuthenticationResultInfo()
                                    {
                                        Result = AuthenticationResult.EntryTimeError
                                    };
                                }
                            }
                            return new AuthenticationResultInfo()
                            {
                                Result = AuthenticationResult.AuthFailed,
                                ErrorCode = auth.code.Value,
                                ErrorMsg = auth.msg
                            };
                        }
                    }
                }
                else
                {
                    //调用直播服务鉴权是否允许进入直播间
                    var auth = await authenticationService.RoomJoinCodeAuthentication(App.AppParams.JoinCode, App.AppParams.UserName, authSessionId, App.AppParams.UserCode);
                    // The join-code path has the same null handling as the direct path, with its
                    // own log text so the two can be told apart.
                    if (auth == null)
                    {
                        logger.Info("签权接口调用失败:参加码");
                        return new AuthenticationResultInfo() { Result = AuthenticationResult.AuthFailed };
                    }

                    // This path tests the success flag instead of comparing code with 1.
                    if (auth.success)
                    {
                        liveAuthStatus = auth.data.liveAuthStatus;
                        timGroupId = auth.data.groupId;
                        messageSequence = auth.data.messageSequence;
                        // The server decides the room, user code and role for a join code. They
                        // are written to both App and App.AppParams before anything else runs,
                        // because GetTimUserSig and the IM setup in EnterLiveRoom read
                        // App.userCode and App.roomId. The user name comes from the launch
                        // parameters, not the response.
                        App.roomId = auth.data.roomId;
                        App.userCode = auth.data.liveUserCode;
                        App.userRole = auth.data.roleType;
                        App.userName = App.AppParams.UserName;
                        App.AppParams.RoomId = App.roomId;
                        App.AppParams.UserCode = App.userCode;
                        App.AppParams.UserRole = App.userRole;
                        App.AppParams.UserName = App.userName;
                        if (auth.data != null)
                        {
                            if (auth.data.liveAuthStatus == 6)
                            {
                                return new AuthenticationResultInfo()
                                {
                                    Result = AuthenticationResult.EntryTimeError
                                };
                            }
                        }
                    }
                    else
                    {
                        // 100100203 maps to JoinCodeExpire. That result exists only on this path;
                        // the rest of the error mapping matches the direct path.
                        if (100100203 == auth.code)
                        {
                            return new AuthenticationResultInfo()
                            {
                                Result = AuthenticationResult.JoinCodeExpire,
                                ErrorCode = auth.code.Value,
                                ErrorMsg = auth.msg
                            };
                        }
                        else if (auth.code == 700100003)
                        {
                            return new AuthenticationResultInfo()
                            {
                                Result = AuthenticationResult.SystemTimeError,
                                ErrorCode = auth.code.Value,
                                ErrorMsg = auth.msg
                            };
                        }
                        else
                        {
                            if (auth.data != null)
                            {
                                if (auth.data.liveAuthStatus == 6)
                                {
                                    return new AuthenticationResultInfo()
                                    {
                                        Result = AuthenticationResult.EntryTimeError
                                    };
                                }
                            }
                            return new AuthenticationResultInfo()
                            {
                                Result = AuthenticationResult.AuthFailed,
                                ErrorCode = auth.code.Value,
                                ErrorMsg = auth.msg
                            };
                        }
                    }
                }
                #endregion

                // Both paths reach this point only on success without status 6. AfterAuth then
                // decides between a refusal and entering the room.
                var resultInfo = await AfterAuth(liveAuthStatus, timGroupId, authSessionId, messageSequence);
                return resultInfo;
            }
            catch (Exception ex)
            {
                // Any exception from either path, from AfterAuth or from EnterLiveRoom ends up
                // here, so callers always get a result object, with OtherError, rather than an
                // exception.
                logger.Error("ConnectWebSocket:" + ex.Message, ex);
                return new AuthenticationResultInfo()
                {
                    Result = AuthenticationResult.OtherError
                };
            }
        }

        /// <summary>
        /// 强制下线
        /// </summary>
        /// <returns></returns>
        public async Task<bool> WaitForceOffline(int forceCount)
        {
            try
            {
                // The count comes from the parameter; the ForceCount property is not read by this
                // method.
                logger.Info("强制下线WaitForceOffline：" + forceCount);
                var roomService = new RoomService(null);
                var result = await roomService.ForceOffline(forceCount);
                try
                {
                    // If serializing the response for the log throws, the method returns false
                    // without looking at the response itself.
                    var strResult = JsonHelper.ToJson(result);
                    logger.Info("踢人反回值：" + strResult);
                }
                catch (Exception ex)
                {
                    logger.Error("踢人获取返回值错误" + ex.Message, ex);
                    return false;
                }
                // Only a non-null response with code 1 counts as success; a null response or any
                // other code returns false.
                if (result != null && result.code == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("ConnectWebSocket:" + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 鉴权后续步骤
        /// </summary>
        /// <param name="liveAuthStatus"></param>
        /// <param name="groupId"></param>
        /// <param name="authSessionId"></param>
        /// <param name="messageSequence"></param>
        /// <returns></returns>
        private async Task<AuthenticationResultInfo> AfterAuth(int liveAuthStatus, string groupId, string authSessionId, long messageSequence)
        {
            //鉴权结果
            if (liveAuthStatus == 4)
            {
                // Status 4 is refused without a dialog, and the caller gets
                // AuthStatusError_Logined so it can decide what to show.
                logger.Info("已有老师登录");
                return new AuthenticationResultInfo()
                {
                    Result = AuthenticationResult.AuthStatusError_Logined
                };
            }
            else if (liveAuthStatus == 1)
            {
                // Statuses 1, 2 and 5 each show a blocking OK dialog owned by hostWin and then
                // return Exit. The dialog result is not used.
                MessageBoxResult result = jaltatro.CommonWindow.EvnevexMessageBox.ShowDialog("您已被请出直播间，请联系老师处理。", "友情提示", MessageBoxButton.OK, hostWin);
                return new AuthenticationResultInfo()
                {
                    Result = AuthenticationResult.Exit
                };
            }
            else if (liveAuthStatus == 2)
            {
                MessageBoxResult result = jaltatro.CommonWindow.EvnevexMessageBox.ShowDialog("该房间人数已满，请稍后再试！", "友情提示", MessageBoxButton.OK, hostWin);

                return new AuthenticationResultInfo()
                {
                    Result = AuthenticationResult.Exit
                };
            }
            else if (liveAuthStatus == 5)
            {
                MessageBoxResult result = jaltatro.CommonWindow.EvnevexMessageBox.ShowDialog("该节课程已经结束！", "友情提示", MessageBoxButton.OK, hostWin);
                return new AuthenticationResultInfo()
                {
                    Result = AuthenticationResult.Exit
                };
            }
            else
            {
                //把这些全局参数赋值
                App.timGroupId = groupId;
                // These globals must be set before EnterLiveRoom, because the IM client
                // configuration there reads App.timGroupId and App.messageSequence rather than
                // taking them as arguments.
                App.authSessionId = authSessionId;
                App.messageSequence = messageSequence;
                //直播间登录
                var enterResult = await EnterLiveRoom();
                return enterResult;
            }
        }

        /// <summary>
        /// 进入直播间
        /// </summary>
        /// <returns></returns>
        private async Task<AuthenticationResultInfo> EnterLiveRoom()
        {
            //无需踢人操作
            this.ForceCount = 0;
            //直接进入直播间
            logger.Info("直接登录");
            {
                //获得IM用户登录凭证
                var timUserSigEntity = await roomService.GetTimUserSig(App.partnerId, App.userCode);
                // The signature counts as valid if either the success flag is set or the code is
                // 1. Without it the IM client is never configured, and the method returns
                // GetTimSigError before room info is requested.
                if (timUserSigEntity != null && (timUserSigEntity.success || timUserSigEntity.code == 1))
                {
                    //初始化IM客户端
                    var imParam = App.GetAppParamIm();
                    // The IM client is only configured here; Connect is called at the end, after
                    // the room settings are loaded, so a failed room-info request leaves a
                    // configured but unconnected client.
                    App.ImClient.InitConfig(new SelveVia.Entity.Param.EvnevexTimInitParams()
                    {
                        AppParam = imParam,
                        SdkAppId = App.TimSdkAppId,
                        TimUserId = App.userCode,
                        GroupId = App.timGroupId,
                        TimUserSig = timUserSigEntity.data,
                        MessageSequence = App.messageSequence
                    });
                }
                else
                {
                    logger.Error("获得用户Sig失败");
                    return new AuthenticationResultInfo()
                    {
                        Result = AuthenticationResult.GetTimSigError
                    };
                }

                //获取直播间信息
                RoomEntity roomEntity = await roomService.GetRoomInfo();
                // Room info is used only when the response, its data and code 1 are all present;
                // anything else returns GetRoomInfoError before any room setting is copied.
                if (roomEntity != null && roomEntity.data != null && roomEntity.code == 1)
                {
                    logger.Info("鉴权：获取直播间信息成功");
                    // Listeners hear of this step before the room settings below are copied into
                    // InteractiveInfo, so a handler that reads those values at this point sees
                    // earlier ones.
                    OnAuthenticationStepChanged?.Invoke(AuthenticationStep.GetRoomInfoSuccess);
                    InteractiveInfo.LiveRoomInfo = roomEntity.data;
                    InteractiveInfo.ImageSendPermissions = roomEntity.data.imageSendPermissions;

                    //加载直播的模板
                    App.screenMode = roomEntity.data.roomTemplate;
                    // A room name already set in App is kept; the server's name fills it only when
                    // it is empty.
                    if (string.IsNullOrEmpty(App.roomName))
                    {
                        App.roomName = roomEntity.data.roomName;
                    }

                    //公告
                    InteractiveInfo.LiveRoomNotice = roomEntity.data.liveRoomNotice;

                    

                    //cdn图片域名
                    App.cdnUrl = roomEntity.data.acceleratedDomain;
                    
                    //logo下载
                    if (roomEntity.data.flagAllowLogo == 1)
                    {
                        // A logo path already held in InteractiveInfo is reused without a new
                        // download. The file path is the logo URL with /assetsView in front, so a
                        // logoURL of /a/b.png becomes /assetsView/a/b.png before the CDN helper
                        // builds the full address.
                        if (string.IsNullOrEmpty(InteractiveInfo.LogoUri))
                        {
                            //占位图片统一presentation的下载方法
                            string filePath = "/assetsView" + roomEntity.data.logoURL;
                            var logoUrl = jaltatro.Help.CdnUrlHelper.GetAuthorizedCdnUrl(App.serverUrl, roomEntity.data.acceleratedDomain, filePath);
                            logger.Info("获得logoUrl=" + logoUrl);
                            var logoPath = jaltatro.Help.Upload.HttpUploadDown.DownLoadFileByFullUrl(logoUrl, App.roomId, roomEntity.data.logoURL);
                            // The logo is kept only if the returned path is non-empty and the file
                            // exists on disk; otherwise LogoUri is cleared so no missing image is
                            // shown.
                            if (!string.IsNullOrEmpty(logoPath) && System.IO.File.Exists(logoPath))
                            {
                                InteractiveInfo.LogoUri = logoPath;
                                logger.Info("初始化下载logo文件成功：url=" + logoUrl + ", filepath=" + logoPath);
                            }
                            else
                            {
                                InteractiveInfo.LogoUri = null;
                                logger.Info("初始化下载logo文件失败：url=" + logoUrl);
                            }
                        }
                    }
                    else
                    {
                        InteractiveInfo.LogoUri = null;
                    }

                    //水印下载
                    if (roomEntity.data.flagAllowWaterMark == 1)
                    {
                        // With an empty watermark value no download happens and the watermark
                        // paths keep whatever they held before, but the two positions below are
                        // still updated.
                        if (!string.IsNullOrEmpty(roomEntity.data.waterMark))
                        {
                            //占位图片统一presentation的下载方法
                            string filePath = "/assetsView" + roomEntity.data.waterMark;
                            var waterMarkUrl = jaltatro.Help.CdnUrlHelper.GetAuthorizedCdnUrl(App.serverUrl, roomEntity.data.acceleratedDomain, filePath);
                            logger.Info("获得watermarkUrl=" + waterMarkUrl);
                            var watermarkPath = jaltatro.Help.Upload.HttpUploadDown.DownLoadFileByFullUrl(waterMarkUrl, App.roomId, roomEntity.data.waterMark);
                            // Unlike the logo, only a non-empty path is checked here. A failed
                            // download falls back to the default watermark file for both screen
                            // and camera, so a watermark still appears when the room allows one.
                            if (!string.IsNullOrEmpty(watermarkPath))
                            {
                                InteractiveInfo.WatermarkUri = watermarkPath;
                                InteractiveInfo.CamWatermarkFilePath = watermarkPath;
                            }
                            else
                            {
                                InteractiveInfo.WatermarkUri = InteractiveInfo.DefaultWatermarkFilePath; 
                                InteractiveInfo.CamWatermarkFilePath = InteractiveInfo.DefaultWatermarkFilePath;
                            }
                            
                        }
                        // Positions are copied whenever watermarks are allowed, whether or not a
                        // file was downloaded.
                        InteractiveInfo.WatermarkScreenPostion = roomEntity.data.screenLocation;
                        InteractiveInfo.WatermarkCameraPostion = roomEntity.data.cameraLocation;
                    }
                    else
                    {
                        InteractiveInfo.WatermarkUri = null;
                        InteractiveInfo.CamWatermarkFilePath = null;
                    }

                    //聊天状态
                    if (roomEntity.data.flagAllowChat == 1)
                    {
                        InteractiveInfo.FlagAllowChat = true;
                    }
                    else
                    {
                        InteractiveInfo.FlagAllowChat = false;
                    }

                    // The lock status is a string, so only the exact text "1" locks the student
                    // screen; null, empty or any other text unlocks it.
                    if(roomEntity.data.screenLockStatus !=null && roomEntity.data.screenLockStatus== "1")
                    {
                        InteractiveInfo.IsStuLockScreen = true;
                    }
                    else
                    {
                        InteractiveInfo.IsStuLockScreen = false;
                    }

                    // Only a value of exactly 1 turns this on; any other value, such as 0 or 2,
                    // turns it off.
                    if (roomEntity.data.flagOpenMicConnect == 1)
                    {
                        InteractiveInfo.HandUpState = true;//开启全连麦
                    }
                    else
                    {
                        InteractiveInfo.HandUpState = false;//关闭全连麦
                    }

                    //是否开启直播
                    if (roomEntity.data.status == 20)
                    {
                        // Only a room status of 20 marks the class as started; every other status
                        // leaves IsStartClass false.
                        InteractiveInfo.IsStartClass = true;
                    }
                    else
                    {
                        InteractiveInfo.IsStartClass = false;
                    }
                    //是否开启摄像头
                    if (roomEntity.data.cameraStatus == "1")
                    {
                        // Camera status is compared as a string, so only the text "1" counts as
                        // on.
                        InteractiveInfo.IsStartCam = true;
                    }
                    else
                    {
                        InteractiveInfo.IsStartCam = false;
                    }
                    // This second check is the one that decides FlagAllowChat: only 0 disables
                    // chat, so any other value, such as 2, ends as true even though the earlier
                    // check set false.
                    if (roomEntity.data.flagAllowChat == 0)
                    {
                        InteractiveInfo.FlagAllowChat = false;
                    }
                    else
                    {
                        InteractiveInfo.FlagAllowChat = true;
                    }

                    // IsBlodLink is true only for 0, while HandUpState above is true only for 1. A
                    // value such as 2 leaves both false.
                    if (roomEntity.data.flagOpenMicConnect == 0)
                    {
                        InteractiveInfo.IsBlodLink = true;
                    }
                    else
                    {
                        InteractiveInfo.IsBlodLink = false;
                    }
                    InteractiveInfo.ImageSendPermissions = roomEntity.data.imageSendPermissions;

                    if (roomEntity.data.flagAllowHelp == 1)
                    {
                        // The help URL is exposed only when help is allowed; otherwise it is
                        // cleared so an earlier room's link is not kept.
                        InteractiveInfo.HelpUrl = roomEntity.data.helpUrl;
                    }
                    else
                    {
                        InteractiveInfo.HelpUrl = null;
                    }


                    //连接IM
                    var ret = App.ImClient.Connect();
                    // Connect is the last step, and its state alone decides success: the
                    // ConnectImSuccess or ConnectImFailed event fires first, then the result is
                    // returned.
                    if (ret == LoginState.Success)
                    {
                        logger.Info("鉴权：连接消息服务成功");
                        OnAuthenticationStepChanged?.Invoke(AuthenticationStep.ConnectImSuccess);
                        return new AuthenticationResultInfo()
                        {
                            Result = AuthenticationResult.Success
                        };
                    }
                    else
                    {
                        logger.Info("鉴权：连接消息服务失败");
                        OnAuthenticationStepChanged?.Invoke(AuthenticationStep.ConnectImFailed);
                        // Failures are split by LoginState. A TIM login failure and a group join
                        // failure get their own results, and any other non-success state becomes
                        // the generic ImConnectFailed.
                        if (ret == LoginState.TimLoginFailed)
                        {
                            logger.Error("IM连接失败：登录TIM失败");
                            return new AuthenticationResultInfo()
                            {
                                Result = AuthenticationResult.ImConnectFailed_TimLogin
                            };
                        }
                        else if (ret == LoginState.JoinGroupFailed)
                        {
                            logger.Error("IM连接失败：加入Group失败");
                            return new AuthenticationResultInfo()
                            {
                                Result = AuthenticationResult.ImConnectFailed_JoinGroup
                            };
                        }
                        else
                        {
                            logger.Error("IM连接失败");
                            return new AuthenticationResultInfo()
                            {
                                Result = AuthenticationResult.ImConnectFailed
                            };
                        }
                    }
                }
                else
                {
                    logger.Info("加载房间信息错误");
                    return new AuthenticationResultInfo()
                    {
                        Result = AuthenticationResult.GetRoomInfoError
                    };
                }
            }
        }
    }

    /// <summary>
    /// 鉴权结果结构
    /// </summary>
    public class AuthenticationResultInfo
    {
        /// <summary>
        /// 鉴权结果
        /// </summary>
        public AuthenticationResult Result { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg { get; set; }
    }
}
