using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Widget;
using AndroidLookoutUI.ViewControllers;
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

        /// <summary>
        /// Launches the app with this hub in range and waits until it has set the hub up.
        /// </summary>
        public static LookoutHub Launch(LookoutHub hub = null)
        {
            hub ??= Hub();
            InRange(hub);
            Launcher.Launch(typeof(ConnectedActivity).Assembly);
            Until(() => Bluetooth.Instance.DeviceConnectedTo == hub);
            return hub;
        }

        public static string Text(string id)
        {
            return ((TextView)Launcher.Find(id)).Text;
        }

        /// <summary>
        /// What the screen shows of row N of the detector list.
        /// </summary>
        public static string Row(int position)
        {
            string screen = Launcher.Screen();
            string row = screen.Substring(screen.IndexOf("row " + position + ":"));
            int next = row.IndexOf("row " + (position + 1) + ":");
            return next < 0 ? row : row.Substring(0, next);
        }

        public static void Until(Func<bool> condition, int seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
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
