using System;
using System.IO;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace SharedLibrary
{
    /// <summary>
    /// Singleton That Manages Bluetooth: Connects, Disconnects, Parses
    /// </summary>
    class Bluetooth
    {
        #region Lookout Device Info
        /// <summary>
        /// Structure to hold all the UUID's of connnectable Lookout Detectors
        /// </summary>
        public class LOOKOUT_UUIDS
        {
            /// <summary>
            /// These must match the GATT service and characteristics the hub exposes. Guid.Parse is
            /// case-insensitive, so the mixed case in the firmware UUID parses normally.
            /// </summary>
            private const string service    = "49F0F1C4-BF2E-469D-A614-84654CF55593";
            private const string sensitivity = "20F41A07-908E-4380-BBE8-D2A358849457";
            private const string firmware    = "E4B75992-8B97-431C-B3C9-72f81392A25E";
            private const string serial      = "B8E1DE73-38D5-4327-9193-166F7F4864E7";
            private const string test        = "6F6DA887-67D9-49EC-8852-965A34660C96";
            private const string info        = "30003692-5F47-4ED6-9BE8-59AA6DD9CDC8";
            private const string drop        = "31AC469A-FF31-41A1-959D-F9D1C31B8932";
            private const string power       = "5C7F4117-A3D6-4FF2-9166-CC004FF0221F";
            private const string name        = "693C04B5-99C4-4A82-BAA4-C74EAA08FBAB";

            public string SERVICE_UUID { get { return service; } }
            public string NAME_UUID { get { return name; } }
            public string SENSITIVITY_UUID { get { return sensitivity; } }
            public string FIRMWARE_UUID { get { return firmware; } }
            public string SERIAL_UUID { get { return serial; } }
            public string TEST_UUID { get { return test; } }
            public string DEVICE_INFO_UUID { get { return info; } }
            public string DROP_CONNECTION_UUID { get { return drop; } }
            public string POWER_UUID { get { return power; } }
        }
        #endregion

        /// <summary>
        /// Flag Indicates Whether ot Not Devices Are Turned on And Alerting
        /// </summary>
		public bool DevicesTurnedOn
        {
			get { return devicesTurnedOn; }
		}

        #region Connection Update
        private bool connected;

        /// <summary>
        /// Connected Flag Indicates Whether or Not a Bluetooth Connection is currently alive
        /// </summary>
        public bool Connected
        {
            get
            {
                return connected;
            }

            set
            {
                // The event is raised only on an actual change, so setting the same value twice
                // notifies once.
                if (value != connected)
                {
                    connected = value;
                    Console.WriteLine("Connection Status Change");
                    RaisePropertyChangedEvent("ConnectionStatusChange");
                }
            }
        }
        #endregion

        #region Device connected to Methods
        /// <summary>
        /// Getter And Setter for the device that the app is connected to
        /// </summary>
        public IDevice DeviceConnectedTo
        {
            get { return deviceConnectedTo; }

            set
            {
                // Assigning through this property also starts or stops RSSI polling. Writing the
                // field directly, as the connection handlers do, leaves the timer untouched.
                if (value != null)
                {
                    Console.WriteLine("updateRssi Started");
                    startUpdateRssiTimer();
                    deviceConnectedTo = value;
                }
                else
                {
                    Console.WriteLine("updateRssi stoped");
                    stopUpdateRssiTimer();
                    deviceConnectedTo = null;
                }
            }
        }

        /// <summary>
        /// Method To Stop And Start The RSSIUpdate Timer
        /// </summary>
        public void startUpdateRssiTimer()
        {
            Console.WriteLine("rssiUpdateTimer start");
            // Calling Start on a timer that is already running has no extra effect, so repeated
            // connects do not stack timers.
            rssiUpdateTimer.Start();
        }

        public void stopUpdateRssiTimer()
        {
            Console.WriteLine("rssiUpdateTimer stop");
            rssiUpdateTimer.Stop();
        }
        #endregion

        #region Global Characteristic Getters And Setters
        /// <summary>
        /// Sensitivity Getter And Setter Results
        /// </summary>
        public byte[] Sensitivity
        {

            set
            {
                // The stored value is the array as passed in, not a copy. Later changes by the
                // caller show through this property.
                sensitivity = value;
                RaisePropertyChangedEvent("GlobalSensitivityChange");
            }
            get { return sensitivity; }
        }


        /// <summary>
        /// Firmware Getter And Setter Results
        /// </summary>

        public byte[] Firm
        {
            set;
            get;
        }

        /// <summary>
        /// Serial Getter And Setter Results
        /// </summary>

        public byte[] Serial
        {
            set
            {
                serial = value;
                RaisePropertyChangedEvent("ChargerSerialChanged");
            }

            get { return serial; }
        }

        /// <summary>
        /// Signalstregth Getters And Setters
        /// </summary>
        public int SignalStrength 
        {
            get { return signalStrength; }
            set 
            {
                signalStrength = value;
                RaisePropertyChangedEvent("SignalStrengthChanged");
            }
        }

        #endregion

        /// <summary>
        /// Property Changed Event Handler
        /// </summary>    
        public event PropertyChangedEventHandler PropertyChanged;

        #region Singleton Public Class Access
        private static Bluetooth instance;
        /// <summary>
        /// Singleton Access 
        /// </summary>
        public static Bluetooth Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Bluetooth();
                }

                return instance;
            }
        }
        #endregion

        private LookoutManager manager;
        private System.Timers.Timer rssiUpdateTimer;

        private IBluetoothLE ble;
        private IAdapter adapter;
        private IService service;
        private ICharacteristic sensitivityCharacter;
        private ICharacteristic firmCharacter;
        private ICharacteristic chargerSerialCharacter;
        private ICharacteristic testCharacter;
        private ICharacteristic lookoutDataCharacter;
        private ICharacteristic powerCharacter;
        private ICharacteristic nameCharacter;
        private List<IDevice> discoveredLookouts;
        private IDevice deviceConnectedTo;
        private LOOKOUT_UUIDS _UUIDS = new LOOKOUT_UUIDS();

        #region Characteristic Variables
        private byte[] sensitivity;
        private byte[] serial;
        private int signalStrength;

        #endregion


        private Boolean devicesTurnedOn = false;
        private Boolean detectorsTurnedOffManually = false;


        /// <summary>
        /// Constructor for Bluetooht Singleton
        /// </summary>
        Bluetooth()
        {
            // Creating this singleton also creates the LookoutManager singleton, so both exist
            // from the first Bluetooth access on.
            manager = LookoutManager.Instance;

            ble = CrossBluetoothLE.Current;
            adapter = ble.Adapter;
            discoveredLookouts = new List<IDevice>();
            
            adapter.DeviceConnected += (sender, e) => OnDeviceConnected(e.Device);
            adapter.DeviceDisconnected += (sender, e) => OnDeviceDisconnected(e.Device);
            adapter.DeviceConnectionLost += (sender, e) => OnConnectionLost(e.Device);

            /* Subscribe To Device Discovery And Scan Timeout */
            adapter.DeviceDiscovered += OnDeviceDiscovered;
            // Scans stop after 5000 ms. The scan in ScanForDevices awaits this before choosing a
            // device.
            adapter.ScanTimeout = 5000;
            adapter.ScanTimeoutElapsed += ScanTimeout;

            rssiUpdateTimer = new System.Timers.Timer();
            rssiUpdateTimer.Elapsed += RetrieveRSSI;
            // RSSI is polled every 2.5 s while the timer runs. Elapsed fires on a thread-pool
            // thread.
            rssiUpdateTimer.Interval = 2500;
        }

        #region BLE Scan  Cycle: OnScanTimeout, OnDeciveDiscorvered, OnDeviceConnected
        /// <summary>
        /// OnScanTimeout, Checks to see if any devices have been found
        /// </summary>
        private void ScanTimeout(object sender, EventArgs e)
        {
            // Scans that find no devices report it both here and at the end of ScanForDevices, so
            // "NoDevicesFound" may be raised twice.
            if (discoveredLookouts.Count == 0)
            {
                RaisePropertyChangedEvent("NoDevicesFound");
            }     
        }


        internal void CleanUpResources()
        {
            discoveredLookouts.Clear();
            manager.lookoutList.Clear();
        }

        /// <summary>
        /// OnConnectionLost : called whenever the bluetooth connection drops out of blue
        /// device isn't properly disconnected
        /// used to set the current device to null and changes the connection status on the UI for the user
        /// </summary>
        private void OnConnectionLost(IDevice device)
        {
            Console.WriteLine("On Connection Lost");
            // Drops the cached characteristics. The field is then cleared directly, so the RSSI
            // timer keeps running and simply logs that there is no device.
            DisconnectFromDevice();
            deviceConnectedTo = null;
            Connected = false;
        }

        /// <summary>
        /// OnDeviceDisconnected: called whenever a device is intentionally disconnected
        /// </summary>
        private void OnDeviceDisconnected(IDevice device)
        {
            Console.WriteLine("On Device Disconnected");
            deviceConnectedTo = null;
            Connected = false;
            stopUpdateRssiTimer();
        }

        /// <summary>
        /// OnDeviceConnected: called whenever a connection has been successful
        /// connec to connected device services and set up characteristics
        /// </summary>
        private void OnDeviceConnected(IDevice device)
        {
            Connected = true;
            Console.WriteLine("OnDeviceConnected");
            // Polling starts before deviceConnectedTo is set at the end of service setup. Until
            // then each tick only logs that the device is null.
            startUpdateRssiTimer();

            Task.Run(async () =>
            {
                try
                {
                    // Any failure in service or characteristic setup lands here, for example a
                    // characteristic the hub does not serve. The connection is then reported as
                    // failed and the link to the device is closed.
                    await ConnectToServicesAsync(device);
                }
                catch (Exception e)
                {
                    e.ToString();

                    RaisePropertyChangedEvent("NoDevicesFound");

                    Connected = false;
                    Console.WriteLine("Connect To Device TryCatch");
                    // deviceConnectedTo is set only once setup completes, so the device itself is
                    // disconnected; DeviceDisconnected then stops the RSSI timer.
                    DisconnectFromDevice();
                    await adapter.DisconnectDeviceAsync(device);
                }
            });
        }

        /// <summary>
        /// OnDeviceDiscovered: Called Whenever a device has been found, add a lookout device to the list of found deviecs
        /// </summary>
        private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            Console.WriteLine(e.Device.Name);
            // Only devices advertising exactly the name "LookOut" are considered. Devices with no
            // name are skipped.
            if (e.Device.Name != null && e.Device.Name == "LookOut")
            {
                discoveredLookouts.Add(e.Device);

            }
        }
        #endregion

        #region BLE Device Discovery And Connection
        /// <summary>
        /// Kicks off a search for LookoutDetectors, signalled from the UI
        /// </summary>
        public void ScanForDevices()
        {
            Console.WriteLine("ScanForDevices");
            Task.Run(  async () =>
            {
                // Both lists are cleared before scanning, so detectors from a previous hub
                // disappear until new data arrives.
                discoveredLookouts.Clear();
                manager.lookoutList.Clear();
                // This await returns once the 5 s scan timeout has elapsed, so the discovered list
                // is complete when it is checked.
                await adapter.StartScanningForDevicesAsync();

                if(discoveredLookouts.Count != 0)
                {
                    try
                    {
                        // A failed connection to the chosen hub is thrown here and reported as no
                        // devices found.
                        await ConnectToDevice();
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                        RaisePropertyChangedEvent("NoDevicesFound");
                        if (deviceConnectedTo != null)
                        {
                            DisconnectFromDevice();
                        }
                        Console.WriteLine("Scan for Device TryCatch");
                    }
                }

                else
                {
                    Console.WriteLine("No Devices Found");
                    RaisePropertyChangedEvent("NoDevicesFound");
                }
            });
        }

        /// <summary>
        /// ConnectToDevice: Connect to the closest Lookout Device Found
        /// </summary>
        private Task ConnectToDevice()
        {
            Console.WriteLine("ConnectingToDevice!");
            return Task.Run(  async () => 
            {
                // discoveredLookouts is non-empty here, so a device is always found.
                IDevice lookout = FindClosestLookout();

                await adapter.ConnectToDeviceAsync(lookout);
            });
        }

        /// <summary>
        /// ConnectToServicesAsync: Called when a device has been connected to, initializes all BLE characteristics as specified by LookoutDevice
        /// </summary>
        private async Task ConnectToServicesAsync(IDevice device)
        {
            await Task.Run(async () =>
            {
                // Setup order matters. The service must be resolved first, because
                // SetUpCharacteristicsAsync reads the service field.
                service = await device.GetServiceAsync(Guid.Parse(_UUIDS.SERVICE_UUID));

                sensitivityCharacter = await SetUpCharacteristicsAsync(Guid.Parse(_UUIDS.SENSITIVITY_UUID), "Sensitivity");
                firmCharacter = await SetUpCharacteristicsAsync(Guid.Parse(_UUIDS.FIRMWARE_UUID), "Firmware");
                // SetUpCharacteristicsAsync throws when a characteristic cannot be obtained, so
                // setup fails inside the caller's try.
                chargerSerialCharacter = await SetUpCharacteristicsAsync(Guid.Parse(_UUIDS.SERIAL_UUID), "Charger");
                testCharacter = await SetUpCharacteristicsAsync(Guid.Parse(_UUIDS.TEST_UUID), "Test");
                powerCharacter = await SetUpCharacteristicsAsync(Guid.Parse(_UUIDS.POWER_UUID), "Power");
                lookoutDataCharacter = await SetUpCharacteristicsAsync(Guid.Parse(_UUIDS.DEVICE_INFO_UUID), "Data");
                nameCharacter = await SetUpCharacteristicsAsync(Guid.Parse(_UUIDS.NAME_UUID), "Name");


                lookoutDataCharacter.ValueUpdated += LookoutDataCharacter_ValueUpdated;
                nameCharacter.ValueUpdated += Name_ValueUpdated;


                // The one-second pauses space out the two notification subscriptions and the
                // serial read, so each GATT operation is issued separately.
                await Task.Delay(1000);
                await lookoutDataCharacter.StartUpdatesAsync();
                await Task.Delay(1000);
                await nameCharacter.StartUpdatesAsync();
                try
                {
                    // A failed serial read is ignored, and the connection still completes.
                    Serial = await chargerSerialCharacter.ReadAsync();
                }
                catch (Exception e)
                {
                    e.ToString();
                }

                // The field is set directly, so the RSSI timer started in OnDeviceConnected is the
                // one that keeps polling this device.
                deviceConnectedTo = device;
            });
        }

        /// <summary>
        /// SetUpCharacteristicsAsync: Sets up a Bluetooth LE Characteristic for communication
        /// </summary>
        private async Task<ICharacteristic> SetUpCharacteristicsAsync(Guid id, string characteristicName)
        {

            try
            {
                ICharacteristic tempCharacteristic = await service.GetCharacteristicAsync(id);
                if (tempCharacteristic != null)
                {
                    return tempCharacteristic;
                }
            }
            catch (Exception e)
            {
                e.ToString();
                Console.WriteLine("TryCatch Characteristic - " + characteristicName);
            }

            throw new Exception("Failed To Set Up Characteristic " + characteristicName);
        }

        #endregion

        #region Lookout Characteristic Value Updated Methods
        private void Name_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            manager.ParseLookoutName(e.Characteristic.Value);
        }

        private void LookoutDataCharacter_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            manager.ParseLookoutArray(e.Characteristic.Value);
        }


        #endregion

        #region Write Commands
        /// <summary>
        /// WriteGlobalSensitivity: Public Access Method, Write Sensitivity to all connected devices
        /// </summary>
        public async void WriteGlobalSensitivity(byte[] newSensitivity)
        {
            Console.WriteLine("Writing New Sensensitivity: {0}", newSensitivity[0]);
            try
            {
                // If the hub is not connected, sensitivityCharacter is null. The exception is
                // caught and logged, so the call silently does nothing.
                bool success = await sensitivityCharacter.WriteAsync(newSensitivity);
                if (!success) { throw new Exception("Failed To Write Global Sensitivity"); }

                // The stored sensitivity and its change event are updated only after the hub
                // confirms the write.
                Sensitivity = newSensitivity;
            }
            catch (Exception f)
            {
                Console.WriteLine(f.StackTrace);
            }
        }

        /// <summary>
        /// WriteIndividualSensitivity: Public Access Method, Write Sensitivity to A Single Device 
        /// </summary>
        public async void WriteIndiviualSensitivity(byte[] newSensitivity, byte[] deviceSerial)
        {
            // The individual command is 5 bytes: the value, then the 4-byte serial, which tells it
            // apart from the 1-byte global write. Each call fills its own buffer.
            byte[] writeByteArray = new byte[5];
            writeByteArray[0] = newSensitivity[0];
            writeByteArray[1] = deviceSerial[0];
            writeByteArray[2] = deviceSerial[1];
            writeByteArray[3] = deviceSerial[2];
            writeByteArray[4] = deviceSerial[3];

            Console.WriteLine(writeByteArray[0] + ", " + writeByteArray[1]
                + ", " + writeByteArray[2] + ", " + writeByteArray[3] + ", " + writeByteArray[4]);

            await Task.Run(async () =>
            {
                try
                {
                    bool success = await sensitivityCharacter.WriteAsync(writeByteArray);

                    if (!success) { throw new Exception("Failed To Write Individual Sensitivity"); }
                }
                catch (Exception f)
                {
                    Console.WriteLine(f.StackTrace);
                }
            });
        }


        /// <summary>
        /// Turns All Lookout detectors on if they are off,  initialized as on, also set whether or not the there are active detectors
        /// </summary>
        public async void TurnAllDevicesOn()
        {
            detectorsTurnedOffManually = false;
            // Power command values are 0x01 for on and 0x02 for off. A 1-byte write applies to all
            // detectors, and a 5-byte write with a serial applies to one.
            byte[] powerByte = { 0x01 };

            await Task.Run(async () =>
            {
                try
                {
                    Console.WriteLine("Writing Power On");

                    bool success = await powerCharacter.WriteAsync(powerByte);
                    
                    if (!success) 
                    {
                        devicesTurnedOn = false;
                        throw new Exception("Failed To Write Global Power On");
                    }
                    // devicesTurnedOn changes only on a confirmed write. A failed "off" write
                    // leaves it unchanged, while a failed "on" write sets it to false.
                    devicesTurnedOn = true;
                }
                catch (Exception f)
                {
                    Console.WriteLine(f.StackTrace);
                }
            });
        }

        public Boolean wereDetectoresTurnedOffManually()
        {
            return detectorsTurnedOffManually;
        }

        public async void TurnAllDevicesOff()
        {
            // The manual flag is set before the write, so it stays true even when the write fails.
            detectorsTurnedOffManually = true;
            byte[] powerByte = { 0x02 };

            await Task.Run(async () =>
            {
                try
                {
                    bool success = await powerCharacter.WriteAsync(powerByte);
                    if (!success) { throw new Exception("Failed To Write Global Power Off"); }

                    devicesTurnedOn = false;
                }
                catch (Exception f)
                {
                    Console.WriteLine(f.StackTrace);
                }
            });
        }

        /// <summary>
        /// TurnIndividualDeviceOff: Write Power Off To A Specific Device
        /// </summary>
        public async void TurnIndividualDeviceOff(byte[] deviceSerial)
        {
            // Uses the same 5-byte layout as the individual sensitivity write, with 0x02 meaning
            // off.
            byte[] writeByteArray = new byte[5];
            writeByteArray[0] = 0x02;
            writeByteArray[1] = deviceSerial[0];
            writeByteArray[2] = deviceSerial[1];
            writeByteArray[3] = deviceSerial[2];
            writeByteArray[4] = deviceSerial[3];

            Console.WriteLine(writeByteArray[0] + ", " + writeByteArray[1]
                + ", " + writeByteArray[2] + ", " + writeByteArray[3] + ", " + writeByteArray[4]);

            await Task.Run(async () =>
            {
                try
                {
                    bool success = await powerCharacter.WriteAsync(writeByteArray);

                    if (!success) { throw new Exception("Failed To Write Individual Power Off"); }
                }
                catch (Exception f)
                {
                    Console.WriteLine(f.StackTrace);
                }
            });
        }



        /// <summary>
        /// Write self Test Command To All Devices
        /// </summary>
        public async void GlobalSelfTest()
        {
            byte[] temp = new byte[1];
            // The hub tells commands apart by length: a 1-byte write tests all detectors, and a
            // 4-byte serial tests one.
            temp[0] = 0x00;

            await Task.Run(async () =>
            {
                try
                {
                    bool success = await testCharacter.WriteAsync(temp);
                    if (!success) { throw new Exception("Failed To Write Global Self Test"); }
                }
                catch (Exception f)
                {
                    Console.WriteLine(f.StackTrace);
                }
            });
        }
        /// <summary>
        /// Write Self Test Command to One device
        /// </summary>
        public async void IndividualSelfTest(byte[] deviceSerial)
        {
            byte[] temp = new byte[4];
            temp[0] = deviceSerial[0];
            temp[1] = deviceSerial[1];
            temp[2] = deviceSerial[2];
            temp[3] = deviceSerial[3];

            await Task.Run(async () =>
            {
                try
                {
                    bool success = await testCharacter.WriteAsync(temp);
                    if (!success) { throw new Exception("Failed To Write Individual Self Test"); }
                }
                catch (Exception f)
                {
                    Console.WriteLine(f.StackTrace);
                }
            });
        }

        /// <summary>
        /// Writes name to the device, overwrites the name if the new name is less than 16 bytes long
        /// </summary>
        public async void WriteName(byte[] deviceSerial, byte[] name)
        {
            // The packet is a 4-byte serial followed by a 16-byte name. Shorter names are padded
            // with zeros, and a name longer than 16 bytes is not written.
            if (name.Length > 16)
            {
                Console.WriteLine("Name Longer Than 16 Bytes");
                return;
            }

            byte[] temp = new byte[20];
            temp[0] = deviceSerial[0];
            temp[1] = deviceSerial[1];
            temp[2] = deviceSerial[2];
            temp[3] = deviceSerial[3];

            for (int index = 0; index < name.Length; index++) {
                temp[index + 4] = name[index];
            }

            await Task.Run(async () =>
            {
                try
                {
                    bool success = await nameCharacter.WriteAsync(temp);
                    if (!success) { throw new Exception("Failed To Write Name"); }
                }
                catch (Exception f)
                {
                    Console.WriteLine(f.StackTrace);
                }
            });
        }

        /// <summary>
        /// Disconnects the app from the lookout detectors
        /// </summary>
        public async void DisconnectFromDevice()
        {
           await Task.Run ( async () =>
            {
                try
                {
                    Console.WriteLine("Bluetooth: Disconnect Function");
                    // Only the cached references are dropped. The BLE link is not closed here, and
                    // the service and power characteristic are kept.
                    sensitivityCharacter = null;
                    firmCharacter = null;
                    chargerSerialCharacter = null;
                    testCharacter = null;
                    lookoutDataCharacter = null;
                    nameCharacter = null;
                    lookoutDataCharacter = null;
                }
                catch (Exception e)
                {
                    e.ToString();
                    Console.WriteLine("Disconnect From Device TryCatch");
                }
            });
        }
        #endregion

        #region Helper Methods 
        /// <summary>
        /// Helper Function To See Which Lookout Detector Is Closest To the App, Based off of Rssi
        /// </summary>
        private IDevice FindClosestLookout()
        {
            IDevice closestLookout = null;

            foreach(IDevice device in discoveredLookouts)
            {
                /* First Run Through */
                if(closestLookout == null)
                {
                    closestLookout = device;
                }

                /* if closest lookout is further from 0 than the device, set closest lookout to device */
                if(Math.Abs(closestLookout.Rssi) > Math.Abs(device.Rssi))
                {
                    closestLookout = device;
                }
            }

            return closestLookout;
        }

        #endregion

        /// <summary>
        /// Helper Function To Print the contents of a byte array to the Output Stream
        /// </summary>
        public void PrintHexBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                Console.WriteLine("<none>");
            else
            {
                for (int i = 0; i < bytes.Length; i++)
                    Console.Write("{0:X2} ", bytes[i]);

                Console.WriteLine();
            }
        }

        /// <summary>
        /// RetrieveRSSI: Retrieves the RSSI of the connected LookoutDetector
        /// </summary>
        private async void RetrieveRSSI(Object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("entered RetrieveRSSI");
            // This null check and the later reads are separate. A disconnect in between makes the
            // call throw, which is caught below.
            if (DeviceConnectedTo != null)
            {
                await Task.Run(async () => 
                {
                    try
                    {
                        await DeviceConnectedTo.UpdateRssiAsync();
                        // Setting SignalStrength raises "SignalStrengthChanged" on every poll,
                        // even when the value is unchanged.
                        SignalStrength = DeviceConnectedTo.Rssi;
                        System.Console.WriteLine("RSSI =" + SignalStrength);
                    }
                    catch (Exception f)
                    {
                        System.Console.WriteLine("RSSI Error: " + f.Source);
                    }
                });
            }
            else
            { 
                Console.WriteLine("Retrieve RSSI Device Null"); 
            }
        }

        /// <summary>
        /// Helper function to retrieve the self Test RSSI of a device
        /// </summary>
        public String AnalyticsRSSIStrength() 
        {
            if (DeviceConnectedTo != null)
            {
                try
                {
                    // This returns the last cached RSSI without refreshing it.
                    return DeviceConnectedTo.Rssi.ToString();
                }
                catch 
                {
                    return "RSSI Not Available";
                }
            }

            return "RSSI Not Available";
        }

        /// <summary>
        /// Gets a TimeStamp
        /// </summary>
        public String GetTimeStamp()
        {
            // The format is local time with 24-hour hours, for example 20240131235959.
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Helper Function to raise a property changed event on BLE Characteristic changes
        /// </summary>
        protected void RaisePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
