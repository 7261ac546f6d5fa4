/*
 * Describes one live room as the server sends it: identity and name, status and type codes, timing
 * strings, permission flags that are mostly 0/1 ints, branding, warm-up media, push addresses,
 * connection limits and virtual-attendance settings. Almost all members are plain auto-properties
 * that raise no notifications. Only isSelected raises PropertyChanged, and only on a real change,
 * so a bound room list refreshes its selection but not other fields. A new instance starts with
 * roomTemplate 10 and meetingMode 0.
 */
using System.ComponentModel;

namespace jaltatro.Entity.Room
{
    public class RoomInfo: INotifyPropertyChanged
    {
        /// <summary>
        /// Backs isSelected, so every room starts unselected.
        /// </summary>
        private bool _isSelected = false;
        /// <summary>
        /// 房间
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// The integer id and the string roomId are separate members; code that looks rooms up must
        /// use the one it was given.
        /// </summary>
        public string orgCode { get; set; }
        public string sysUserCode { get; set; }
        /// <summary>
        /// 直播间编码
        /// </summary>
        public string roomId { get; set; }
        /// <summary>
        /// 直播间名
        /// </summary>
        public string roomName { get; set; }
        /// <summary>
        /// 状态 1-未开始 2-进行中 3-结束 4-暂停中 
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// '直播室类型 1——普通直播间 2——大班课 3——小班课',
        /// </summary>
        public int roomType { get; set; }
        public int advanceTime { get; set; }
        /// <summary>
        /// startTime, deadline and endTime stay raw strings; nothing here parses or checks them.
        /// </summary>
        public string startTime { get; set; }
        public string deadline { get; set; }
        
        public string endTime { get; set; }
        /// <summary>
        /// 虚拟人数
        /// </summary>
        public long virtualUserNum { get; set; }
        /// <summary>
        /// 并发人数
        /// </summary>
        public long concurrencyNum { get; set; }
        /// <summary>
        /// 开启狱闭|禁言  0-关闭 1-开启禁言
        /// </summary>
        public int flagAllowChat { get; set; }
        /// <summary>
        /// 开启用户列表展示 0-关闭 1-开启
        /// </summary>
        public int flagAllowUserList { get; set; }
        /// <summary>
        /// 开启提问
        /// </summary>
        public int flagAllowQuestion { get; set; }
        /// <summary>
        /// 开启弹幕
        /// </summary>
        public int flagAllowBarrage { get; set; }
        /// <summary>
        /// 开启点赞
        /// </summary>
        public int flagAllowLike { get; set; }
        /// <summary>
        /// 开启红包
        /// </summary>
        public int flagAllowRedPackets { get; set; }
        /// <summary>
        /// 有效天数
        /// </summary>
        public int roomValidDays { get; set; }
        public string joinCode { get; set; }
        /// <summary>
        /// 是否允许互动 2允许发言  3禁言'
        /// </summary>
        public int allowSpeak { get; set; }
        public int flagDelete { get; set; }
        public string serverTime { get; set; }
        public long seconds { get; set; }
        /// <summary>
        /// 显示Logo-0否 1-是
        /// </summary>
        public int flagAllowLogo { get; set; }
        /// <summary>
        /// 直播间Logo
        /// </summary>
        public string logoURL { get; set; }
        /// <summary>
        /// 是否显示水印 0否 1是
        /// </summary>
        public int flagAllowWaterMark { get; set; }
        public string waterMark { get; set; }
        /// <summary>
        /// 大屏摄像头位置
        /// </summary>
        public int screenLocation { get; set; }
        /// <summary>
        /// 1-摄像头在屏幕上层 2-摄像头在屏幕下层 3-画中画
        /// </summary>
        public int cameraLocation { get; set; }
        /// <summary>
        /// 屏幕锁  空字符串-都解锁  锁院长-lock_dean 锁副院长-lock_vice_dean
        /// </summary>
        public string screenLockStatus { get; set; }
        /// <summary>
        /// 公告
        /// </summary>
        public string liveRoomNotice { get; set; }
        /// <summary>
        /// 图片发送权限:0-关闭图片互动 1-所有人 2-仅主播和助教
        /// </summary>
        public int imageSendPermissions { get; set; }
        public string cameraStatus { get; set; }
        /// <summary>
        /// 麦克风情况 1-不自由 单麦 2-自由 可多麦
        /// </summary>
        public int flagOpenMicConnect { get; set; }
        /// <summary>
        /// 开启求助 0-关闭 1-开启
        /// </summary>
        public int flagAllowHelp { get; set; }
        public string helpUrl { get; set; }
        /// <summary>
        /// 加速域名，教材文件访问使用,加速域名后路径不变
        /// </summary>
        public string acceleratedDomain { get; set; }
        /// <summary>
        /// The three media URLs are independent properties. warmType, by the meaning in its
        /// comment, tells which one applies: 1 for image, 2 for video, 3 for audio.
        /// </summary>
        public int flagAllowWarmBack { get; set; }
        public string videoURL { get; set; }
        public string imageURL { get; set; }
        public string audioURL { get; set; }
        /// <summary>
        /// 暖场类型 1-图片 2-视频 3-音频
        /// </summary>
        public int warmType { get; set; }
        /// <summary>
        /// 聊天频率
        /// </summary>
        public int? chatFrequency { get; set; }
        /// <summary>
        /// 开启倒计时
        /// </summary>
        public int flagOpenCountDown { get; set; }
        /// <summary>
        /// 直播间唯一标识，用于创建直播间链接
        /// </summary>
        public string roomCode { get; set; }
        /// <summary>
        /// Both push addresses are plain strings with no defaults, so they are null until the room
        /// data sets them.
        /// </summary>
        public string screenPushFlowAddress { get; set; }
        public string cameraPushFlowAddress { get; set; }
        public int maxMicConnectCount { get; set; }
        public int flagDisbandGroup { get; set; }
        public int delay { get; set; }
        public int flagDelay { get; set; }
        public int virtualThreshold { get; set; }
        public int virtualNumber { get; set; }
        /// <summary>
        /// This one is a double, while the related virtual settings beside it are ints.
        /// </summary>
        public double virtualPercent { get; set; }
        /// <summary>
        /// 开启敏感词过滤
        /// </summary>
        public int flagAllowSensitiveWord { get; set; }
        public string cameraImgUrl { get; set; }
        /// <summary>
        /// 直播间角色
        /// </summary>
        public int roomTemplate { get; set; } = 10;

        public string liveUserName { get; set; }
        public string timeStr { get; set; }


        /// <summary>
        /// The value is stored before PropertyChanged fires, so handlers read the new selection.
        /// Assigning the current value again raises nothing.
        /// </summary>
        public bool isSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                var isChanged = this._isSelected != value;
                this._isSelected = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isSelected"));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// 0-互动模式 1-演讲模式 2-研讨模式
        /// </summary>
        public int? meetingMode { get; set; } = 0;
    }
}
