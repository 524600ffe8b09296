// Stand-in for Plugin.BLE's event arguments (Plugin.BLE.Abstractions.EventArgs).
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.EventArgs
{
    /// <summary>
    /// Names the device an adapter event is about.
    /// </summary>
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    /// <summary>
    /// A device event that reports a failure, such as a lost link.
    /// </summary>
    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }

    /// <summary>
    /// Names the characteristic whose Value has just changed.
    /// </summary>
    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }
}
