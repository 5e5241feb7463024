/*
 * Boots the installer: the constructor starts a log session and hooks handlers for dispatcher,
 * AppDomain and unobserved task exceptions, then OnStartup sets the UI culture, initializes
 * localization and routes by command line. An uninstall command line runs the uninstall and shuts
 * down with its exit code, a runtime-install command line is handled by Netinst and skips normal
 * startup, and anything else continues to base startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using pl.elmetix.eViewCore;

namespace pl.elmetix.MyDeskViewerIns
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly string elogPrefix = "App.xaml.cs";

        protected override async void OnStartup(StartupEventArgs e)
        {
            try
            {
                InstallerFileLog.Write("OnStartup", "OnStartup entered. args=" + string.Join(" ", e.Args ?? Array.Empty<string>()));
                // Each startup entry goes to the log twice, once through Write and once through
                // LogAsync with the elogPrefix source.
                await InstallerFileLog.LogAsync(elogPrefix, nameof(OnStartup), "OnStartup entered. args=" + string.Join(" ", e.Args ?? Array.Empty<string>()));

                // Runs before InitializeFromArgs, so localization starts with the Windows UI
                // culture already set unless a language argument was given.
                ApplyWindowsSystemUiCultureIfNoLanguageArgument(e.Args);
                InstallerLocalization.InitializeFromArgs(e.Args);

                // Checked first, so an uninstall command line never reaches the runtime-install
                // branch or base.OnStartup.
                if (InstallerMaintenance.IsUninstallCommandLine(e.Args))
                {
                    int uninstallExitCode = await InstallerMaintenance.UninstallAsync(e.Args);
                    await InstallerFileLog.LogAsync(elogPrefix, nameof(OnStartup), "Uninstall command line handled. exitCode=" + uninstallExitCode);
                    Shutdown(uninstallExitCode);
                    return;
                }

                // On true, OnStartup returns without calling Shutdown or base.OnStartup.
                if (await Netinst.HandleRuntimeInstallCommandLineAsync(e.Args, nameof(OnStartup)))
                {
                    await InstallerFileLog.LogAsync(elogPrefix, nameof(OnStartup), "Runtime-install command line handled. Normal UI startup skipped.");
                    return;
                }

                base.OnStartup(e);
                await InstallerFileLog.LogAsync(elogPrefix, nameof(OnStartup), "base.OnStartup completed.");
            }
            catch (Exception ex)
            {
                // OnStartup is async void, so nothing upstream could catch this; the exception is
                // logged, shown in full and turned into exit code 99.
                InstallerFileLog.Write("OnStartup", "FATAL startup exception", ex);
                _ = InstallerFileLog.LogAsync(elogPrefix, nameof(OnStartup), "FATAL startup exception: " + ex);
                MessageBox.Show(ex.ToString(), InstallerLocalization.T("StartupErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(InstallerExitCodes.MiscellaneousFailure);
            }
        }

        public App()
        {
            // Runs before OnStartup, so the session header precedes every startup entry.
            InstallerFileLog.StartSession(Environment.GetCommandLineArgs());
            InstallerFileLog.Write("App", "App ctor started. Local installer logging enabled.");

            this.DispatcherUnhandledException += (_, args) =>
            {
                InstallerFileLog.Write("DispatcherUnhandledException", "FATAL dispatcher exception", args.Exception);
                _ = InstallerFileLog.LogAsync(elogPrefix, nameof(DispatcherUnhandledException), "FATAL: " + args.Exception);
                try
                {
                    MessageBox.Show(args.Exception.ToString(), InstallerLocalization.T("InstallerErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch { }
                // Marking it handled keeps WPF from crashing the process, and Shutdown exits with
                // the catch-all code instead.
                args.Handled = true;
                Shutdown(InstallerExitCodes.MiscellaneousFailure);
            };

            // Only logs; handling this event cannot keep the process from terminating.
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                InstallerFileLog.Write("UnhandledException", "FATAL: " + (args.ExceptionObject?.ToString() ?? "unknown"));
                _ = InstallerFileLog.LogAsync(elogPrefix, "UnhandledException", "FATAL: " + (args.ExceptionObject?.ToString() ?? "unknown"));
            };

            TaskScheduler.UnobservedTaskException += (_, args) =>
            {
                InstallerFileLog.Write("UnobservedTaskException", "FATAL TASK", args.Exception);
                _ = InstallerFileLog.LogAsync(elogPrefix, "UnobservedTaskException", "FATAL TASK: " + args.Exception);
                // Marks the exception observed so the runtime does not escalate it further.
                args.SetObserved();
            };
        }

        /// <summary>
        /// Recognizes --lang and /lang, alone or as --lang=value or /lang=value, ignoring case; for
        /// example /LANG=pl skips the override, while --language is not a match. Otherwise both the
        /// current and default thread UI culture become the installed Windows UI culture, so later
        /// threads inherit it.
        /// </summary>
        private static void ApplyWindowsSystemUiCultureIfNoLanguageArgument(IEnumerable<string>? args)
        {
            string[] values = args?.ToArray() ?? Array.Empty<string>();
            bool hasLanguageArg = values.Any(value =>
                value.Equals("--lang", StringComparison.OrdinalIgnoreCase) ||
                value.Equals("/lang", StringComparison.OrdinalIgnoreCase) ||
                value.StartsWith("--lang=", StringComparison.OrdinalIgnoreCase) ||
                value.StartsWith("/lang=", StringComparison.OrdinalIgnoreCase));

            if (hasLanguageArg)
            {
                return;
            }

            System.Globalization.CultureInfo systemUiCulture = System.Globalization.CultureInfo.InstalledUICulture;
            System.Globalization.CultureInfo.CurrentUICulture = systemUiCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = systemUiCulture;
        }
    }

}
