/*
 * Describes a response envelope: code, msg and ts, plus a data block with a room_id and a list of
 * documents, each having fid, name and create_time.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxvoRix.Entity
{
    /// <summary>
    ///共用责任类
    /// </summary>
    public class BjyReq
    {
        public int code { get; set; }
        public string msg { get; set; }
        public int ts { get; set; }
        /// <summary>
        /// Starts as an empty DataInfo whose list is empty, so a new BjyReq can be read down to
        /// data.list without null checks.
        /// </summary>
        public DataInfo data { get; set; } = new DataInfo();

    }
    /// <summary>
    /// 文档数据信息
    /// </summary>
    public class DataInfo
    {
        public List<DocInfo> list { get; set; } = new List<DocInfo>();
        public string room_id { get; set; }

    }
    /// <summary>
    /// 文档信息
    /// </summary>
    public class DocInfo
    {
        public int fid { get; set; }

        public string name { get; set; }

        public string create_time { get; set; }
    }
}
