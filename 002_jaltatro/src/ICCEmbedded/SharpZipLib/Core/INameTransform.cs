namespace ICCEmbedded.SharpZipLib.Core
{
    /// <summary>
    /// Defines factory methods for creating new <see cref="INameTransform">name transforms</see> .
    /// </summary>
    public interface INameTransform
    {
        /// <summary>
        /// Given a file name determine the transformed value.
        /// </summary>
        /// <param name="name">The name to transform.</param>
        /// <returns>Returns the transformed file name.</returns>
        string TransformFile(string name);

        /// <summary>
        /// Given a directory name determine the transformed value.
        /// </summary>
        /// <param name="name">The name to transform.</param>
        /// <returns>Returns the transformed directory name.</returns>
        string TransformDirectory(string name);
    }
}
