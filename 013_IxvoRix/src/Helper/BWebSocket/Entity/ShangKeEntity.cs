/*
 * Defines the chat payload and the wire envelope for the class WebSocket. BodyBaseEntity, with its
 * FromEntity sender and ToEntity receiver, is turned into JSON and UTF-8 bytes that travel in
 * Message.body. HeadersEntity supplies the uid and bizGroupId headers. Message is the protobuf-net
 * contract that actually goes on the wire: an id, a request flag, repeated type tags, string
 * headers and the body bytes. MessageHelp serializes it, and SelveVia reads it back when frames
 * arrive.
 */
using IxvoRix.Helper.BWebSocket.Entity;
using log4net;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using static IxvoRix.Helper.BWebSocket.Entity.Message;
namespace IxvoRix.Helper.BWebSocket.Entity
{
    /// <summary>
    /// 身体entity
    /// </summary>
    public class BodyBaseEntity
    {
        /// <summary>     
        /// 消息类型
        /// </summary>       
        public string messageType { get; set; }
        /// <summary>     
        /// 上课唯一编码
        /// </summary>       
        public string roomId { get; set; }
        /// <summary>     
        /// 发送人编码    
        /// </summary>       
        public string userCode { get; set; }
        /// <summary>   
        /// 发送人信息  
        /// </summary>     
        public FromEntity from { get; set; }
        /// <summary>   
        ///接收人身份(接收方对象)
        /// </summary>     
        public ToEntity to { get; set; }
        /// <summary>
        /// 提问内容
        /// </summary>
        public string content { get; set; }
    }
    /// <summary> 
    /// 消息发送人实体    
    /// </summary> 
    public class FromEntity
    {
        /// <summary>     
        /// 发送人ID    
        /// </summary>       
        public string userId { get; set; }
        /// <summary>     
        /// 发送时间   
        /// </summary> 
        public string msgTime { get; set; }
        /// <summary>     
        /// 发送人名称    
        /// </summary>       
        public string userName { get; set; }
        /// <summary>     
        /// 发送人角色    
        /// </summary>       
        public string role { get; set; }
        /// <summary>     
        /// 发送人头像    
        /// </summary>       
        public string avatar { get; set; }

        /// <summary>
        /// 聊天状态
        /// </summary>
        public bool chatStatus { get; set; }
        /// <summary>     
        /// 终端类型
        /// pc,other 
        /// </summary>       
        public string endType { get; set; }
        /// <summary> 
        /// 发送人儿 房间ID
        /// </summary> 
        public string roomId { get; set; }

        /// <summary>     
        /// 发送人学号   
        /// </summary> 
        public string userCode { get; set; }
    }

    /// <summary> 
    /// 聊天 消息接收对象 
    /// </summary> 
    public class ToEntity
    {
        /// <summary>     
        /// 编号    
        /// </summary>       
        public int userCode { get; set; }
        /// <summary>     
        /// 接收方学号...工号 手机号 
        /// </summary>       
        public string number { get; set; }
        /// <summary>     
        /// 身份类型 :
        /// 1：全体
        /// 2：教师
        /// 3：学生
        ///  4：机构 
        /// </summary> 
        public int type { get; set; }
        /// <summary>     
        /// 发送方名称 
        /// </summary> 
        public string userName { get; set; }
        /// <summary>     
        /// 发送方头像   
        /// </summary> 
        public string avatar { get; set; }
        /// <summary>     
        /// 发送方用户组    
        /// </summary> 
        public string group { get; set; }
        /// <summary>     
        /// 发送方终端类型    
        /// </summary> 
        public string endType { get; set; }
        /// <summary>     
        /// 发送方隶属机构编码  
        /// </summary> 
        public string orgCode { get; set; }
        /// <summary>     
        /// 发送方用角色  
        /// </summary> 
        public string role { get; set; }
        /// <summary>     
        /// 房间ID  
        /// </summary> 
        public string roomId { get; set; }
    }
    /// <summary>
    /// 消息头entity
    /// </summary>
    public class HeadersEntity
    {
        /// <summary>
        /// SelveVia fills this from App.sessionid4web before each send.
        /// </summary>
        public string uid { get; set; }
        /// <summary>
        /// SelveVia fills this from App.liveCourseCode. The JSON conversion carries both names into
        /// Message.headers as dictionary keys.
        /// </summary>
        public string bizGroupId { get; set; }
    }

    /// <summary>
    /// The Message
    /// </summary>
    [Serializable, ProtoContract(Name = @"Message")]
    public class Message : IExtensible
    {
        private long _id;
        private bool _req;
        /// <summary>
        /// Created once and readonly, so the type list is filled in place and never replaced.
        /// </summary>
        private readonly List<MessageType> _type = new List<MessageType>();
        private Dictionary<string, string> _headers;
        private byte[] _body;
        /// <summary>
        /// Field 1, ZigZag-encoded so small negative ids stay short. IsRequired makes protobuf-net
        /// write it even when it is 0.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.ZigZag)]
		public long id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Field 2. SelveVia sets it to true for both chat sends and heartbeats.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = @"req", DataFormat = DataFormat.Default)]
		public bool req
        {
            get { return _req; }
            set { _req = value; }
        }
        /// <summary>
        /// These numeric values are the values on the wire, so renumbering them breaks agreement
        /// with the peer.
        /// </summary>
        [ProtoContract(Name = @"MessageType")]
        public enum MessageType
        {
            [ProtoEnum(Name = @"Normal", Value = 0)]
            Normal = 0,

            [ProtoEnum(Name = @"Global", Value = 1)]
            Global = 1,

            [ProtoEnum(Name = @"ServiceRegistry", Value = 2)]
            ServiceRegistry = 2,

            [ProtoEnum(Name = @"Dedicated", Value = 3)]
            Dedicated = 3,

            /// <summary>
            /// Ping is the tag the heartbeat sends. Dedicated is the default tag in MsgEntity.
            /// </summary>
            [ProtoEnum(Name = @"Ping", Value = 4)]
            Ping = 4,

            [ProtoEnum(Name = @"Pong", Value = 5)]
            Pong = 5
        }
        
        /// <summary>
        /// Field 3 is repeated and has no setter. protobuf-net adds decoded entries to the existing
        /// list, so one Message can carry several tags.
        /// </summary>
        [ProtoMember(3, Name = @"type", DataFormat = DataFormat.ZigZag)]
        public List<MessageType> type
        {
            get { return _type; }
        }
        
        /// <summary>
        /// Field 4, a string-to-string map. It stays null until it is assigned.
        /// </summary>
        [ProtoMember(4, IsRequired = true, Name = @"headers", DataFormat = DataFormat.Default)]
        public Dictionary<string, string> headers
        {
            get { return _headers; }
            set { _headers = value; }
        }
        /// <summary>
        /// Field 5, raw bytes. For chat sends it holds the UTF-8 JSON of a BodyBaseEntity;
        /// heartbeats leave it null.
        /// </summary>
        [ProtoMember(5, IsRequired = true, Name = @"body", DataFormat = DataFormat.Default)]
        public byte[] body
        {
            get { return _body; }
            set { _body = value; }
        }
        /// <summary>
        /// Holds fields this contract does not declare. Extensible creates it lazily when
        /// createIfMissing is true, so unknown tags survive a read followed by a re-write.
        /// </summary>
        private IExtension extensionObject;

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
