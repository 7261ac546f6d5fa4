using System;
using System.IO;

namespace ICCEmbedded.SharpZipLib.Zip {
	/// <summary>
	/// This interface is used to handle temporary resources when updating an archive file.
    /// </summary>
	public interface IArchiveStorage
    {
        /// <summary>
		/// Gets the <see cref="FileUpdateMode"/> to apply.
		/// </summary>
		FileUpdateMode UpdateMode { get; }

        /// <summary>
        /// Get the stream to use for temporary storage
        /// </summary>
        /// <returns>Returns a temporary output <see cref="Stream"/>.</returns>
        Stream GetTemporaryOutput();

        /// <summary>
        /// Convert a temporary output stream to the final stream.
        /// </summary>
        /// <returns>Returns the final output stream.</returns>
        Stream ConvertTemporaryToFinal();

        /// <summary>
        /// Make a temporary copy of the original stream.
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> to copy.</param>
        /// <returns>Returns a temporary output <see cref="Stream"/> that is a copy of the input.</returns>
        Stream MakeTemporaryCopy(Stream stream);

        /// <summary>
        /// Return a stream suitable for performing direct updates on the original source.
        /// </summary>
        /// <param name="stream">The original source stream.</param>
        /// <returns>Returns a <see cref="Stream"/> suitable for direct updating.</returns>
        /// <remarks>If the <paramref name="stream"/> passed is not null this is used as the return value.</remarks>
        Stream OpenForDirectUpdate(Stream stream);

        /// <summary>
        /// Dispose of this instance.
        /// </summary>
        void Dispose();
    }
}
