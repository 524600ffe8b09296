// Stand-in for Plugin.BLE's contracts (Plugin.BLE.Abstractions.Contracts): only the members the app calls.
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    /// <summary>
    /// The phone's Bluetooth LE radio.
    /// </summary>
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    /// <summary>
    /// Scans for devices and connects to them.
    /// </summary>
    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler ScanTimeoutElapsed;

        /// <summary>
        /// Length of a scan in milliseconds.
        /// </summary>
        int ScanTimeout { get; set; }

        Task StartScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device);
        Task DisconnectDeviceAsync(IDevice device);
    }

    /// <summary>
    /// A device seen by a scan.
    /// </summary>
    public interface IDevice
    {
        string Name { get; }

        /// <summary>
        /// The last signal strength read, in dBm.
        /// </summary>
        int Rssi { get; }

        Task<bool> UpdateRssiAsync();
        Task<IService> GetServiceAsync(Guid id);
    }

    /// <summary>
    /// A GATT service of a connected device.
    /// </summary>
    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    /// <summary>
    /// A GATT characteristic of a connected device.
    /// </summary>
    public interface ICharacteristic
    {
        /// <summary>
        /// The last value read or notified.
        /// </summary>
        byte[] Value { get; }

        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        Task StartUpdatesAsync();
        Task<byte[]> ReadAsync();
        Task<bool> WriteAsync(byte[] data);
    }
}
