/*
 * Makes sure a .NET 8 Windows Desktop Runtime is present under Program Files, and downloads and
 * quietly installs a pinned installer when it is not. EnsureWindowsDesktopRuntime8Async is the
 * central path. It checks the runtime folders, and if the runtime is missing it either relaunches
 * the current executable elevated with install arguments or, when already elevated, downloads the
 * installer, verifies it, runs it and polls until the runtime folder appears.
 * HandleRuntimeInstallCommandLineAsync is the receiving side of that relaunch and ends the process
 * with exit code 0 or 1. One semaphore serialises every ensure call so two installs never overlap.
 * Downloads land in a temporary file that is moved into place only after it passes the size,
 * header and Authenticode checks.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
namespace pl.elmetix.eViewCore
{
    public static class Netinst
    {
        /// <summary>
        /// Passed as the first argument of every log call, so entries from this class share one
        /// source tag.
        /// </summary>
        private const string LogPrefix = "eViewCore/Netinst.cs";

        /// <summary>
        /// Pinned version string that names the exact folder IsWindowsDesktopRuntime827Installed
        /// looks for, so it has to stay in step with the installer file name and URL constants
        /// below.
        /// </summary>
        public const string WindowsDesktopRuntimeVersion =
            "8.0.29";

        /// <summary>
        /// Installer file name inside the shared installers folder; a cached file of this name is
        /// reused only while it still passes IsValidRuntimeInstallerFile.
        /// </summary>
        public const string WindowsDesktopRuntimeFileName =
            "windowsdesktop-runtime-8.0.29-win-x64.exe";

        /// <summary>
        /// First download source tried by DownloadWindowsDesktopRuntimeAsync.
        /// </summary>
        public const string WindowsDesktopRuntimeMicrosoftUrl =
            "https://builds.dotnet.microsoft.com/dotnet/WindowsDesktop/8.0.29/windowsdesktop-runtime-8.0.29-win-x64.exe";

        /// <summary>
        /// Second source, tried only after the first fails to download or fails validation; its
        /// file must pass the same signer check to be accepted.
        /// </summary>
        public const string WindowsDesktopRuntimeFallbackUrl =
            "https://downloads.example/net.exe";

        /// <summary>
        /// A count of one lets EnsureWindowsDesktopRuntime8Async run for one caller at a time; the
        /// finally block releases it on every path, including exceptions.
        /// </summary>
        private static readonly SemaphoreSlim InstallLock = new(1, 1);

        /// <summary>
        /// Set on the first background request and never cleared, so later calls to
        /// EnsureWindowsDesktopRuntime8InBackground in the same process return at once.
        /// </summary>
        private static bool _checkStarted;

        /// <summary>
        /// Reports whether any folder whose name parses as a major-version-8 version exists under
        /// the shared WindowsDesktop folder; any I/O or access error yields false.
        /// </summary>
        public static bool IsWindowsDesktopRuntime8Installed()
        {
            try
            {
                // Each installed runtime version gets its own subfolder one level below this root,
                // named after its version.
                var runtimeRootPath =
                    Path.Combine(
                        Environment.GetFolderPath(
                            Environment.SpecialFolder.ProgramFiles),
                        "dotnet",
                        "shared",
                        "Microsoft.WindowsDesktop.App");

                if (!Directory.Exists(runtimeRootPath))
                    return false;

                foreach (var runtimeDirectory in Directory.GetDirectories(runtimeRootPath))
                {
                    var versionText =
                        Path.GetFileName(runtimeDirectory);

                    // A folder named 8.0.29 parses to Major 8 and matches; a name that does not
                    // parse as a version, such as one with a preview suffix, is skipped instead of
                    // failing the scan.
                    if (Version.TryParse(versionText, out var version)
                        && version.Major == 8)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            // Reached when the root is missing, no folder matched, or enumeration threw.
            return false;
        }

        /// <summary>
        /// Checks only the folder named exactly by WindowsDesktopRuntimeVersion, so any other 8.x
        /// patch folder counts as missing here; any exception yields false.
        /// </summary>
        public static bool IsWindowsDesktopRuntime827Installed()
        {
            try
            {
                var runtimeFolderPath =
                    Path.Combine(
                        Environment.GetFolderPath(
                            Environment.SpecialFolder.ProgramFiles),
                        "dotnet",
                        "shared",
                        "Microsoft.WindowsDesktop.App",
                        WindowsDesktopRuntimeVersion);

                return Directory.Exists(runtimeFolderPath);
            }
            catch
            {
                return false;
            }
        }

        [DllImport(
            "wintrust.dll",
            SetLastError = true,
            ExactSpelling = true
        )]
        private static extern uint WinVerifyTrust(
            IntPtr hwnd,
            [MarshalAs(UnmanagedType.LPStruct)]
            Guid pgActionID,
            ref WINTRUST_DATA pWVTData
        );

        /// <summary>
        /// Starts the ensure flow on a thread-pool task without awaiting it, so the boolean result
        /// is discarded and exceptions are logged instead of reaching the caller; from defaults to
        /// the caller's member name and is forwarded to every log entry.
        /// </summary>
        public static void EnsureWindowsDesktopRuntime8InBackground(
            bool requireExact827 = false,
            bool restartAsAdminIfNeeded = true,
            [CallerMemberName] string from = ""
        )
        {
            // Only this wrapper is guarded by the flag; direct calls to
            // EnsureWindowsDesktopRuntime8Async run every time.
            if (_checkStarted)
                return;

            _checkStarted = true;

            // The task is discarded, so the catch below is the only place its failures surface.
            _ = Task.Run(async () =>
            {
                try
                {
                    await EnsureWindowsDesktopRuntime8Async(
                        requireExact827,
                        restartAsAdminIfNeeded,
                        from
                    );
                }
                catch (Exception ex)
                {
                    await global::elmetix.elog.log(
                        LogPrefix,
                        from,
                        "Background runtime check failed: " + ex,
                        false
                    );
                }
            });
        }

        /// <summary>
        /// Returns true when the runtime is already present, or was installed and then detected.
        /// Returns false when elevation is missing, when an elevated relaunch was started instead
        /// (the outcome then belongs to that process), or when download, install or detection
        /// fails. Exceptions are caught and logged, not thrown.
        /// </summary>
        public static async Task<bool> EnsureWindowsDesktopRuntime8Async(
            bool requireExact827 = false,
            bool restartAsAdminIfNeeded = true,
            [CallerMemberName] string from = ""
        )
        {
            // Waits for any running ensure call to finish; the next caller then repeats the check
            // and normally finds the runtime the first one installed.
            await InstallLock.WaitAsync();

            try
            {
                // requireExact827 selects the strict single-folder check; otherwise any 8.x folder
                // is enough.
                bool runtimeInstalled =
                    requireExact827
                        ? IsWindowsDesktopRuntime827Installed()
                        : IsWindowsDesktopRuntime8Installed();

                if (runtimeInstalled)
                {
                    await global::elmetix.elog.log(
                        LogPrefix,
                        from,
                        ".NET Windows Desktop Runtime OK. requireExact827="
                        + requireExact827,
                        false
                    );

                    return true;
                }

                await global::elmetix.elog.log(
                    LogPrefix,
                    from,
                    ".NET Windows Desktop Runtime missing. requireExact827="
                    + requireExact827,
                    false
                );

                // A non-elevated process never downloads or runs the installer itself; it can only
                // stop or relaunch elevated.
                if (!IsRunningAsAdministrator())
                {
                    // HandleRuntimeInstallCommandLineAsync passes false here, so a relaunched copy
                    // that still lacks rights stops instead of relaunching itself again.
                    if (!restartAsAdminIfNeeded)
                    {
                        await global::elmetix.elog.log(
                            LogPrefix,
                            from,
                            "Runtime install skipped: process is not elevated.",
                            false
                        );

                        return false;
                    }

                    await global::elmetix.elog.log(
                        LogPrefix,
                        from,
                        "Runtime install needs admin, restarting elevated helper.",
                        false
                    );

                    // The elevated copy is expected to route these arguments to
                    // HandleRuntimeInstallCommandLineAsync, which keeps the exact-version requirement.
                    var restartedAsAdmin =
                        RestartCurrentProcessAsAdmin(
                            requireExact827
                                ? "--install-dotnet-runtime --require-exact-runtime"
                                : "--install-dotnet-runtime"
                        );

                    // RestartCurrentProcessAsAdmin returns false when no executable path is found
                    // or the start throws, for example when the elevation prompt is declined.
                    if (!restartedAsAdmin)
                    {
                        await global::elmetix.elog.log(
                            LogPrefix,
                            from,
                            "Failed to start elevated runtime helper.",
                            false
                        );
                    }

                    // Returns false even after a successful relaunch, because this process does
                    // not wait for the helper and the runtime is not yet installed from its point
                    // of view.
                    return false;
                }

                // Throws InvalidOperationException when no source yields a valid file; the outer
                // catch turns that into false.
                var installerPath =
                    await DownloadWindowsDesktopRuntimeAsync(from);

                var exitCode =
                    await InstallWindowsDesktopRuntimeSilentAsync(
                        installerPath,
                        from
                    );

                // Evaluated first so the detection polling below is skipped when the installer
                // already reported failure: an exit code of 5 gives exitCodeOk false and ok false
                // with no waiting.
                var exitCodeOk =
                    IsInstallerExitCodeOk(exitCode);

                // A good exit code alone is not enough; the runtime folder must also appear on
                // disk within the polling window.
                var runtimeReady =
                    exitCodeOk
                    && await WaitForRuntimeInstalledAsync(
                        requireExact827,
                        from
                    );

                var ok =
                    exitCodeOk && runtimeReady;

                await global::elmetix.elog.log(
                    LogPrefix,
                    from,
                    "Runtime install finished. installer="
                    + installerPath
                    + ", exitCode=" + exitCode
                    + ", exitCodeOk=" + exitCodeOk
                    + ", runtimeReady=" + runtimeReady
                    + ", ok=" + ok,
                    false
                );

                return ok;
            }
            catch (Exception ex)
            {
                await global::elmetix.elog.log(
                    LogPrefix,
                    from,
                    "Ensure runtime failed: " + ex,
                    false
                );

                return false;
            }
            finally
            {
                InstallLock.Release();
            }
        }

        /// <summary>
        /// Repeats the caller's check up to 15 times with 2000 ms between tries, and 15 × 2000 ms =
        /// 30 s is the figure in the failure message, so changing either value means updating that
        /// text. It returns on the first success without a further delay; a miss on the last try
        /// still sleeps once before the final log.
        /// </summary>
        private static async Task<bool>
        WaitForRuntimeInstalledAsync(
            bool requireExact827,
            [CallerMemberName] string from = ""
        )
        {
            var totalAttempts = 15;
            var delayMilliseconds = 2000;

            for (var attempt = 1;
                 attempt <= totalAttempts;
                 attempt++)
            {
                var installed =
                    requireExact827
                        ? IsWindowsDesktopRuntime827Installed()
                        : IsWindowsDesktopRuntime8Installed();

                if (installed)
                {
                    await global::elmetix.elog.log(
                        LogPrefix,
                        from,
                        "Runtime detected after install, attempt="
                        + attempt,
                        false
                    );

                    return true;
                }

                await Task.Delay(delayMilliseconds);
            }

            await global::elmetix.elog.log(
                LogPrefix,
                from,
                "Runtime was not detected within 30 seconds after installer exit.",
                false
            );

            return false;
        }

        /// <summary>
        /// Receiving side of the elevated relaunch. It returns false at once when neither install
        /// switch is present, so normal startup can go on; otherwise it runs the install without a
        /// further relaunch and ends the process.
        /// </summary>
        public static async Task<bool>
        HandleRuntimeInstallCommandLineAsync(
            string[]? args = null,
            [CallerMemberName] string from = ""
        )
        {
            // With args null the process's own command line is read, whose first element is the
            // executable path and cannot match the switches below.
            var commandLineArgs =
                args ?? Environment.GetCommandLineArgs();

            var hasRuntimeInstallArg =
                commandLineArgs.Any(x =>
                    string.Equals(
                        x,
                        "--install-dotnet-runtime",
                        StringComparison.OrdinalIgnoreCase
                    )
                    || string.Equals(
                        x,
                        "/install-dotnet-runtime",
                        StringComparison.OrdinalIgnoreCase
                    )
                );

            if (!hasRuntimeInstallArg)
                return false;

            await global::elmetix.elog.log(
                LogPrefix,
                from,
                "Command line runtime install requested.",
                false
            );

            // --require-exact-runtime, also matched in any case, carries the strict version check
            // across the relaunch.
            var ok =
                await EnsureWindowsDesktopRuntime8Async(
                    requireExact827: commandLineArgs.Contains(
                        "--require-exact-runtime",
                        StringComparer.OrdinalIgnoreCase
                    ),
                    restartAsAdminIfNeeded: false,
                    from: from
                );

            // Exit code 0 on success and 1 on failure lets whatever started the helper read the
            // outcome.
            Environment.Exit(ok ? 0 : 1);

            return true;
        }

        /// <summary>
        /// Returns the path of a validated installer in the machine-wide application data folder. A
        /// cached copy is reused when it still validates; otherwise each source is tried in order,
        /// and the method throws with every collected error if all of them fail.
        /// </summary>
        private static async Task<string>
        DownloadWindowsDesktopRuntimeAsync(
            [CallerMemberName] string from = ""
        )
        {
            var installerDirectoryPath =
                Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData
                    ),
                    "elmetix.pl",
                    "eView",
                    "installers"
                );

            // CreateDirectory also succeeds when the folder already exists, so repeated runs need
            // no check.
            Directory.CreateDirectory(
                installerDirectoryPath
            );

            var installerPath =
                Path.Combine(
                    installerDirectoryPath,
                    WindowsDesktopRuntimeFileName
                );

            // A cached file is reused only if it passes the full size, header and signature check,
            // so a truncated or altered file is downloaded again.
            if (IsValidRuntimeInstallerFile(installerPath))
            {
                await global::elmetix.elog.log(
                    LogPrefix,
                    from,
                    "Runtime installer already exists: "
                    + installerPath
                    + ", size="
                    + new FileInfo(installerPath).Length,
                    false
                );

                return installerPath;
            }

            // Removes an invalid leftover so the final path never holds a file that failed
            // validation.
            TryDeleteFile(installerPath);

            string[] downloadUrls =
            {
                WindowsDesktopRuntimeMicrosoftUrl,
                WindowsDesktopRuntimeFallbackUrl
            };

            var errors = new List<string>();

            foreach (var downloadUrl in downloadUrls)
            {
                // Each attempt writes to a .tmp sibling, so the final name only ever points to a
                // validated file; an interrupted transfer leaves at most the temp file, which the
                // next attempt deletes.
                var tempInstallerPath =
                    installerPath + ".tmp";

                TryDeleteFile(tempInstallerPath);

                try
                {
                    await DownloadRuntimeFromUrlAsync(
                        downloadUrl,
                        tempInstallerPath,
                        from
                    );

                    if (!IsValidRuntimeInstallerFile(
                            tempInstallerPath))
                    {
                        throw new InvalidDataException(
                            "Downloaded file is not a valid Windows Desktop Runtime installer."
                        );
                    }

                    // File.Move throws when the destination exists, so anything at the final path
                    // is removed first.
                    TryDeleteFile(installerPath);

                    File.Move(
                        tempInstallerPath,
                        installerPath
                    );

                    await global::elmetix.elog.log(
                        LogPrefix,
                        from,
                        "Runtime downloaded successfully. source="
                        + downloadUrl
                        + ", path="
                        + installerPath
                        + ", size="
                        + new FileInfo(installerPath).Length,
                        false
                    );

                    return installerPath;
                }
                catch (Exception ex)
                {
                    // Any failure, whether HTTP, I/O or validation, removes the temp file and
                    // moves on to the next source.
                    TryDeleteFile(tempInstallerPath);

                    var errorText =
                        "Runtime download failed. source="
                        + downloadUrl
                        + ", error="
                        + ex.Message;

                    errors.Add(errorText);

                    await global::elmetix.elog.log(
                        LogPrefix,
                        from,
                        errorText,
                        false
                    );
                }
            }

            // With two failing sources the message ends with both error texts joined by " | ".
            throw new InvalidOperationException(
                "Windows Desktop Runtime download failed from all configured sources. "
                + string.Join(" | ", errors)
            );
        }

        /// <summary>
        /// Streams the response body straight to disk: ResponseHeadersRead returns as soon as
        /// headers arrive, so the installer is not buffered whole in memory. A non-success status
        /// throws before the destination file is created.
        /// </summary>
        private static async Task
        DownloadRuntimeFromUrlAsync(
            string url,
            string destinationPath,
            [CallerMemberName] string from = ""
        )
        {
            await global::elmetix.elog.log(
                LogPrefix,
                from,
                "Downloading runtime from: " + url,
                false
            );

            // Handler and client are created for this call only and disposed when it returns;
            // redirects from the source URL are followed.
            using var handler =
                new HttpClientHandler
                {
                    AllowAutoRedirect = true
                };

            using var client =
                new HttpClient(handler)
                {
                    Timeout = TimeSpan.FromMinutes(10)
                };

            client.DefaultRequestHeaders.UserAgent.ParseAdd(
                "MyDeskViewerIns/1.0"
            );

            using var response =
                await client.GetAsync(
                    url,
                    HttpCompletionOption.ResponseHeadersRead
                );

            response.EnsureSuccessStatusCode();

            await using var source =
                await response.Content.ReadAsStreamAsync();

            // FileMode.Create truncates any existing file, FileShare.None keeps other openers out
            // until disposal, and the stream uses a 1 MiB buffer with asynchronous I/O.
            await using var destination =
                new FileStream(
                    destinationPath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    1024 * 1024,
                    true
                );

            await source.CopyToAsync(destination);
            await destination.FlushAsync();
        }

        /// <summary>
        /// Accepts a file only when it exists, is larger than 10 MiB, starts with the two header
        /// bytes expected of an executable, passes WinVerifyTrust and has a signer subject
        /// containing Microsoft Corporation. The cheap checks run first, so small or non-executable
        /// files never reach the signature API. Any exception, such as an unsigned file, yields
        /// false.
        /// </summary>
        private static bool IsValidRuntimeInstallerFile(
            string filePath
        )
        {
            try
            {
                if (!File.Exists(filePath))
                    return false;

                // 10 × 1024 × 1024 = 10,485,760 bytes; a file of exactly that size is rejected
                // because the test needs strictly more.
                if (new FileInfo(filePath).Length <= 10 * 1024 * 1024)
                    return false;

                using (var stream =
                    File.OpenRead(filePath))
                {
                    // ReadByte returns -1 at end of stream, which can never equal the expected
                    // bytes, so a short read also fails.
                    var firstByte =
                        stream.ReadByte();

                    var secondByte =
                        stream.ReadByte();

                    if (firstByte != 0x4D || secondByte != 0x5A)
                        return false;
                }

                // Signature validity is checked before the subject, since the subject test alone
                // would accept any certificate that merely carries that name.
                if (!IsAuthenticodeSignatureValid(filePath))
                    return false;

                // using disposes the certificate object once its subject has been read.
                using var signer =
                    LoadAuthenticodeSigner(filePath);

                return (signer.Subject
                        ?? "")
                        .Contains(
                            "Microsoft Corporation",
                            StringComparison.OrdinalIgnoreCase
                        );
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the signer certificate embedded in the signed file, or throws
        /// CryptographicException when its content type is not Authenticode, which the caller's
        /// catch turns into false.
        /// </summary>
        private static X509Certificate2 LoadAuthenticodeSigner(
            string filePath
        )
        {
            if (X509Certificate2.GetCertContentType(filePath) != X509ContentType.Authenticode)
            {
                throw new CryptographicException(
                    "The file does not contain an Authenticode signature."
                );
            }

            return new X509Certificate2(
                filePath
            );
        }

        /// <summary>
        /// Builds a WINTRUST_FILE_INFO in unmanaged memory, points a WINTRUST_DATA at it and calls
        /// WinVerifyTrust with a fixed action GUID; a return of 0 counts as valid and any other
        /// value as invalid.
        /// </summary>
        private static bool IsAuthenticodeSignatureValid(
            string filePath
        )
        {
            var actionId =
                new Guid(
                    "00AAC56B-CD44-11D0-8CC2-00C04FC295EE"
                );

            var fileInfo =
                new WINTRUST_FILE_INFO(
                    filePath
                );

            // The file info must live in unmanaged memory because WINTRUST_DATA carries only a
            // pointer to it.
            var fileInfoBuffer =
                Marshal.AllocHGlobal(
                    Marshal.SizeOf<WINTRUST_FILE_INFO>()
                );

            try
            {
                // false for fDeleteOld because the buffer is freshly allocated and holds no
                // earlier structure to free.
                Marshal.StructureToPtr(
                    fileInfo,
                    fileInfoBuffer,
                    false
                );

                var trustData =
                    new WINTRUST_DATA(
                        fileInfoBuffer
                    );

                return WinVerifyTrust(IntPtr.Zero, actionId, ref trustData) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string that StructureToPtr
                // allocated; it must run before the buffer itself is freed, or that string leaks.
                Marshal.DestroyStructure<WINTRUST_FILE_INFO>(
                    fileInfoBuffer
                );

                Marshal.FreeHGlobal(
                    fileInfoBuffer
                );
            }
        }

        /// <summary>
        /// Deletes if present and ignores any failure such as a locked file, so callers can use it
        /// freely before and after each download.
        /// </summary>
        private static void TryDeleteFile(
            string filePath
        )
        {
            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sequential Unicode layout makes the marshaled block follow the declared field order, so
        /// fields must not be reordered or added.
        /// </summary>
        [StructLayout(
            LayoutKind.Sequential,
            CharSet = CharSet.Unicode
        )]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;

            [MarshalAs(
                UnmanagedType.LPWStr
            )]
            public string pcwszFilePath;

            public IntPtr hFile;

            public IntPtr pgKnownSubject;

            public WINTRUST_FILE_INFO(
                string filePath
            )
            {
                // cbStruct holds the marshaled size of this structure as computed by the
                // marshaler.
                cbStruct =
                    (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>();

                // Marshaled as a pointer to a wide string because of the LPWStr attribute; hFile
                // and pgKnownSubject stay zero.
                pcwszFilePath = filePath;

                hFile = IntPtr.Zero;

                pgKnownSubject = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Marshaled field by field in declaration order, so reordering or adding fields changes
        /// the block WinVerifyTrust receives.
        /// </summary>
        [StructLayout(
            LayoutKind.Sequential,
            CharSet = CharSet.Unicode
        )]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;

            public IntPtr pPolicyCallbackData;

            public IntPtr pSIPClientData;

            public uint dwUIChoice;

            public uint fdwRevocationChecks;

            public uint dwUnionChoice;

            public IntPtr pFile;

            public uint dwStateAction;

            public IntPtr hWVTStateData;

            [MarshalAs(
                UnmanagedType.LPWStr
            )]
            public string pwszURLReference;

            public uint dwProvFlags;

            public uint dwUIContext;

            /// <summary>
            /// Sets fixed option values and points pFile at the caller's file-info buffer, which
            /// must stay allocated until WinVerifyTrust returns.
            /// </summary>
            public WINTRUST_DATA(
                IntPtr fileInfo
            )
            {
                cbStruct =
                    (uint)Marshal.SizeOf<WINTRUST_DATA>();

                pPolicyCallbackData =
                    IntPtr.Zero;

                pSIPClientData =
                    IntPtr.Zero;

                dwUIChoice =
                    2;

                fdwRevocationChecks =
                    0;

                dwUnionChoice =
                    1;

                pFile =
                    fileInfo;

                dwStateAction =
                    0;

                hWVTStateData =
                    IntPtr.Zero;

                pwszURLReference =
                    null!;

                dwProvFlags =
                    0x20;

                dwUIContext =
                    0;
            }
        }

        /// <summary>
        /// Runs the installer with quiet, no-restart arguments and a log file next to it, waits for
        /// it to exit and returns its exit code, or -1 when Process.Start returns null.
        /// </summary>
        private static async Task<int>
        InstallWindowsDesktopRuntimeSilentAsync(
            string installerPath,
            [CallerMemberName] string from = ""
        )
        {
            await global::elmetix.elog.log(
                LogPrefix,
                from,
                "Installing runtime silently: "
                + installerPath,
                false
            );

            // Falls back to the application folder when the installer path has no directory part.
            var workingDirectory =
                Path.GetDirectoryName(installerPath)
                ?? AppContext.BaseDirectory;

            // The installer's own log goes into the same folder as the cached installer.
            var setupLogPath =
                Path.Combine(
                    workingDirectory,
                    "windowsdesktop-runtime-install.log"
                );

            var startInfo =
                new ProcessStartInfo
                {
                    FileName =
                        installerPath,

                    Arguments =
                        "/install /quiet /norestart "
                        + "/log \"" + setupLogPath + "\"",

                    UseShellExecute = true,

                    WorkingDirectory =
                        Path.GetDirectoryName(installerPath)
                        ?? ""
                };

            // With UseShellExecute true Process.Start can return null when no new process handle
            // is obtained; that case maps to -1, which IsInstallerExitCodeOk rejects.
            using var process =
                Process.Start(startInfo);

            if (process == null)
            {
                await global::elmetix.elog.log(
                    LogPrefix,
                    from,
                    "Runtime installer process did not start.",
                    false
                );

                return -1;
            }

            await process.WaitForExitAsync();

            await global::elmetix.elog.log(
                LogPrefix,
                from,
                "Runtime installer exit code: "
                + process.ExitCode,
                false
            );

            return process.ExitCode;
        }

        /// <summary>
        /// Relaunches the running executable through the shell runas verb, which brings up the
        /// elevation prompt, and returns true as soon as the start call succeeds, without waiting
        /// for the new process. It returns false when no executable path exists or the start
        /// throws.
        /// </summary>
        private static bool RestartCurrentProcessAsAdmin(
            string arguments
        )
        {
            try
            {
                // Environment.ProcessPath is used first, the main module file name only when it is
                // null, and an empty string when both are missing.
                var processPath =
                    Environment.ProcessPath
                    ?? Process.GetCurrentProcess()
                        .MainModule?.FileName
                    ?? "";

                if (string.IsNullOrWhiteSpace(processPath)
                    || !File.Exists(processPath))
                {
                    return false;
                }

                _ = Process.Start(
                    new ProcessStartInfo
                    {
                        FileName =
                            processPath,

                        Arguments =
                            arguments,

                        UseShellExecute =
                            true,

                        Verb =
                            "runas",

                        WorkingDirectory =
                            AppContext.BaseDirectory
                    }
                );

                return true;
            }
            catch (Exception ex)
            {
                // The log call is not awaited because this method is synchronous, so its task is
                // discarded.
                _ = global::elmetix.elog.log(
                    LogPrefix,
                    "RestartCurrentProcessAsAdmin",
                    "Restart as admin failed: "
                    + ex.Message,
                    false
                );

                return false;
            }
        }

        /// <summary>
        /// Checks whether the current identity is in the built-in Administrators role; any failure
        /// counts as not elevated.
        /// </summary>
        private static bool IsRunningAsAdministrator()
        {
            try
            {
                using var identity =
                    WindowsIdentity.GetCurrent();

                return new WindowsPrincipal(identity).IsInRole(
                    WindowsBuiltInRole.Administrator
                );
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Treats 0, 1641 and 3010 as success and anything else as failure, including the -1 used
        /// when the installer did not start. Example: 3010 gives true, and the caller still polls
        /// for the runtime folder afterwards.
        /// </summary>
        private static bool IsInstallerExitCodeOk(
            int exitCode
        )
        {
            return exitCode switch
            {
                0 => true,
                1641 => true,
                3010 => true,
                _ => false
            };
        }
    }
}
