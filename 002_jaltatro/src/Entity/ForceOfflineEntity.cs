/*
 * Forced-logout reply that adds the affected roomId to BaseEntity's fields.
 */
namespace jaltatro.Entity
{
    public class ForceOfflineEntity : BaseEntity
    {
        public int roomId { get; set; }
    }
}
