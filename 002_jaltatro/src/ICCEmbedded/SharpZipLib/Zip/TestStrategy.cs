namespace ICCEmbedded.SharpZipLib.Zip
{
    /// <summary>
    /// Strategy to employ for tests.
    /// </summary>
    /// <remarks>The way the zip is tested can be broken down in the following manner,
    /// initial zip integrity (pre-test stage or Stage 0) then for each entry;
    /// stage1: Local header compare
    /// stage2: Entry data test
    /// stage3: Central header compare
    /// These are followed by post test analysis.
    /// </remarks>
    public enum TestStrategy
    {
        /// <summary>
        /// Find the first error only.
        /// </summary>
        FindFirstError,

        /// <summary>
        /// Find all possible errors.
        /// This allows for all checks to be performed, if an error is detected
        /// testing continues.
        /// </summary>
        FindAllErrors,
    }

    /// <summary>
    /// Operation to perform.
    /// </summary>
    public enum TestOperation
    {
        /// <summary>
        /// Process entry header.
        /// </summary>
        EntryHeader = 1,

        /// <summary>
        /// Test the entry data.
        /// </summary>
        EntryData,

        /// <summary>
        /// Completed successfully.
        /// </summary>
        EntryComplete,

        /// <summary>
        /// Process miscellaneous zip data, local headers vs central etc.
        /// </summary>
        MiscellaneousTests,

        /// <summary>
        /// Testing complete, post test analysis and reporting.
        /// </summary>
        Complete,

        /// <summary>
        /// Setting up tests, initialising
        /// </summary>
        Initialising = 0,
    }

}
