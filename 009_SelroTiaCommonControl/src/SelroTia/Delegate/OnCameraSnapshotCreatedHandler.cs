namespace SelroTia.Delegate
{
    /// <summary>
    /// 摄像头快照
    /// </summary>
    public delegate void OnCameraSnapshotCreatedHandler(string filePath);
}
