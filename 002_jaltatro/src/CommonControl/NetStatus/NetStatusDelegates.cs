/*
 * Callback reporting ping time, a level, CPU and memory together.
 */
namespace jaltatro.CommonControl.NetStatus
{
    public delegate void OnNetStatusChangedHandler(long pingTime, int level, double cpu, double memory);
}
