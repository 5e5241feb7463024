/*
 * Declares an empty Main entry point, so startup performs no work.
 */
namespace pl.elmetix.eViewCore;

internal class Program
{
    private static void Main()
    {
    }
}
