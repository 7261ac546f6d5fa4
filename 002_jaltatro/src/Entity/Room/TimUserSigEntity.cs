/*
 * Response whose data is a single string.
 */
namespace jaltatro.Entity.Room
{
    public class TimUserSigEntity : BaseEntity
    {
        public string data { get; set; }
    }
}
