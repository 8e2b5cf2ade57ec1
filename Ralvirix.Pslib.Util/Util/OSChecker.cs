using System;

namespace Ralvirix.Pslib.Util.Util
{
    /// <summary>
    /// Checks the version of Windows the process runs on.
    /// </summary>
    public static class OSChecker
    {
        /// <summary>
        /// Whether the OS is Windows XP (5.1) or Windows Server 2003 (5.2).
        /// </summary>
        /// <returns>true on Windows XP or Windows Server 2003</returns>
        public static bool IsWinXPOR2003()
        {
            OperatingSystem os = Environment.OSVersion;
            // 5.1 is Windows XP and 5.2 is Windows Server 2003. Windows 2000 (5.0) and anything
            // newer return false.
            return os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && (os.Version.Minor == 1 || os.Version.Minor == 2);
        }
    }
}
