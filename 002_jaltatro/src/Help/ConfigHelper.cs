/*
 * Reads appSettings values with fallbacks and writes single items back to the executable's config
 * file, logging rather than throwing on failure.
 */
using log4net;
using System;
using System.Configuration;

namespace jaltatro.Help
{
    /// <summary>
    /// 读写程序配置文件的 appSettings
    /// </summary>
    public class ConfigHelper
    {
        private static ILog logger = LogManager.GetLogger("ConfigHelper");

        public static string GetAppSettings4String(string key, string defaultValue = "")
        {
            try
            {
                string value = ConfigurationManager.AppSettings[key];
                // A missing key and an empty value both return the default.
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }
            catch (Exception ex)
            {
                logger.Error("GetAppSettings4String Error:" + key + ", " + ex.Message);
                return defaultValue;
            }
        }

        public static bool GetAppSettings4Boolean(string key, bool defaultValue)
        {
            bool value;
            // bool.TryParse ignores case, so True and false parse, while 1 or yes fall back to the
            // default.
            return bool.TryParse(GetAppSettings4String(key), out value) ? value : defaultValue;
        }

        /// <summary>
        /// 保存一项配置，没有则新增
        /// </summary>
        public static void SaveAppSettinsItem(string key, string value)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (config.AppSettings.Settings[key] == null)
                {
                    config.AppSettings.Settings.Add(key, value);
                }
                else
                {
                    config.AppSettings.Settings[key].Value = value;
                }
                // Modified writes only changed settings; the refresh then drops the cached section
                // so later AppSettings reads see the new value.
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
                // The caller gets no sign that the save failed.
                logger.Error("SaveAppSettinsItem Error:" + key + ", " + ex.Message);
            }
        }
    }
}
