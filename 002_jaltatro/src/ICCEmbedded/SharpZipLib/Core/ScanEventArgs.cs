/*
 * Callback signatures for directory, file and file-failure events during a scan.
 */
namespace ICCEmbedded.SharpZipLib.Core
{
    public delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);

    public delegate void ProcessFileHandler(object sender, ScanEventArgs e);

    public delegate void FileFailureHandler(object sender, ScanFailureEventArgs e);

}
