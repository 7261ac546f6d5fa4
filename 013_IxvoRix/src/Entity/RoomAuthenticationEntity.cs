/*
 * Room authentication response whose data carries a single url string, extending BaseEntity.
 */
namespace IxvoRix.Entity
{
    public class RoomAuthenticationEntity : BaseEntity
    {
        public RoomAuthenticationData data { get; set; }
    }
    public class RoomAuthenticationData
    {
        public string url { get; set;}
    }
}
