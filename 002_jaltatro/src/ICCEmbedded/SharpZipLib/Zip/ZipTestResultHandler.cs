namespace ICCEmbedded.SharpZipLib.Zip {
	/// <summary>
	/// Delegate invoked during <see cref="ZipFile.TestArchive(bool, TestStrategy, ZipTestResultHandler)">testing if a zip files integrity</see>
	/// </summary>
	/// <param name="status">The current <see cref="TestStatus">status</see> for the archive being tested</param>
	/// <param name="message">A message relating to the operation underway</param>
	public delegate void ZipTestResultHandler(TestStatus status, string message);
}
