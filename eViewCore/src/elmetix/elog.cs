using System.Text;

namespace elmetix;

/// <summary>
/// Appends to one log file beside the runtime installer cache. Every failure is swallowed so
/// logging never reaches the caller.
/// </summary>
public static class elog
{
	private static readonly object Sync = new();

	public static Task log(string prefix, string from, string message, bool extended)
	{
		try
		{
			string directory = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"elmetix.pl",
				"eView");
			Directory.CreateDirectory(directory);

			lock (Sync)
			{
				File.AppendAllText(
					Path.Combine(directory, "eViewCore.log"),
					$"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [{prefix}/{from}] {message}{Environment.NewLine}",
					Encoding.UTF8);
			}
		}
		catch
		{
			// Ignore logger failures.
		}

		// The write is synchronous; the returned task is already complete.
		return Task.CompletedTask;
	}
}
