/*
 * Groups compile-time constants for the plugin: a license module id, a user PIN, Sentry and log
 * endpoints, and release and project identifiers.
 */
namespace Plugin.Extension
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;

        public const string IikoUserPin = "<USER_PIN>";

        public const string SentryDsn = "https://<SENTRY_KEY>@sentry.monitoring.example/33";
        public const string ElkUrl = "https://logs.monitoring.example";
        /// <summary>
        /// Because these are const, their values are copied into any assembly that uses them at
        /// build time, so dependents must be rebuilt after a change.
        /// </summary>
        public const string ReleaseVersion = "3.1.1.3";
        public const string ReleaseType = "dev";
        public const string ProjectName = "iiko-bit";
        public const string SourceName = "plugin";
        public const string PluginName = "Plugin.EvbeNor";
    }
}
