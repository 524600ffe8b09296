using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using SharedLibrary;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lookout.Tests
{
    /// <summary>
    /// Puts LookOut hub stand-ins in range of an app that starts afresh: the singletons drop the
    /// handlers of earlier tests' screens and the scan is shortened.
    /// </summary>
    static class Phone
    {
        public static readonly byte[] ChargerSerial = { 0, 0, 1, 2 };

        public static Adapter Adapter
        {
            get { return (Adapter)CrossBluetoothLE.Current.Adapter; }
        }

        public static LookoutHub Hub(string name = "LookOut", int signal = -60)
        {
            return new LookoutHub(name, signal, ChargerSerial, new Bluetooth.LOOKOUT_UUIDS()) { Output = TextWriter.Null };
        }

        public static void InRange(params LookoutHub[] hubs)
        {
            foreach (object singleton in new object[] { Bluetooth.Instance, LookoutManager.Instance })
            {
                singleton.GetType().GetField("PropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(singleton, null);
            }

            LookoutManager.Instance.lookoutList.Clear();
            Adapter.InRange.Clear();
            Adapter.InRange.AddRange(hubs);
            Adapter.ScanTimeout = 50;
        }

        /// <summary>
        /// Scans with the hubs in range and waits until the app has set up the one it chose.
        /// </summary>
        public static LookoutHub Connect(params LookoutHub[] hubs)
        {
            hubs = hubs.Length == 0 ? new[] { Hub() } : hubs;
            InRange(hubs);
            Bluetooth.Instance.ScanForDevices();
            Until(() => hubs.Contains(Bluetooth.Instance.DeviceConnectedTo));
            return (LookoutHub)Bluetooth.Instance.DeviceConnectedTo;
        }

        public static void Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// One detector record as LookoutManager reads it: ID, battery, alert, self-test, level.
        /// </summary>
        public static byte[] Record(int id, byte battery = 90, byte alert = 0, byte test = 1, byte level = 0x11)
        {
            return BitConverter.GetBytes(id).Concat(new[] { battery, alert, test, level }).ToArray();
        }

        public static byte[] Data(params byte[][] records)
        {
            return records.SelectMany(record => record).ToArray();
        }

        /// <summary>
        /// The bytes the hub has received on one characteristic, oldest first.
        /// </summary>
        public static byte[][] WritesTo(this LookoutHub hub, string characteristic)
        {
            lock (hub.Writes)
            {
                return hub.Writes.Where(w => w.Characteristic == characteristic).Select(w => w.Bytes).ToArray();
            }
        }
    }
}
