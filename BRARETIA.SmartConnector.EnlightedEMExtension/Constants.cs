/*
 * Holds a shared string constant that names the extension's floors entry.
 */
namespace BRARETIA.SmartConnector.EnlightedEMExtension
{
    public static class Constants
    {
        public const string Floors = "EnlightedEMFloors";
    }
}
