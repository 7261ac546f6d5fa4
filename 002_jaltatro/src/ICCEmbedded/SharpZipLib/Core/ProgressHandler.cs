namespace ICCEmbedded.SharpZipLib.Core
{
    /// <summary>
    /// The event argument for handling progress
    /// </summary>
    public delegate void ProgressHandler(object sender, ProgressEventArgs e);
}
