/*
 * Holds one connection prefix constant and a two-state connection status.
 */
namespace BRADEVAN.BluetoothLE
{
    public static class BleUuids
    {
        public const string CONNECTED_PREFIX = "TT";
    }

    public enum DeviceConnectionStatus
    {
        Disconnected,
        Connected
    }
}
