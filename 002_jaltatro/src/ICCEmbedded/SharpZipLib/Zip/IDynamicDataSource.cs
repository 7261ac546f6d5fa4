using System.IO;

namespace ICCEmbedded.SharpZipLib.Zip
{
    /// <summary>
    /// Provides dynamic data prior to the entry being written.
    /// </summary>
    /// <seealso cref="ZipEntry.DataSource"/>
    public interface IDynamicDataSource
	{
        /// <summary>
        /// Get a <see cref="Stream"/> containing data.
        /// </summary>
        /// <param name="entry">The <see cref="ZipEntry"/> to get data for.</param>
        /// <param name="name">The name to use for the <see cref="Stream"/>.</param>
        /// <returns>Returns a valid <see cref="Stream">stream</see> or null if none is available.</returns>
        Stream GetSource(ZipEntry entry, string name);
	}
}
