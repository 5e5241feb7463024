/*
 * Handles the installer's uninstall path. IsUninstallCommandLine tells whether the command line
 * asks for removal. UninstallAsync then asks the user to confirm, stops and deletes the service
 * through sc.exe, and deletes the application folder under Program Files. RunServiceControlAsync
 * turns each sc.exe exit code into either a return or an exception, so the single catch block in
 * UninstallAsync turns any failure into a message box and an exit code. The service steps run
 * before the folder is removed, since a running service could keep files in that folder open.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace pl.elmetix.MyDeskViewerIns
{
    /// <summary>
    /// Uninstall entry point: removes the background service and the application folder, and
    /// keeps the logs and user data in ProgramData and C:\SYS.
    /// </summary>
    internal static class InstallerMaintenance
    {
        /// <summary>
        /// Source tag passed as the first argument of every log call in this class.
        /// </summary>
        private static readonly string elogPrefix = "InstallerMaintenance.cs";

        /// <summary>
        /// The installer's texts give the program and its service this one name.
        /// </summary>
        private const string ProductName = "MyDeskViewer";

        /// <summary>
        /// Win32 error codes, which sc.exe returns as its process exit code.
        /// </summary>
        private const int ERROR_ACCESS_DENIED = 5;
        /// <summary>
        /// Accepted for both stop and delete, so uninstall still succeeds on a machine where the
        /// service was never registered.
        /// </summary>
        private const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;
        /// <summary>
        /// Accepted for stop only, since a service that is not running still has to be deleted.
        /// </summary>
        private const int ERROR_SERVICE_NOT_ACTIVE = 1062;

        public static bool IsUninstallCommandLine(string[] args)
        {
            // Matches --uninstall or /uninstall anywhere in args, ignoring case; null args counts
            // as empty and gives false.
            return (args ?? Array.Empty<string>()).Any(x =>
                string.Equals(x, "--uninstall", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(x, "/uninstall", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns CancelledByUser unless the user answers Yes, Success after a full removal, and
        /// otherwise the code FromException gives for the first failure.
        /// </summary>
        public static async Task<int> UninstallAsync(string[] args)
        {
            await InstallerFileLog.LogAsync(elogPrefix, nameof(UninstallAsync), "Uninstall requested. args=" + string.Join(" ", args ?? Array.Empty<string>()));

            // Any answer other than Yes returns here, before anything is changed.
            if (MessageBox.Show(InstallerLocalization.T("UninstallConfirm"), InstallerLocalization.T("UninstallTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                await InstallerFileLog.LogAsync(elogPrefix, nameof(UninstallAsync), "Uninstall cancelled by user.");
                return InstallerExitCodes.CancelledByUser;
            }

            try
            {
                // A service that is not there, or not running, is no error.
                await RunServiceControlAsync("stop", ERROR_SERVICE_DOES_NOT_EXIST, ERROR_SERVICE_NOT_ACTIVE);
                await RunServiceControlAsync("delete", ERROR_SERVICE_DOES_NOT_EXIST);

                // Only the application folder goes; ProgramData and C:\SYS are kept.
                string applicationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ProductName);
                // Checked because Directory.Delete throws on a missing folder, so a repeated
                // uninstall still succeeds.
                if (Directory.Exists(applicationFolder))
                {
                    // Recursive delete; a file that cannot be removed throws into the catch below,
                    // and files deleted before it stay deleted.
                    Directory.Delete(applicationFolder, true);
                }

                await InstallerFileLog.LogAsync(elogPrefix, nameof(UninstallAsync), "Uninstall completed. removed=" + applicationFolder);
                MessageBox.Show(InstallerLocalization.T("Uninstalled"), InstallerLocalization.T("UninstallTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
                return InstallerExitCodes.Success;
            }
            catch (Exception ex)
            {
                // The whole exception text, stack trace included, goes to the log; the user sees
                // only the message.
                await InstallerFileLog.LogAsync(elogPrefix, nameof(UninstallAsync), "Uninstall failed: " + ex);

                // Access denied from sc.exe arrives here as UnauthorizedAccessException, as do
                // permission failures from Directory.Delete, so both get the admin-required text
                // with the raw message as its argument.
                if (ex is UnauthorizedAccessException)
                {
                    MessageBox.Show(InstallerLocalization.T("AdminRequiredUninstall", ex.Message), InstallerLocalization.T("UninstallTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(ex.Message, InstallerLocalization.T("InstallerErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return InstallerExitCodes.FromException(ex);
            }
        }

        /// <summary>
        /// Runs "sc.exe {command} MyDeskViewer". Exit code 0 and the accepted codes pass; access
        /// denied throws UnauthorizedAccessException, any other code a Win32Exception.
        /// </summary>
        private static async Task RunServiceControlAsync(string command, params int[] acceptedExitCodes)
        {
            using Process process = Process.Start(new ProcessStartInfo
            {
                FileName = "sc.exe",
                Arguments = command + " " + ProductName,
                UseShellExecute = false,
                CreateNoWindow = true
            }) ?? throw new InvalidOperationException("sc.exe did not start.");

            // Waits with no timeout; ExitCode can be read only after the process has exited.
            await process.WaitForExitAsync();
            await InstallerFileLog.LogAsync(elogPrefix, nameof(RunServiceControlAsync), "sc.exe " + command + " " + ProductName + " exitCode=" + process.ExitCode);

            // Example: stop on a service that is not running exits with 1062, which the stop call
            // accepts, so it returns normally.
            if (process.ExitCode == 0 || acceptedExitCodes.Contains(process.ExitCode))
            {
                return;
            }

            if (process.ExitCode == ERROR_ACCESS_DENIED)
            {
                // The message comes from Win32Exception, giving the system's own text for error 5.
                throw new UnauthorizedAccessException(new Win32Exception(ERROR_ACCESS_DENIED).Message);
            }

            // For any other code, NativeErrorCode carries that code and the message the system
            // text for it.
            throw new Win32Exception(process.ExitCode);
        }
    }
}
