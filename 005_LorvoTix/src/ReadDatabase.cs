/*
 * Saves the selected camera, speaker and microphone as JSON in a live.data file under a JaltaTro
 * folder in the local application-data directory, and loads them back into the shared
 * InteractiveInfo.liveEntity. Write builds a new entity from InteractiveInfo's current device
 * values before saving it. Read replaces the entity only when the file exists and holds non-blank
 * text. Both methods log errors instead of throwing them.
 */
using jaltatro.Common;
using System.IO;
using LorvoTix.Entity.Room;
using LorvoTix.CommonInfo;

namespace LorvoTix
{
    public class ReadDatabase
    {
        log4net.ILog logger = log4net.LogManager.GetLogger("ReadDatabase");

        /// <summary>
        /// 储存数据地址
        /// </summary>
        private string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/JaltaTro/";

        /// <summary>
        /// 读取数据
        /// </summary>
        public void Read()
        {
            try
            {
                if (File.Exists(path + "live.data"))
                {
                    string dataJson = File.ReadAllText(path + "live.data");
                    // An empty or whitespace-only file leaves the current liveEntity untouched.
                    if (!string.IsNullOrWhiteSpace(dataJson))
                    {
                        InteractiveInfo.liveEntity = JsonHelper.ToObject<LiveEntity>(dataJson);
                    }
                }
            }
            catch (System.Exception ex)
            {

                logger.Error("Read:" + ex.Message);

            }
        }
        /// <summary>
        /// 写入数据
        /// </summary>

        public void Write()
        {
            try
            {
                // The shared entity is replaced before anything is written, so it holds the
                // current devices even if the save then fails.
                InteractiveInfo.liveEntity = new LiveEntity();
                InteractiveInfo.liveEntity.CameraName = InteractiveInfo.CurrentCamera;
                InteractiveInfo.liveEntity.SpkId = InteractiveInfo.CurrentSpeaker;
                InteractiveInfo.liveEntity.MicId = InteractiveInfo.CurrentMicrophone;

                // File.WriteAllText does not create folders, so the first save must make the
                // directory before writing.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                string json = JsonHelper.ToJson(InteractiveInfo.liveEntity);
                File.WriteAllText(path + "live.data", json);
            }
            catch (System.Exception ex)
            {

                logger.Error("Write:" + ex.Message);

            }
        }
    }
}
