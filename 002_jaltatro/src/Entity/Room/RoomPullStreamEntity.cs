namespace jaltatro.Entity.Room
{
    public class RoomPullStreamEntity
    {
        public int code { get; set; }
        public RoomPullStream data { get; set; }= new RoomPullStream();
    }

    public class RoomPullStream
    {

        public screen screen { get; set; }

        public camera camera { get; set; }

    }

    public class screen
    {
        public string[] od;
    }

    public class camera
    {
        public string[] od;
    }


}
