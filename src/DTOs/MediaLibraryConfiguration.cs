namespace WelvoNor.DTOs
{
    /// <summary>
    /// A Media Library Configuration
    /// </summary>
    public class MediaLibraryConfiguration
    {
        /// <summary>
        /// Gets or sets the Media Client Library logging directory
        /// </summary>
        public string LoggingOutputDirectory { get; set; }

        /// <summary>
        /// Gets or sets the log file prefix
        /// </summary>
        public string LogPrefix { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether to enable or disable crash dump generation
        /// </summary>
        public bool EnableCrashDumpGeneration { get; set; }

        /// <summary>
        /// Gets or sets the directory in which to store the crash dump files
        /// </summary>
        public string CrashDumpOutputDirectory { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether to enable or disable crash reporting
        /// </summary>
        public bool EnableCrashReporter { get; set; }

        /// <summary>
        /// Gets or sets the crash reporter application path
        /// </summary>
        public string CrashReporterAppPath { get; set; }
    }
}
