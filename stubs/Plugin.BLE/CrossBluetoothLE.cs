// Stand-in for Plugin.BLE's entry point (Plugin.BLE): one Bluetooth LE radio with the stand-in Adapter.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    /// <summary>
    /// Gives the phone's one Bluetooth LE radio.
    /// </summary>
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();

        class BluetoothLE : IBluetoothLE
        {
            public IAdapter Adapter { get; } = new Adapter();
        }
    }
}
