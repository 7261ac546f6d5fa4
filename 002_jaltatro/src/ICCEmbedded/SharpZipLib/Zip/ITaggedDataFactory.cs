namespace ICCEmbedded.SharpZipLib.Zip
{
	/// <summary>
	/// A factory that creates <see cref="ITaggedData"/> values.
	/// </summary>
	internal interface ITaggedDataFactory
	{
		/// <summary>
		/// Create a tagged data value from raw data.
		/// </summary>
		/// <param name="tag">The tag ID.</param>
		/// <param name="data">The raw data.</param>
		/// <param name="offset">The offset within <paramref name="data"/> where the tagged data starts.</param>
		/// <param name="count">The number of bytes of tagged data.</param>
		/// <returns>Returns the newly created tagged data or null if unknown.</returns>
		ITaggedData Create(short tag, byte[] data, int offset, int count);
	}
}
