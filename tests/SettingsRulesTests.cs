/*
 * Pins the settings normalizers. The session timeout is limited to 1–60 minutes, and stream
 * quality profiles run from 1 to 10 with Auto for the rest. Clipboard options form a two-bit flag
 * set, mouse speed is limited to 50–150, and theme names accept aliases.
 */
using pl.elmetix.eViewCore;

namespace eViewTests;

public class SettingsRulesTests
{
	/// <summary>
	/// Out-of-range values go to the nearest bound, 0 to 1 and 90 to 60, and IsValid is false for
	/// them.
	/// </summary>
	[Theory]
	[InlineData(0, 1, false)]
	[InlineData(90, 60, false)]
	[InlineData(1, 1, true)]
	[InlineData(60, 60, true)]
	public void SessionTimeoutClampsWhatIsNotValid(int minutes, int normalized, bool valid)
	{
		Assert.Equal(normalized, EViewSessionTimeout.Normalize(minutes));
		Assert.Equal(valid, EViewSessionTimeout.IsValid(minutes));
	}

	[Theory]
	[InlineData(-1, EViewDefaultStreamQuality.Auto)]
	[InlineData(0, EViewDefaultStreamQuality.Auto)]
	[InlineData(1, 1)]
	[InlineData(10, 10)]
	[InlineData(11, EViewDefaultStreamQuality.Auto)]
	public void StreamQualityOutsideTheProfilesFallsBackToAuto(int profileId, int normalized)
	{
		Assert.Equal(normalized, EViewDefaultStreamQuality.Normalize(profileId));
	}

	[Fact]
	public void ClipboardOptionsKeepOnlyTheKnownFlags()
	{
		// Only bit 1, synchronization, and bit 2, always-show notification, are kept: 7 becomes 3
		// and 4 becomes 0.
		Assert.Equal(3, EViewClipboardOptions.Normalize(7));
		Assert.Equal(0, EViewClipboardOptions.Normalize(4));
		// Default has synchronization on and the notification flag off.
		Assert.True(EViewClipboardOptions.IsSynchronizationEnabled(EViewClipboardOptions.Default));
		Assert.False(EViewClipboardOptions.IsAlwaysShowCopyNotificationEnabled(EViewClipboardOptions.Default));
		Assert.False(EViewClipboardOptions.IsSynchronizationEnabled(2));
		Assert.True(EViewClipboardOptions.IsAlwaysShowCopyNotificationEnabled(6));
		Assert.Equal(3, EViewClipboardOptions.SetFlag(1, EViewClipboardOptions.AlwaysShowCopyNotification, true));
		Assert.Equal(2, EViewClipboardOptions.SetFlag(7, EViewClipboardOptions.SynchronizationEnabled, false));
		// SetFlag also normalizes: flag 4 changes nothing, and 5 with 4 cleared still drops to 1.
		Assert.Equal(1, EViewClipboardOptions.SetFlag(1, 4, true));
		Assert.Equal(1, EViewClipboardOptions.SetFlag(5, 4, false));
	}

	/// <summary>
	/// 30 rises to 50 and 200 falls to 150; 120 is inside the range and kept.
	/// </summary>
	[Theory]
	[InlineData(30, 50)]
	[InlineData(200, 150)]
	[InlineData(120, 120)]
	public void MouseSpeedIsClamped(int value, int normalized)
	{
		Assert.Equal(normalized, EViewMouseSpeed.Normalize(value));
	}

	/// <summary>
	/// Input is trimmed and case-insensitive. Null, blank, Auto, automatic and DEFAULT mean System
	/// and count as known. An unknown name also gives System, but TryNormalize returns false.
	/// </summary>
	[Theory]
	[InlineData(null, EViewThemeMode.System, true)]
	[InlineData("  ", EViewThemeMode.System, true)]
	[InlineData("Auto", EViewThemeMode.System, true)]
	[InlineData("automatic", EViewThemeMode.System, true)]
	[InlineData("DEFAULT", EViewThemeMode.System, true)]
	[InlineData(" Dark ", EViewThemeMode.Dark, true)]
	[InlineData("LIGHT", EViewThemeMode.Light, true)]
	[InlineData("blue", EViewThemeMode.System, false)]
	public void ThemeModeNormalizesAliasesAndUnknownValues(string? mode, string normalized, bool known)
	{
		Assert.Equal(known, EViewThemeMode.TryNormalize(mode, out string result));
		Assert.Equal(normalized, result);
		Assert.Equal(normalized, EViewThemeMode.Normalize(mode));
	}
}
