namespace ICCEmbedded.SharpZipLib.Core
{
    /// <summary>
    /// A delegate invoked during directory processing when a directory doesnt pass a filter.
    /// </summary>
    public delegate void DirectoryFailureHandler(object sender, ScanFailureEventArgs e);
}
