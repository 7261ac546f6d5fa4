/*
 * Kinds of mouse action the queue worker replays through native calls.
 */
namespace HyPenAssis.Helper
{
    public enum MouseEventType
    {
        MouseDown,
        MouseUp,
        MouseMove
    }
}
