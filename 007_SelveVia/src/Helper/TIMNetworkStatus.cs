/*
 * Network states with fixed values 0 to 3, from connected to connect-failed.
 */
namespace SelveVia.Helper
{
    public enum TIMNetworkStatus
    {
        kTIMConnected = 0,
        kTIMDisconnected = 1,
        kTIMConnecting = 2,
        kTIMConnectFailed = 3
    }
}
