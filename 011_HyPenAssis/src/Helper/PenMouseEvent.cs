/*
 * One queued pen action with its kind, X and Y, Preasure value and a Flag defaulting to 1.
 */
namespace HyPenAssis.Helper
{
    public class PenMouseEvent
    {
        public MouseEventType EventType { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Preasure { get; set; }
        public int Flag { get; set; } = 1;
    }
}
