/*
 * Holds update metadata as a plain serializable data class: the app name, app and script versions,
 * a minimum required version, a Force integer, a description, the update file names and an MD5
 * string.
 */
using System;

namespace IxvoRix
{
    /// <summary>
    /// 升级信息（UpdateUrl返回的XML，缓存为updateInfo.data）
    /// </summary>
    [Serializable]
    public class UpdateInfo
    {
        public string AppName { get; set; }
        public Version AppVersion { get; set; }
        public Version JSAppVersion { get; set; }
        public Version RequiredMinVersion { get; set; }
        public int Force { get; set; }
        public string Desc { get; set; }
        public string UpdateFile { get; set; }
        public string UpdateJSFile { get; set; }
        public string MD5 { get; set; }
    }
}
