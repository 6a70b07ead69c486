/*
 * Holds the names the tools share. RegBasePath is read under HKLM. The uninstall entry is
 * UninstallKey and RuntimeDisplayName joined by a backslash.
 */
namespace BrilaLix.hyperDroid.Common
{
    /// <summary>
    /// Registry paths and names shared by the tools.
    /// </summary>
    public static class Strings
    {
        public const string RegBasePath = @"Software\BrilaLix";
        public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string RuntimeDisplayName = "BrilaLix Runtime";
        public const string LibraryName = "BrilaLix Library";
        public const string StartLauncherShortcutName = "Start BrilaLix";
        /// <summary>
        /// The agent path that the systray-visibility request is POSTed to.
        /// </summary>
        public const string SystrayVisibilityUrl = "SystrayVisibility";
    }
}
