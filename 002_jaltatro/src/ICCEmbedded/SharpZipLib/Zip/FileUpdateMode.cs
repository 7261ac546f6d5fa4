namespace ICCEmbedded.SharpZipLib.Zip {
	/// <summary>
	/// Determines how the changes <see cref="ZipUpdate"/> made to a archive are performed.
	/// </summary>
	public enum FileUpdateMode {
		/// <summary>
		/// Perform all updates on temporary files ensuring that the original file is saved.
		/// </summary>
		Safe,

		/// <summary>
		/// Update the archive directly, which is faster but less safe.
		/// </summary>
        Direct
	}
}
