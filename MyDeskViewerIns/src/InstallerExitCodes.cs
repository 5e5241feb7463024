/*
 * Defines the installer's numeric exit codes, maps an exception to one of them, and turns a code
 * into a fixed English description. FromException inspects the exception and then each inner
 * exception in turn, returning on the first one that matches a known category.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;

namespace pl.elmetix.MyDeskViewerIns
{
    internal static class InstallerExitCodes
    {
        public const int Success = 0;
        public const int CancelledByUser = 10;
        public const int ApplicationAlreadyExists = 11;
        public const int InstallationAlreadyInProgress = 12;
        public const int DiskFull = 13;
        public const int RebootRequired = 14;
        public const int NetworkFailure = 15;
        public const int PackageRejected = 16;
        public const int MiscellaneousFailure = 99;

        /// <summary>
        /// A null argument or a chain with no match yields MiscellaneousFailure (99). It never
        /// yields Success, RebootRequired, ApplicationAlreadyExists or
        /// InstallationAlreadyInProgress; callers pick those directly.
        /// </summary>
        public static int FromException(Exception exception)
        {
            for (Exception? current = exception; current is not null; current = current.InnerException)
            {
                // Other native codes fall through to the checks below for the same exception.
                if (current is Win32Exception win32Exception)
                {
                    const int ERROR_CANCELLED = 1223;
                    const int ERROR_ACCESS_DISABLED_BY_POLICY = 1260;

                    if (win32Exception.NativeErrorCode == ERROR_CANCELLED)
                    {
                        return CancelledByUser;
                    }

                    if (win32Exception.NativeErrorCode == ERROR_ACCESS_DISABLED_BY_POLICY)
                    {
                        return PackageRejected;
                    }
                }

                if (current is IOException ioException)
                {
                    const int ERROR_DISK_FULL = 112;
                    const int ERROR_HANDLE_DISK_FULL = 39;

                    // The low 16 bits of an HRESULT hold the Win32 error; for example 0x80070070 &
                    // 0xFFFF is 0x70, which is 112, so DiskFull is returned.
                    int win32Code = ioException.HResult & 0xFFFF;
                    if (win32Code is ERROR_DISK_FULL or ERROR_HANDLE_DISK_FULL)
                    {
                        return DiskFull;
                    }
                }

                // TaskCanceledException counts as a network failure because HttpClient reports
                // timeouts that way.
                if (current is HttpRequestException or WebException or SocketException or TaskCanceledException)
                {
                    return NetworkFailure;
                }

                if (current is SecurityException)
                {
                    return PackageRejected;
                }
            }

            return MiscellaneousFailure;
        }

        public static string Describe(int exitCode)
        {
            // Codes outside the defined set describe as Unknown installer result.
            return exitCode switch
            {
                Success => "Installation successful",
                CancelledByUser => "Installation cancelled by user",
                ApplicationAlreadyExists => "Application already exists",
                InstallationAlreadyInProgress => "Installation already in progress",
                DiskFull => "Disk space is full",
                RebootRequired => "Reboot required",
                NetworkFailure => "Network failure",
                PackageRejected => "Package rejected during installation",
                MiscellaneousFailure => "Miscellaneous installation failure",
                _ => "Unknown installer result"
            };
        }
    }
}
