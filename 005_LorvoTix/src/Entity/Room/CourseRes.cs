/*
 * Describes one courseware item for both the server list and the local list. It also holds the
 * drawing boards saved for it and the local upload and download tasks. Only IsSelect, isUploading
 * and Handle raise PropertyChanged, so a UI bound to any other property is not told when that
 * property changes. Handle stores a CourseResHandleType value as a plain int.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace LorvoTix.Entity.Room
{
    /// <summary>
    /// 课件（upload/list 返回的一项，也是本地课件列表的一项）
    /// </summary>
    public class CourseRes : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// SaveCanvasToFile skips courses whose id is 0, so boards are saved only for courses that
        /// already have an id.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Current zero-based page. PDF and WhiteBoard set it, and SaveCanvasToFile uses it as the
        /// board file name and the page number it registers.
        /// </summary>
        public int index { get; set; }
        public string resType { get; set; }
        public string fileName { get; set; }
        public string fileCode { get; set; }
        //服务器上的路径
        public string path { get; set; }
        //本地文件地址
        public string address { get; set; }
        //上传前复制到的本地地址
        public string changeAddress { get; set; }
        public string cover { get; set; }
        /// <summary>
        /// May be null. PDF matches the page strings of these boards against the page index, while
        /// WhiteBoard takes the first entry.
        /// </summary>
        public List<LiveRoomDrawingBoardEntity> liveRoomDrawingBoardVo { get; set; }

        public string LocalId { get; set; }
        public bool IsDelete { get; set; }
        public Task UploadTask { get; set; }
        public Task DownloadTask { get; set; }

        private bool isSelect;
        public bool IsSelect
        {
            get { return isSelect; }
            set { isSelect = value; OnPropertyChanged(nameof(IsSelect)); }
        }

        private bool uploading;
        public bool isUploading
        {
            get { return uploading; }
            set { uploading = value; OnPropertyChanged(nameof(isUploading)); }
        }

        private int handle;
        /// <summary>
        /// 处理状态，见 CourseResHandleType
        /// </summary>
        public int Handle
        {
            get { return handle; }
            set { handle = value; OnPropertyChanged(nameof(Handle)); }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// 课件处理状态
    /// </summary>
    public enum CourseResHandleType
    {
        NotNeedHandle = 0,
        WaitingUpload = 1,
        Downloading = 2,
        Error = 3
    }

    /// <summary>
    /// 课件上的画板
    /// </summary>
    public class LiveRoomDrawingBoardEntity
    {
        public int id { get; set; }
        public int courseWareId { get; set; }
        /// <summary>
        /// Kept as a string; PDF compares it with the zero-based page index converted to text, e.g.
        /// "0".
        /// </summary>
        public string page { get; set; }
        public string path { get; set; }
    }
}
