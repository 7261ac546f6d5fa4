using System.IO;

namespace ICCEmbedded.SharpZipLib.Zip {
	/// <summary>
	/// Represents a source of data that can be added to a zip that does not have a size limitation
	/// </summary>
	public interface IStaticDataSource {
		/// <summary>
		/// Get a <see cref="Stream"/> containing data.
		/// </summary>
		/// <returns>Returns a <see cref="Stream"/> containing data.</returns>
		Stream GetSource();
	}
}
