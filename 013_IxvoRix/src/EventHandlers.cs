/*
 * Declares callback signatures for recording, stream and menu video status changes.
 */
namespace IxvoRix
{
    public delegate void RecordChangeEventHandler(OnRecordChangeEventArgs agrs);

    public delegate void RtmpChangeEventHandler(OnRtmpChangeEventArgs agrs);

    public delegate void ShowMenuVideoStatusChangedEventHandler(OnShowMenuVideoStatusChangeEventArgs args);
}
