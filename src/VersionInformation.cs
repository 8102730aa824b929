/*
 * Supplies a fixed version string through the read-only static Version property.
 */
namespace Brarovo.Front.Api.PrinterCustom
{
    public static class VersionInformation
    {
        public static string Version => "01.21.06.171";
    }
}
