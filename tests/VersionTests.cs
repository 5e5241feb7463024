/*
 * Pins how eViewVersion maps release strings to comparable Version values, and how IsNewer
 * compares two strings.
 */
using pl.elmetix.eViewCore;

namespace eViewTests;

public class VersionTests
{
	/// <summary>
	/// A valid year.month.day is folded to two-digit year, month*100+day and build, so 2025.3.7.2
	/// becomes 25.307.2.0. 2025.13.1 is not a date and is kept, padded to four parts. A suffix and
	/// a trailing dot are dropped.
	/// </summary>
	[Theory]
	[InlineData("2025.3.7.2", "25.307.2.0")]
	[InlineData("2025.12.31", "25.1231.0.0")]
	[InlineData("2025.13.1", "2025.13.1.0")]
	[InlineData("1.4.2-beta", "1.4.2.0")]
	[InlineData(" 3.1. ", "3.1.0.0")]
	public void ReleaseStringsMapToComparableVersions(string text, string expected)
	{
		Assert.True(eViewVersion.TryParseComparable(text, out Version version));
		Assert.Equal(Version.Parse(expected), version);
	}

	[Theory]
	[InlineData(null)]
	[InlineData("")]
	[InlineData("beta")]
	[InlineData("v1.2")]
	public void UnparseableStringsAreRejected(string? text)
	{
		Assert.False(eViewVersion.TryParseComparable(text, out Version version));
		Assert.Equal(new Version(0, 0, 0, 0), version);
	}

	/// <summary>
	/// 2025.3.7.2 equals 25.307.2, so it is not newer, and an -rc suffix is ignored. A parseable
	/// candidate beats an unparseable reference, while an unparseable candidate is not newer, even
	/// against another unparseable one.
	/// </summary>
	[Theory]
	[InlineData("2025.3.8", "2025.3.7.9", true)]
	[InlineData("2025.3.7.2", "25.307.2", false)]
	[InlineData("1.4.2-rc", "1.4.2", false)]
	[InlineData("1.0", "beta", true)]
	[InlineData("beta", "1.0", false)]
	[InlineData("alpha", "beta", false)]
	public void IsNewerComparesTheNumericPrefix(string candidate, string reference, bool newer)
	{
		Assert.Equal(newer, eViewVersion.IsNewer(candidate, reference));
	}
}
