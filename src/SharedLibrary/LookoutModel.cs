using System;
using System.Text;
using System.ComponentModel;
using System.Linq;

namespace SharedLibrary
{
    public class LookoutModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to 12s
        /// </summary>
        private System.Timers.Timer removeTimer;

        /// <summary>
        /// Name of the device.
        /// </summary>
        private string deviceName;

        /// <summary>
        /// Property chaned event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The device name gets stored here.
        /// </summary>
        public byte[] DeviceNameArray { get; set; }

        /// <summary>
        /// Gets or sets the device I.
        /// </summary>
        /// <value>The device I.</value>
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public byte[] SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the sensitivity level.
        /// </summary>
        /// <value>The sensitivity level.</value>
        public byte SensitivityLevel { get; set; }

        /// <summary>
        /// Gets or sets the battery level.
        /// </summary>
        /// <value>The battery level.</value>
        public byte BatteryLevel { get; set; }

        /// <summary>
        /// Gets or sets the pass fail.
        /// </summary>
        /// <value>The pass fail.</value>
        public byte PassFail { get; set; }

        /// <summary>
        /// Gets or sets the alert.
        /// </summary>
        /// <value>The alert.</value>
        public byte Alert { get; set; }

        /// <summary>
        /// Gets or sets the serial string.
        /// </summary>
        /// <value>The serial string.</value>
        public string SerialString { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        public string DeviceName {
            get {
                return deviceName;
            }
            set {
                deviceName = value;
            }
        }

        private LookoutManager manager = LookoutManager.Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SharedLibrary.LookoutModel"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="deviceID">Device I.</param>
        /// <param name="serial">Serial.</param>
        /// <param name="sensitivityLevel">Sensitivity level.</param>
        /// <param name="battery">Battery.</param>
        /// <param name="passFailStatus">Pass fail status.</param>
        /// <param name="alertStatus">Alert status.</param>
        public LookoutModel(string name, int deviceID, byte[] serial, byte sensitivityLevel, byte battery, byte passFailStatus, byte alertStatus)
        {
            // Initialize
            DeviceName = name;
            DeviceID = deviceID;
            SerialNumber = serial;
            SerialString = GetSerialString();
            SensitivityLevel = sensitivityLevel;
            BatteryLevel = battery;
            PassFail = passFailStatus;
            Alert = alertStatus;

            // This starts as sixteen zero bytes and is separate from the name passed in. It
            // changes only through UpdateName.
            DeviceNameArray = new byte[16];

            removeTimer = new System.Timers.Timer();
            removeTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            removeTimer.Interval = 12000;
            removeTimer.Start();
        }

        /// <summary>
        /// Updates the lookout model.
        /// </summary>
        /// <param name="sensitivityLevel">Sensitivity level.</param>
        /// <param name="battery">Battery.</param>
        /// <param name="alert">Alert.</param>
        /// <param name="passFail">Pass fail.</param>
        public void UpdateLookoutModel(byte sensitivityLevel, byte battery, byte alert, byte passFail)
        {
            SensitivityLevel = sensitivityLevel;
            BatteryLevel = battery;
            PassFail = passFail;
            Alert = alert;

            // Stopping and starting again restarts the twelve-second countdown, so a device is
            // removed only after twelve seconds with no update.
            removeTimer.Stop();
            removeTimer.Start();

            // The event names "UpdateModel" rather than the single property that changed, so
            // listeners should refresh every field they show.
            RaisePropertyChangedEvent("UpdateModel");
        }

        /// <summary>
        /// Updates the name.
        /// </summary>
        /// <param name="nameArray">Name array.</param>
        internal void UpdateName(byte[] nameArray)
        {
            DeviceNameArray = nameArray;
            // Trailing NUL padding is removed so that a short name stored in a fixed-size buffer
            // compares and displays cleanly. NULs in the middle of the name are kept.
            DeviceName = Encoding.ASCII.GetString(nameArray).TrimEnd('\0');
            RaisePropertyChangedEvent("UpdateModel");
        }

        /// <summary>
        /// Sensitivities the string.
        /// </summary>
        /// <returns>The string.</returns>
        public string SensitivityString()
        {
            // The bands are checked from low to high, so each value falls into the first band
            // whose upper limit it does not exceed. For example, 17 through 22 give "25kV", and
            // every value above 126 gives "500kV".
            if (SensitivityLevel <= 4)
            {
                return "4kV";
            }
            else if (SensitivityLevel <= 16)
            {
                return "15kV";
            }
            else if (SensitivityLevel <= 22)
            {
                return "25kV";
            }
            else if (SensitivityLevel <= 43)
            {
                return "35kV";
            }
            else if (SensitivityLevel <= 61)
            {
                return "69kV";
            }
            else if (SensitivityLevel <= 68)
            {
                return "115kV";
            }
            else if (SensitivityLevel <= 79)
            {
                return "138kV";
            }
            else if (SensitivityLevel <= 114)
            {
                return "230kV";
            }
            else if (SensitivityLevel <= 126)
            {
                return "345kV";
            }
            else
            {
                return "500kV";
            }
        }

        /// <summary>
        /// Gets the serial string.
        /// </summary>
        /// <returns>The serial string.</returns>
        private string GetSerialString()
        {
            byte[] array = new byte[4];
            // Only the first four bytes of the serial are used, so SerialNumber must hold at least
            // four bytes, or Array.Copy throws and the constructor fails.
            Array.Copy(SerialNumber, array, 4);

            // The serial bytes are read most significant first; reversing on little-endian hosts
            // makes BitConverter read them that way. For example, bytes 00 00 01 2C give 300,
            // shown as "100LO300".
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(array);
            }

            int deviceSerial = BitConverter.ToInt32(array, 0);
            return "100LO" + deviceSerial;
        }

        /// <summary>
        /// Gets the battery string.
        /// </summary>
        /// <returns>The battery string.</returns>
        public string getBatteryString()
        {
            // BatteryLevel is shown as it stands, from 0 to 255, with no scaling or clamping. For
            // example, 87 gives "87%".
            return BatteryLevel + "%";
        }

        /// <summary>
        /// Gets the test string.
        /// </summary>
        /// <returns>The test string.</returns>
        public string getTestString()
        {
            // Any nonzero value counts as a pass. Only zero means fail.
            return PassFail == 0 ? "Fail" : "Pass";
        }

        /// <summary>
        /// Determines if is alertering.
        /// </summary>
        /// <returns><c>true</c> if is alertering; otherwise, <c>false</c>.</returns>
        public bool isAlertering()
        {
            // Only the value 3 counts as an active alarm. Every other Alert value reads as not
            // alarming.
            return Alert == 3;
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so PropertyChanged handlers must switch to the UI
        /// thread before they touch views.
        /// </summary>
        private void OnTimedEvent(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            // Stopping here makes the removal fire only once. An AutoReset timer would otherwise
            // raise this event again every twelve seconds.
            removeTimer.Stop();

            Console.WriteLine("Device: OnTimedEvent");

            // Listeners get "DeviceRemoved" before the manager drops the device, so they can still
            // find it in the list.
            RaisePropertyChangedEvent("DeviceRemoved");

            manager.RemoveDevice(this);
        }

        protected void RaisePropertyChangedEvent(string propertyName)
        {
            // This check lets the model be built and updated before anyone subscribes.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
