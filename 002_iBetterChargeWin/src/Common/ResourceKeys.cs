namespace Common
{
    /// <summary>
    /// Keys of the application resources the program puts in at run time.
    /// </summary>
    public static class ResourceKeys
    {
        public const string SettingsFile = "SettingsFile";
    }
}
