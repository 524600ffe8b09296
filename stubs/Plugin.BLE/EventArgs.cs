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
    /// A device event with the reason it failed.
    /// </summary>
    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage { get; set; }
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
