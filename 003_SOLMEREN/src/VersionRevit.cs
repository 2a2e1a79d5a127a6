namespace SOLMEREN
{
    /// <summary>
    /// The CAD program's version name, kept at start-up for the export header.
    /// </summary>
    public static class VersionRevit
    {
        private static string version = string.Empty;

        public static void SetVersion(string versionName)
        {
            version = versionName;
        }

        public static string GetVersion()
        {
            return version;
        }
    }
}
