/*
 * Defines the protobuf-net wire contract for a message: numbered fields for id, group id, type and
 * request-type lists, a string header map, a byte body, and optional timing, priority, tag,
 * responsibility and extra data. Plain backing fields hold the values. The two repeated enum lists
 * are created once and exposed without setters, so deserialisation and callers add to the same
 * list instances. Fields with unknown numbers are kept in an extension object, so they survive a
 * read followed by a re-write.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace SelveVia.Entity
{
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"Message")]
    public class Message : global::ProtoBuf.IExtensible
    {
        #region 自定义定义

        private long _id;
        private string _gid;
        private Dictionary<string, string> _headers;
        private byte[] _body;
        private long _receivedTime;
        private long _sentTime;
        private long _priority;
        private string _messageTag;
        private bool _responsible;
        private byte[] _extra;
        /// <summary>
        /// Readonly and initialised here because, with no setter, protobuf-net fills repeated
        /// members by adding to the existing list.
        /// </summary>
        private readonly global::System.Collections.Generic.List<MessageType> _type = new global::System.Collections.Generic.List<MessageType>();
        private readonly global::System.Collections.Generic.List<RequestType> _reqType = new global::System.Collections.Generic.List<RequestType>();

        #endregion

        public Message() { }

        /// <summary>
        /// IsRequired makes protobuf-net write this field even at its default value, so an id of 0
        /// still appears on the wire.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"gid", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public string gid
        {
            get { return this._gid; }
            set { this._gid = value; }
        }

        /// <summary>
        /// There is no setter, so change the contents with Clear and Add. The list is not marked
        /// packed, so each entry is written as its own field-3 varint: a list of Chat and Ack
        /// writes two fields with values 6 and 8.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, Name = @"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public global::System.Collections.Generic.List<MessageType> type
        {
            get
            {
                return this._type;
            }
        }

        [global::ProtoBuf.ProtoMember(4, Name = @"reqType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public global::System.Collections.Generic.List<RequestType> reqType
        {
            get
            {
                return this._reqType;
            }
        }

        /// <summary>
        /// The class never creates this dictionary, so a new Message has null headers until one is
        /// assigned.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"headers", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Dictionary<string, string> headers
        {
            get { return this._headers; }
            set { this._headers = value; }
        }

        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"body", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public byte[] body
        {
            get { return this._body; }
            set { this._body = value; }
        }

        /// <summary>
        /// Optional longs default to 0. protobuf-net omits zero values for non-required members,
        /// and a missing field reads back as 0, so an absent value and 0 cannot be told apart.
        /// </summary>
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"receivedTime", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public long receivedTime
        {
            get { return this._receivedTime; }
            set { this._receivedTime = value; }
        }

        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"sentTime", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public long sentTime
        {
            get { return this._sentTime; }
            set { this._sentTime = value; }
        }

        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"priority", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public long priority
        {
            get { return this._priority; }
            set { this._priority = value; }
        }

        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"messageTag", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string messageTag
        {
            get { return this._messageTag; }
            set { this._messageTag = value; }
        }

        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"responsible", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool responsible
        {
            get { return this._responsible; }
            set { this._responsible = value; }
        }

        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"extra", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public byte[] extra
        {
            get { return this._extra; }
            set { this._extra = value; }
        }

        /// <summary>
        /// Holds fields with unrecognised numbers; Extensible.GetExtensionObject creates it on
        /// first use only when createIfMissing is true.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

        /// <summary>
        /// The numeric values are what go on the wire, so renumbering a member breaks messages
        /// exchanged with peers that use the old numbers.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"MessageType")]
        public enum MessageType
        {
            [global::ProtoBuf.ProtoEnum(Name = @"Normal", Value = 0)]
            Normal = 0,
            [global::ProtoBuf.ProtoEnum(Name = @"Global", Value = 1)]
            Global = 1,
            [global::ProtoBuf.ProtoEnum(Name = @"ServiceRegistry", Value = 2)]
            ServiceRegistry = 2,
            [global::ProtoBuf.ProtoEnum(Name = @"Dedicated", Value = 3)]
            Dedicated = 3,
            [global::ProtoBuf.ProtoEnum(Name = @"Ping", Value = 4)]
            Ping = 4,
            [global::ProtoBuf.ProtoEnum(Name = @"Pong", Value = 5)]
            Pong = 5,
            [global::ProtoBuf.ProtoEnum(Name = @"Chat", Value = 6)]
            Chat = 6,
            [global::ProtoBuf.ProtoEnum(Name = @"Action", Value = 7)]
            Action = 7,
            [global::ProtoBuf.ProtoEnum(Name = @"Ack", Value = 8)]
            Ack = 8,
            [global::ProtoBuf.ProtoEnum(Name = @"UnReceived", Value = 9)]
            UnReceived = 9
        }

        [global::ProtoBuf.ProtoContract(Name = @"RequestType")]
        public enum RequestType
        {
            [global::ProtoBuf.ProtoEnum(Name = @" R", Value = 0)]
            R = 0,
            [global::ProtoBuf.ProtoEnum(Name = @"A", Value = 1)]
            A = 1,
            [global::ProtoBuf.ProtoEnum(Name = @"N", Value = 2)]
            N = 2
        }

    }
}
