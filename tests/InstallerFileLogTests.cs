/*
 * Writes a session header and three entries tagged with a unique marker, then reads the log file
 * back to check the line formats. A prefix and a method are joined with a slash inside the
 * brackets, and a blank prefix leaves only the method. Write puts the exception text on the line
 * after the message.
 */
using pl.elmetix.MyDeskViewerIns;

namespace eViewTests;

public class InstallerFileLogTests
{
	[Fact]
	public async Task EntriesAreAppendedToTheLogFile()
	{
		// A fresh marker keeps the matches to this run, since the file is appended to and may hold
		// older entries.
		string marker = Guid.NewGuid().ToString("N");

		InstallerFileLog.StartSession(new[] { "--lang=pl", marker });
		await InstallerFileLog.LogAsync("App.xaml.cs", "OnStartup", "joined " + marker);
		await InstallerFileLog.LogAsync(" ", "OnStartup", "bare " + marker);
		InstallerFileLog.Write("Setup", "failed " + marker, new InvalidOperationException("boom"));

		string log = File.ReadAllText(InstallerFileLog.LogPath);
		Assert.Contains("MyDeskViewer installer session started: ", log);
		Assert.Contains("Arguments: --lang=pl " + marker, log);
		Assert.Contains("] [App.xaml.cs/OnStartup] joined " + marker, log);
		Assert.Contains("] [OnStartup] bare " + marker, log);
		Assert.Contains("] [Setup] failed " + marker + Environment.NewLine + "System.InvalidOperationException: boom", log);
	}
}
