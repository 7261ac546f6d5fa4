/*
 * Progress callback taking a double and returning a bool to its caller.
 */
namespace jaltatro.HelpWindows
{
    public delegate bool WebTransProgress(double value);
}
