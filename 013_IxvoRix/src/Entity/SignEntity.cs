/*
 * Signing fields: a timestamp, partner_id defaulting to 0, and a preset room_id.
 */
namespace IxvoRix.Entity
{
    public class SignEntity
    {
        public long timestamp { get; set; }
        public int partner_id { get; set; } = 0;
        public long room_id { get; set; } = 19060681401173;
    }
}
