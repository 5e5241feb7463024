/*
 * Calls both runtime install entry points in a process that is not elevated, expects false from
 * each, and checks that a skip entry is logged. Only the part of eViewCore.log written during the
 * test is searched, found from the length the file had beforehand.
 */
using pl.elmetix.eViewCore;

namespace eViewTests;

public class NetinstTests
{
	[Fact]
	public async Task RuntimeInstallIsSkippedWhenNotElevated()
	{
		string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "elmetix.pl", "eView", "eViewCore.log");
		int before = File.Exists(logPath) ? File.ReadAllText(logPath).Length : 0;

		Assert.False(await Netinst.HandleRuntimeInstallCommandLineAsync(new[] { "--lang=pl" }));
		Assert.False(await Netinst.EnsureWindowsDesktopRuntime8Async(restartAsAdminIfNeeded: false));

		string written = File.ReadAllText(logPath)[before..];
		// The entry's source ends with this test's method name, the caller, not with a Netinst
		// method.
		Assert.Contains("] [eViewCore/Netinst.cs/" + nameof(RuntimeInstallIsSkippedWhenNotElevated) + "] Runtime install skipped: process is not elevated.", written);
	}
}
