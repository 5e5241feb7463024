/*
 * Maps free-form theme text onto one of three fixed mode names; unknown input is reported as a
 * failure but is still mapped to system.
 */
namespace pl.elmetix.eViewCore;

public static class EViewThemeMode
{
	public const string System = "system";
	public const string Light = "light";
	public const string Dark = "dark";

	public static bool TryNormalize(string? mode, out string normalized)
	{
		// Matching ignores case and surrounding spaces, so null, empty, " AUTO " and "Default" all
		// become system.
		switch ((mode ?? "").Trim().ToLowerInvariant())
		{
			case System:
			case "default":
			case "auto":
			case "automatic":
			case "":
				normalized = System;
				return true;
			case Light:
				normalized = Light;
				return true;
			case Dark:
				normalized = Dark;
				return true;
			default:
				normalized = System;
				return false;
		}
	}

	public static string Normalize(string? mode)
	{
		// Callers that do not care about failure always get a valid mode, falling back to system.
		return TryNormalize(mode, out string normalized) ? normalized : System;
	}
}
