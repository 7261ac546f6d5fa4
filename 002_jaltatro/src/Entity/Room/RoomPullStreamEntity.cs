/*
 * Pull-stream response: a code and a list of streams, each with name, type, user name, and
 * separate screen and camera objects of identical shape.
 */
namespace jaltatro.Entity.Room
{
    /// <summary>
    /// Declares its own code instead of deriving from BaseEntity; data starts as an empty list.
    /// </summary>
    public class RoomPullStreamEntity
    {
        public int code { get; set; }
        public System.Collections.Generic.List<RoomPullStream> data { get; set; }= new System.Collections.Generic.List<RoomPullStream>();
    }

    public class RoomPullStream
    {
        public string streamName { get; set; }

        public string streamType { get; set; }

        public string userName { get; set; }

        public screen screen { get; set; }

        public camera camera { get; set; }

    }

    public class screen
    {
        public string[] od;
        public string rtmpUrl { get; set; }
    }

    public class camera
    {
        public string[] od;
        public string rtmpUrl { get; set; }
    }


}
