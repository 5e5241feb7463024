namespace pl.elmetix.eViewCore;

/// <summary>
/// Compares public release strings by their numeric prefix, so suffixes do not
/// affect the result. Calendar versions (yyyy.M.d.r) are mapped to
/// yy.(M*100+d).r.0 before comparison.
/// </summary>
public static class eViewVersion
{
	public static bool TryParseComparable(string? text, out Version version)
	{
		version = new Version(0, 0, 0, 0);
		string first = GetNumericPrefix(text);
		// A single whole number such as "5" is read as "5.0", since Version needs two parts.
		if (first.Length == 0 ||
			!Version.TryParse(first.Contains('.') ? first : first + ".0", out Version? parsed) ||
			parsed is null)
		{
			return false;
		}

		version = Normalize(parsed);
		return true;
	}

	/// <summary>Calendar versions become yy.Mdd.r.0; others get non-negative build and revision.</summary>
	public static Version Normalize(Version version)
	{
		int build = version.Build < 0 ? 0 : version.Build;
		int revision = version.Revision < 0 ? 0 : version.Revision;

		// Only year-like majors 2000–2099 with a valid month and day are remapped; 2025.3.7.2
		// becomes 25.307.2.0.
		if (version.Major >= 2000 && version.Major <= 2099 &&
			version.Minor >= 1 && version.Minor <= 12 &&
			build >= 1 && build <= 31)
		{
			return new Version(version.Major % 100, version.Minor * 100 + build, revision, 0);
		}

		return new Version(version.Major, version.Minor, build, revision);
	}

	public static int Compare(string? left, string? right)
	{
		bool leftComparable = TryParseComparable(left, out Version leftVersion);
		bool rightComparable = TryParseComparable(right, out Version rightVersion);
		// An unparseable string sorts below any parseable one; two unparseable strings compare
		// equal.
		if (leftComparable && rightComparable) return leftVersion.CompareTo(rightVersion);
		if (leftComparable) return 1;
		if (rightComparable) return -1;
		return 0;
	}

	public static bool IsNewer(string? candidate, string? reference)
	{
		return Compare(candidate, reference) > 0;
	}

	private static string GetNumericPrefix(string? text)
	{
		string value = (text ?? string.Empty).Trim();
		int end = 0;
		// Stops at the first character that is neither a digit nor a dot, so "1.4.2-beta" gives
		// "1.4.2"; leading or trailing dots are then trimmed.
		while (end < value.Length && (char.IsDigit(value[end]) || value[end] == '.'))
			end++;
		return value[..end].Trim('.');
	}
}
