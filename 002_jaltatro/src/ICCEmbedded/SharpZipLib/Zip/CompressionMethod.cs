namespace ICCEmbedded.SharpZipLib.Zip
{
    /// <summary>
    /// The kind of compression used for an entry.
    /// </summary>
    public enum CompressionMethod
    {
        /// <summary>
        /// Stored - The entry is stored (no compression) 
        /// </summary>
        Stored = 0,

        /// <summary>
        /// Deflated - The entry is Deflated
        /// </summary>
        Deflated = 8,

        /// <summary>
        /// Deflate64 is not supported by library and only detected when reading.
        /// </summary>
        Deflate64 = 9,

        /// <summary>
        /// BZip2 - The entry is bzip2ed.
        /// </summary>
        BZip2 = 11,

        /// <summary>
        /// WinzZip AES encryption.
        /// </summary>
        WinZipAES = 99,
    }
}
