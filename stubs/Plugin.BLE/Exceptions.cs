// Stand-in for Plugin.BLE's exceptions (Plugin.BLE.Abstractions.Exceptions).
using System;

namespace Plugin.BLE.Abstractions.Exceptions
{
    /// <summary>
    /// Thrown when a device cannot be reached: out of range, or its link is down.
    /// </summary>
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message)
        {
        }
    }
}
