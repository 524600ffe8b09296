// Stand-in for Plugin.BLE's adapter (Plugin.BLE.Abstractions): scans the hubs in range and connects to them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Stubs;

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// The phone's Bluetooth LE adapter. A scan finds the hubs in InRange and ends when ScanTimeout
    /// has elapsed; a connection fails for a hub out of range, and a dropped or closed link is
    /// reported.
    /// </summary>
    public class Adapter : IAdapter
    {
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler ScanTimeoutElapsed;

        /// <summary>
        /// The hubs within reach of the phone.
        /// </summary>
        public List<LookoutHub> InRange { get; } = new List<LookoutHub>();

        public int ScanTimeout { get; set; } = 10000;

        public async Task StartScanningForDevicesAsync()
        {
            foreach (LookoutHub hub in InRange.ToArray())
            {
                hub.Advertise();
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = hub });
            }

            await Task.Delay(ScanTimeout);
            ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
        }

        public Task ConnectToDeviceAsync(IDevice device)
        {
            LookoutHub hub = device as LookoutHub;
            if (hub == null || !InRange.Contains(hub))
            {
                throw new DeviceConnectionException("Device is not in range: " + device?.Name);
            }

            hub.Connect(() => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = hub }));
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = hub });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the link to the device on purpose and reports it disconnected.
        /// </summary>
        public Task DisconnectDeviceAsync(IDevice device)
        {
            (device as LookoutHub)?.Disconnect();
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }
    }
}
