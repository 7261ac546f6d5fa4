/*
 * Keeps settings as JSON files in a JaltaTro folder under the user's application data: one for the
 * teacher, one for the student and one for no-more-show choices. Reads give null when a file is
 * missing or cannot be read, and write failures are only logged.
 */
using jaltatro.Common;
using jaltatro.Entity;
using log4net;
using System;
using System.IO;

namespace jaltatro.Help
{
    /// <summary>
    /// 设备等设置保存在用户目录下的 json 文件中，教师与学生各一份
    /// </summary>
    public class SettingsHelper
    {
        private static ILog logger = LogManager.GetLogger("SettingsHelper");
        private static readonly string SETTINGS_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JaltaTro");

        private static string GetFilePath(string name)
        {
            return Path.Combine(SETTINGS_DIR, name);
        }

        public static void Save(SettingParametersEntity settings, bool isTeacher)
        {
            Write(isTeacher ? "settings_teacher.json" : "settings_student.json", settings);
        }

        public static SettingParametersEntity Read(bool isTeacher = true, bool isCreate = false)
        {
            // With no arguments the teacher file is read.
            var settings = Read<SettingParametersEntity>(isTeacher ? "settings_teacher.json" : "settings_student.json");
            // With isCreate, a missing or unreadable file is replaced on disk by default settings.
            if (settings == null && isCreate)
            {
                settings = new SettingParametersEntity();
                Save(settings, isTeacher);
            }
            return settings;
        }

        public static NoMoreShowSettings ReadNoMoreShowSettings()
        {
            // Never null: defaults are used when the file is absent or unreadable.
            return Read<NoMoreShowSettings>("settings_nomoreshow.json") ?? new NoMoreShowSettings();
        }

        private static void Write(string name, object settings)
        {
            try
            {
                Directory.CreateDirectory(SETTINGS_DIR);
                File.WriteAllText(GetFilePath(name), JsonHelper.ToJson(settings));
            }
            catch (Exception ex)
            {
                logger.Error("Save Error:" + name + ", " + ex.Message);
            }
        }

        private static T Read<T>(string name) where T : class
        {
            try
            {
                string path = GetFilePath(name);
                // A missing file gives null without logging; a read or parse exception is logged
                // and also gives null.
                return File.Exists(path) ? JsonHelper.ToObject<T>(File.ReadAllText(path)) : null;
            }
            catch (Exception ex)
            {
                logger.Error("Read Error:" + name + ", " + ex.Message);
                return null;
            }
        }
    }
}
