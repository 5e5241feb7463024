/*
 * Covers how InstallerLocalization picks its language and looks up texts. The language comes from
 * a --lang or /lang option, either as =value or as the next argument, and otherwise from the UI
 * culture. It is cut to a two-letter code, and English is used when the code is unknown. Every
 * test sets the language it needs first, because that state is static and shared between tests.
 */
using System.Globalization;
using pl.elmetix.MyDeskViewerIns;

namespace eViewTests;

public class InstallerLocalizationTests
{
	/// <summary>
	/// The first lang option wins, and a region is dropped, so ja-JP gives ja. An empty value or an
	/// unknown code gives en, while a bare --lang is ignored and the de-AT culture gives de.
	/// </summary>
	[Theory]
	[InlineData(new[] { "--lang=pl" }, "pl")]
	[InlineData(new[] { "/silent", "/LANG", "FR" }, "fr")]
	[InlineData(new[] { "/lang=ja-JP", "--lang=pl" }, "ja")]
	[InlineData(new[] { "--lang=" }, "en")]
	[InlineData(new[] { "--lang" }, "de")]
	[InlineData(new string[0], "de")]
	[InlineData(new[] { "--lang=xx" }, "en")]
	public void LanguageOptionWinsOverTheSystemLanguage(string[] args, string code)
	{
		// Fixed so that the culture fallback gives the same result on every machine.
		CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("de-AT");

		InstallerLocalization.InitializeFromArgs(args);

		Assert.Equal(code, InstallerLocalization.CurrentCode);
	}

	[Fact]
	public void AdditionalLanguagesFallBackToEnglishPerKey()
	{
		InstallerLocalization.InitializeFromArgs(new[] { "--lang=cs-CZ" });

		Assert.Equal("cs", InstallerLocalization.CurrentCode);
		// Czech has its own Install text but none for AdminRequired, which comes back in English;
		// an unknown key comes back as the key itself.
		Assert.Equal("Instalovat", InstallerLocalization.T("Install"));
		Assert.Equal("Administrator permission is required...", InstallerLocalization.T("AdminRequired"));
		Assert.Equal("NoSuchText", InstallerLocalization.T("NoSuchText"));
	}

	[Fact]
	public void TextsAreFormattedOnlyWithArguments()
	{
		InstallerLocalization.SetLanguage("pl");

		// With an argument the text is formatted; without one, the {0} placeholder is left as it
		// is.
		Assert.Equal(@"Lokalizacja instalacji: C:\App", InstallerLocalization.T("InstallLocation", @"C:\App"));
		Assert.Equal("Lokalizacja instalacji: {0}", InstallerLocalization.T("InstallLocation"));
	}

	/// <summary>
	/// A known label before the colon is translated and the rest is kept. Processing files takes
	/// only an n/m counter, so 1/2/3 stays in English. Unknown text, or English as the language,
	/// returns the input unchanged.
	/// </summary>
	[Theory]
	[InlineData("de", @"Target: D:\App", @"Ziel: D:\App")]
	[InlineData("pl", @"Install location: C:\App", @"Lokalizacja instalacji: C:\App")]
	[InlineData("pl", @"Run only location: C:\Tmp", @"Lokalizacja trybu bez instalacji: C:\Tmp")]
	[InlineData("pl", "Processing files: 3/10", "Przetwarzanie plików: 3/10")]
	[InlineData("pl", "Processing files: 1/2/3", "Processing files: 1/2/3")]
	[InlineData("pl", "Ready to install.", "Gotowy do instalacji.")]
	[InlineData("pl", "Something else.", "Something else.")]
	[InlineData("en", @"Target: D:\App", @"Target: D:\App")]
	public void RuntimeTextIsTranslatedByPrefixOrWhole(string code, string text, string expected)
	{
		InstallerLocalization.SetLanguage(code);

		Assert.Equal(expected, InstallerLocalization.TranslateRuntimeText(text));
	}

	/// <summary>
	/// The code is trimmed, lowercased and cut at - or _. Null, an unknown code or one starting
	/// with a dash gives en.
	/// </summary>
	[Theory]
	[InlineData("zz", "en")]
	[InlineData(null, "en")]
	[InlineData("  PL ", "pl")]
	[InlineData("de_AT", "de")]
	[InlineData("-pl", "en")]
	public void SetLanguageNormalizesTheCode(string? code, string expected)
	{
		InstallerLocalization.SetLanguage("fr");

		InstallerLocalization.SetLanguage(code);

		Assert.Equal(expected, InstallerLocalization.CurrentCode);
	}

	[Fact]
	public void CommandLineArgumentIsReadBack()
	{
		// The argument from CommandLineArgument parses back through InitializeFromArgs to the same
		// code.
		InstallerLocalization.SetLanguage("ja");
		string argument = InstallerLocalization.CommandLineArgument;
		InstallerLocalization.SetLanguage("en");

		InstallerLocalization.InitializeFromArgs(new[] { argument });

		Assert.Equal("ja", InstallerLocalization.CurrentCode);
	}
}
