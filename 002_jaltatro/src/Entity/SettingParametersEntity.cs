/*
 * Settings for camera, speaker, microphone, local recording and other options, each group created
 * with the parent so none is null on a new instance. NoMoreShowSettings is separate and is loaded
 * through SettingsHelper.
 */
namespace jaltatro.Entity
{
    public class SettingParametersEntity
    {
        public CameraSettings CameraSettings { get; set; } = new CameraSettings();
        public SpeakerSettings SpeakerSettings { get; set; } = new SpeakerSettings();
        public MicrophoneSettings MicrophoneSettings { get; set; } = new MicrophoneSettings();
        public LocalRecordSettings LocalRecordSettings { get; set; } = new LocalRecordSettings();
        public OtherSettings OtherSettings { get; set; } = new OtherSettings();
    }

    public class CameraSettings
    {
        public string CameraId { get; set; }
        public bool HasBeauty { get; set; }
        public bool IsVertical { get; set; }
        public bool IsHorizontal { get; set; }
        /// <summary>
        /// An int with no default, so it starts at 0.
        /// </summary>
        public int RateType { get; set; }
        public bool HasHighPush { get; set; }
    }

    public class SpeakerSettings
    {
        public string SpkId { get; set; }
    }

    public class MicrophoneSettings
    {
        public string MicId { get; set; }
    }

    public class LocalRecordSettings
    {
        public bool HasLocalRecord { get; set; }
        public string LocalRecordPath { get; set; }
        public bool IsLocalRecordAuto { get; set; }
        public string LoadRecordFileJson { get; set; }
        /// <summary>
        /// Starts at 0 when not set.
        /// </summary>
        public int ExpireDay { get; set; }
        public string HeadDiskName { get; set; }
    }

    public class OtherSettings
    {
        public bool IsUseGpuEncoder { get; set; }
        /// <summary>
        /// Defaults to true; IsUseGpuEncoder defaults to false.
        /// </summary>
        public bool IsAutoCheck { get; set; } = true;
    }

    public class NoMoreShowSettings
    {
        /// <summary>
        /// Defaults to true, so the tip shows until set to false.
        /// </summary>
        public bool IsShowRelocateTip { get; set; } = true;

        /// <summary>
        /// Does no loading itself; it returns what SettingsHelper.ReadNoMoreShowSettings returns.
        /// </summary>
        public static NoMoreShowSettings Load()
        {
            return jaltatro.Help.SettingsHelper.ReadNoMoreShowSettings();
        }
    }

}
