namespace LorvoTix.Help
{
    /// <summary>
    /// 音频设备方向，与 EvnevexCaptureApi 的 DEVICE_FLOW_SPEAKER / DEVICE_FLOW_MIC 一致
    /// </summary>
    public enum StreamFlow
    {
        e_rstore = 0,
        e_capture = 1
    }
}
