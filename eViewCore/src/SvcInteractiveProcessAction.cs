/*
 * Byte-backed action codes grouped in numbered blocks (1–3, 10–12, 20) with gaps between.
 */
namespace pl.elmetix.eViewCore
{
    public enum SvcInteractiveProcessAction : byte
    {
        ExplorerC = 1,

        ExplorerIntel = 2,

        ExplorerSys = 3,

        AdminConsoleC = 10,

        AdminConsoleIntel = 11,

        AdminConsoleSys = 12,

        CleanTempAdmin = 20,
    }
}
