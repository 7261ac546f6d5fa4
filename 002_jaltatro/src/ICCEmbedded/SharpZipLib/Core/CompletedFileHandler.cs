namespace ICCEmbedded.SharpZipLib.Core
{
    /// <summary>
    /// A delegate invoked when a file has been completed.
    /// </summary>
    public delegate void CompletedFileHandler(object sender, ScanEventArgs e);
}
