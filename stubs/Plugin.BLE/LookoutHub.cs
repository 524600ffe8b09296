// Stand-in for a LookOut charger hub: the Bluetooth LE device that relays the state of its detectors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Stubs
{
    /// <summary>
    /// A hub in range of the phone. It serves one service whose characteristics are the *_UUID
    /// properties of the UUID list it is built from, answers a read of SERIAL_UUID with the charger
    /// serial, keeps and prints every write, and sends a notification once the phone has started
    /// updates on that characteristic.
    /// </summary>
    public class LookoutHub : IDevice
    {
        readonly Guid serviceId;
        readonly Dictionary<string, Characteristic> characteristics = new Dictionary<string, Characteristic>();
        Action linkLost;

        public LookoutHub(string name, int signal, byte[] chargerSerial, object uuids)
        {
            Name = name;
            Signal = signal;
            foreach (PropertyInfo property in uuids.GetType().GetProperties().Where(p => p.Name.EndsWith("_UUID")))
            {
                Guid id = Guid.Parse((string)property.GetValue(uuids));
                if (property.Name == "SERVICE_UUID")
                {
                    serviceId = id;
                }
                else
                {
                    characteristics[property.Name] = new Characteristic(this, property.Name, id);
                }
            }

            characteristics["SERIAL_UUID"].Stored = chargerSerial;
        }

        /// <summary>
        /// The name the hub advertises.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The strength, in dBm, the phone hears the hub at; a scan or an RSSI update reads it.
        /// </summary>
        public int Signal { get; set; }

        public int Rssi { get; private set; }

        public bool Connected { get; private set; }

        /// <summary>
        /// Every write received: the characteristic's property name and the bytes.
        /// </summary>
        public List<(string Characteristic, byte[] Bytes)> Writes { get; } = new List<(string, byte[])>();

        /// <summary>
        /// Where each write is printed as it arrives.
        /// </summary>
        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>
        /// Sends a detector data notification (two 8-byte records); false while updates are off.
        /// </summary>
        public bool SendData(byte[] records)
        {
            return characteristics["DEVICE_INFO_UUID"].Notify(records);
        }

        /// <summary>
        /// Sends a detector name notification (4-byte serial, 16-byte name); false while updates are off.
        /// </summary>
        public bool SendName(byte[] record)
        {
            return characteristics["NAME_UUID"].Notify(record);
        }

        /// <summary>
        /// Drops the link to the phone, as when the hub goes out of range or is switched off.
        /// </summary>
        public void Drop()
        {
            if (Connected)
            {
                Connected = false;
                linkLost();
            }
        }

        internal void Advertise()
        {
            Rssi = Signal;
        }

        internal void Connect(Action lost)
        {
            linkLost = lost;
            Connected = true;
        }

        internal void Disconnect()
        {
            Connected = false;
        }

        public Task<bool> UpdateRssiAsync()
        {
            if (Connected)
            {
                Rssi = Signal;
            }

            return Task.FromResult(Connected);
        }

        public Task<IService> GetServiceAsync(Guid id)
        {
            CheckLink();
            return Task.FromResult<IService>(id == serviceId ? new Service(this) : null);
        }

        void CheckLink()
        {
            if (!Connected)
            {
                throw new DeviceConnectionException(Name + " is not connected");
            }
        }

        class Service : IService
        {
            readonly LookoutHub hub;

            public Service(LookoutHub hub)
            {
                this.hub = hub;
            }

            public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
            {
                hub.CheckLink();
                return Task.FromResult<ICharacteristic>(hub.characteristics.Values.FirstOrDefault(c => c.Id == id));
            }
        }

        class Characteristic : ICharacteristic
        {
            readonly LookoutHub hub;
            readonly string name;
            bool updating;

            public Characteristic(LookoutHub hub, string name, Guid id)
            {
                this.hub = hub;
                this.name = name;
                Id = id;
            }

            public Guid Id { get; }

            /// <summary>
            /// What a read answers.
            /// </summary>
            public byte[] Stored { get; set; } = new byte[0];

            public byte[] Value { get; private set; }

            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

            public Task StartUpdatesAsync()
            {
                hub.CheckLink();
                updating = true;
                return Task.CompletedTask;
            }

            public Task<byte[]> ReadAsync()
            {
                hub.CheckLink();
                Value = (byte[])Stored.Clone();
                return Task.FromResult(Value);
            }

            public Task<bool> WriteAsync(byte[] data)
            {
                if (!hub.Connected)
                {
                    return Task.FromResult(false);
                }

                byte[] bytes = (byte[])data.Clone();
                lock (hub.Writes)
                {
                    hub.Writes.Add((name, bytes));
                    hub.Output.WriteLine("hub: " + name + " <- " + BitConverter.ToString(bytes).Replace('-', ' '));
                }

                return Task.FromResult(true);
            }

            public bool Notify(byte[] value)
            {
                if (!updating || !hub.Connected)
                {
                    return false;
                }

                Value = value;
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                return true;
            }
        }
    }
}
