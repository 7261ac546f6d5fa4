/*
 * Room settings response whose data carries flags, such as chat, user list, questions, barrage,
 * likes and red packets, along with the valid-day count, watermark, screen and camera locations,
 * callback URLs, domain and logo.
 */
namespace jaltatro.Entity.Room
{
    public class SettingLogoEntity:BaseEntity
    {
        public SettingLogoInfo data { get; set; }
    }

    public class SettingLogoInfo
    {
        public int id { get; set; }

        public string orgCode { get; set; }

        public int flagAllowChat { get; set; }

        public int flagAllowUserList { get; set; }

        public int flagAllowQuestion { get; set; }

        public int flagAllowBarrage { get; set; }

        public int flagAllowLike { get; set; }

        public int flagAllowRedPackets { get; set; }

        public int roomValidDays { get; set; }

        /// <summary>
        /// Read-only and has no backing field: it returns clientLogoURL, so setting clientLogoURL
        /// to some URL makes logoURL return that same URL, and nothing can set logoURL directly.
        /// </summary>
        public string logoURL { get
            {
                return clientLogoURL;
            }
        }
        public string waterMark { get; set; }

        public int screenLocation { get; set; }

        public int cameraLocation { get; set; }

        public int flagAllowWaterMark { get; set; }

        public int flagAllowSensitiveWord { get; set; }

        public int flagAllowWarmBack { get; set; }

        public int flagAllowLogo { get; set; }

        public int imageSendPermissions { get; set; }

        public string recordCallBackUrl { get; set; }

        public string operateCallBackUrl { get; set; }

        public string acceleratedDomain { get; set; }

        public string clientLogoURL { get; set; }

        public string clientLogoName { get; set; }
    }
}
