/*
 * Pairs a language code with a display name, which ToString returns.
 */
namespace pl.elmetix.MyDeskViewerIns
{
    internal sealed record InstallerLanguageOption(string Code, string DisplayName)
    {
        public override string ToString() => DisplayName;
    }
}
