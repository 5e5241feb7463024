namespace pl.elmetix.eViewCore;

public static class eViewUpdatePreference
{
	/// <summary>
	/// The default preference; legacy metadata without an updateType line stands for it.
	/// </summary>
	public const int Default = 0;
	public const int Beta = 1;

	public static int Normalize(int value)
	{
		// Any value other than Beta, negative numbers included, falls back to Default.
		return value == Beta ? Beta : Default;
	}
}
