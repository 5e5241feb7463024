namespace elmetix;

/// <summary>
/// Server settings of the failover transport. Each value is read from the environment variable
/// of the same name and is empty when that is unset; a caller may also set it.
/// </summary>
public static class secData
{
	public static string eViewServerIP { get; set; } = Read(nameof(eViewServerIP));
	public static string eViewServerHost { get; set; } = Read(nameof(eViewServerHost));
	public static string eViewServerDNS { get; set; } = Read(nameof(eViewServerDNS));
	public static string eViewApiHost { get; set; } = Read(nameof(eViewApiHost));

	private static string Read(string name)
	{
		return Environment.GetEnvironmentVariable(name) ?? "";
	}
}
