/*
 * Holds a service install outcome: success and error flags, optional start exit code, message,
 * existence.
 */
namespace pl.elmetix.eViewCore;

public sealed class WindowsServiceInstallResult
{
    public bool Success { get; set; }
    public bool HadError { get; set; }
    public int? StartExitCode { get; set; }
    public string Message { get; set; } = "";

    public bool ServiceExists { get; internal set; }
}
