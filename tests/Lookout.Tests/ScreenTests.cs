using System.Linq;
using System.Reflection;
using Android.App;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Widget;
using AndroidLookoutUI.ViewControllers;
using SharedLibrary;
using Xunit;
using static Lookout.Tests.Phone;

namespace Lookout.Tests
{
    /// <summary>
    /// The screens' jobs: ConnectedActivity launched on the Android stand-in with a hub in range.
    /// </summary>
    public class ScreenTests
    {
        /// <summary>
        /// Phone.Record makes each record 8 bytes: a 4-byte ID from BitConverter plus battery,
        /// alert, test and level. So this one notification payload is 16 bytes, and only the second
        /// record's battery differs from the defaults, at 80.
        /// </summary>
        readonly byte[] twoDetectors = Data(Record(0x2C010000), Record(0x2D010000, battery: 80));

        [Fact]
        public void TheAppOpensOnTwoTabsAndConnectsToTheHub()
        {
            // Launch returns only after Bluetooth.Instance.DeviceConnectedTo is the hub, so
            // Connected can be asserted with no further wait.
            Launch();

            Assert.Equal(new[] { "Settings", "Devices" }, ((ViewPager)Launcher.Find("viewPager")).Titles);
            Assert.True(Bluetooth.Instance.Connected);
        }

        [Fact]
        public void WithNoHubInRangeTheUserIsTold()
        {
            // With an empty range the shortened 50 ms scan finds nothing, and Until polls the last
            // toast for up to 10 seconds.
            InRange();

            Launcher.Launch(typeof(ConnectedActivity).Assembly);

            Until(() => Launcher.LastToast == "No LookOut charger found. Check that it is on and in range.");
        }

        /// <summary>
        /// Gives a pager a Devices tab as the system restores one: through the parameterless
        /// constructor.
        /// </summary>
        class RestoredDevicesTab : FragmentPagerAdapter
        {
            public RestoredDevicesTab(FragmentManager fm) : base(fm)
            {
            }

            /// <summary>
            /// A single page, so GetItem is only asked for position 0.
            /// </summary>
            public override int Count
            {
                get { return 1; }
            }

            public override Fragment GetItem(int position)
            {
                return new DeviceListFragment();
            }
        }

        [Fact]
        public void DataNotificationsShowRowsAndTheDevicesCount()
        {
            var hub = Launch();
            var activity = (FragmentActivity)Launcher.Top;
            // A second pager on the same activity gets a DeviceListFragment built the way a
            // restore builds it. The count title is still expected on the activity's own
            // "viewPager".
            new ViewPager(activity).Adapter = new RestoredDevicesTab(activity.SupportFragmentManager);

            hub.SendData(twoDetectors);

            Assert.Equal("Devices (2)", ((ViewPager)Launcher.Find("viewPager")).Titles[1]);
            // Row cuts Launcher.Screen() between "row 0:" and "row 1:", so each Contains looks at
            // one row only.
            Assert.Contains("normal_icon", Row(0));
            Assert.Contains("Name: Detector 1", Row(0));
            Assert.Contains("Serial: 100LO300", Row(0));
            Assert.Contains("System Voltage: 25kV", Row(0));
            Assert.Contains("Battery Level: 80%", Row(1));
        }

        [Fact]
        public void ANameNotificationRenamesItsRow()
        {
            var hub = Launch();
            hub.SendData(twoDetectors);

            // The first four bytes equal BitConverter's bytes for 0x2D010000 on a little-endian
            // machine, which is the second record's ID. They are followed by the UTF-8 name and
            // ten zero bytes of padding.
            hub.SendName(new byte[] { 0, 0, 1, 0x2D }.Concat("Pole 7"u8.ToArray()).Concat(new byte[10]).ToArray());
            // The renamed row is checked only after a later data notification.
            hub.SendData(twoDetectors);

            Assert.Contains("Name: Pole 7", Row(1));
        }

        [Fact]
        public void AnAlertingDetectorGoesFirstPostsTheAlertAndScrollsUp()
        {
            var hub = Launch();
            hub.SendData(twoDetectors);
            var list = (ListView)Launcher.Find("lookoutListView");
            // Scrolling away from the top first makes the later jump back to position 0 visible.
            list.FirstVisiblePosition = 1;

            hub.SendData(Data(Record(0x2C010000), Record(0x2D010000, alert: 3)));
            // The alert is sent twice, and Assert.Single then requires that the repeat posts no
            // second notification.
            hub.SendData(Data(Record(0x2C010000), Record(0x2D010000, alert: 3)));

            Assert.Contains("triangleAlert_icon", Row(0));
            Assert.Contains("Serial: 100LO301", Row(0));
            Assert.Equal("High Voltage Alert", Assert.Single(Launcher.Notifications).Value.Title);
            Assert.Equal(0, list.FirstVisiblePosition);
        }

        [Fact]
        public void TestAllWritesTheGlobalSelfTestOrSaysWhyNot()
        {
            var hub = Launch();
            Launcher.Tap("triggerButton");
            // Before any data the tap is refused with a toast and writes nothing.
            Assert.Equal("Turn detectors on in order to test them.", Launcher.LastToast);

            hub.SendData(twoDetectors);
            Launcher.Tap("triggerButton");
            Until(() => hub.WritesTo("TEST_UUID").Length == 1);
            // The global self-test writes the single byte 0.
            Assert.Equal(new byte[] { 0 }, hub.WritesTo("TEST_UUID")[0]);

            hub.Drop();
            Launcher.Tap("triggerButton");
            Assert.Equal(2, Launcher.Dialogs.OfType<AlertDialog>().Count(d => d.Title == "Warning"));
        }

        [Fact]
        public void HoldingARowTestsThatDetector()
        {
            var hub = Launch();
            hub.SendData(twoDetectors);

            // Holding row 1 writes that detector's four ID bytes, the same bytes used in the name
            // notification above.
            Launcher.Hold("lookoutListView", 1);

            Until(() => hub.WritesTo("TEST_UUID").Length == 1);
            Assert.Equal(new byte[] { 0, 0, 1, 0x2D }, hub.WritesTo("TEST_UUID")[0]);
        }

        [Fact]
        public void TappingARowOpensItsDetailsWhichFollowTheDetectorAndCloseWithIt()
        {
            var hub = Launch();
            hub.SendData(twoDetectors);

            Launcher.Click("lookoutListView", 1);
            Assert.IsType<DeviceDataActivity>(Launcher.Top);
            Assert.Equal("Serial: 100LO301", Text("serialNumberTextView"));
            Assert.Equal("Self-Test: Pass", Text("testTextView"));

            hub.SendData(Data(Record(0x2C010000), Record(0x2D010000, battery: 50, level: 0x7F)));
            Assert.Equal("Battery Level: 50%", Text("batteryTextView"));
            Assert.Equal("System Voltage: 500kV", Text("levelTextView"));

            // The details screen is expected to close by itself with no further input, so the wait
            // is stretched past the default 10 seconds.
            Until(() => Launcher.Top is ConnectedActivity, 15);
        }

        [Fact]
        public void AVoltageButtonAsksFirstThenWritesItsCode()
        {
            var hub = Launch();
            // Tap returns false while no detector data has arrived.
            Assert.False(Launcher.Tap("_345kvButton"));
            hub.SendData(twoDetectors);

            Launcher.Tap("_25kvButton");
            // Press returns true only when a button with that label was on screen. "No" dismisses
            // without writing.
            Assert.True(Launcher.Press("No"));
            Launcher.Tap("_345kvButton");
            Assert.Equal("System Voltage will be changed to 345kV", ((AlertDialog)Launcher.Dialogs.Last()).Message);
            Launcher.Press("Yes");
            Assert.Contains("progress: Updating Voltage...", Launcher.Screen());

            Until(() => hub.WritesTo("SENSITIVITY_UUID").Length == 1);
            // Exactly one write is expected, because the 25kV choice was declined.
            Assert.Equal(new byte[] { 0x73 }, hub.WritesTo("SENSITIVITY_UUID")[0]);
        }

        [Fact]
        public void AllOnAndAllOffWriteThePowerBytes()
        {
            var hub = Launch();

            Launcher.Tap("globalOnButton");
            Assert.Contains("progress: Turning detectors on...", Launcher.Screen());
            // Power writes complete asynchronously, so the state is polled rather than asserted.
            Until(() => Bluetooth.Instance.DevicesTurnedOn);
            Launcher.Tap("globalOffButton");
            Until(() => !Bluetooth.Instance.DevicesTurnedOn);

            // WritesTo keeps arrival order, so the on byte must come before the off byte.
            Assert.Equal(new[] { new byte[] { 1 }, new byte[] { 2 } }, hub.WritesTo("POWER_UUID"));
            Assert.True(Bluetooth.Instance.wereDetectoresTurnedOffManually());
        }

        [Fact]
        public void SignalStrengthFollowsTheRssi()
        {
            // At -85 the label is "Normal" once data arrives, and one step lower, at -86, it
            // becomes "Weak". Before any data it reads "Not available".
            var hub = Launch(Hub(signal: -85));
            Until(() => Text("signalStrengthLabel") == "Signal Strength: Not available");

            hub.SendData(twoDetectors);
            Until(() => Text("signalStrengthLabel") == "Signal Strength: Normal");
            hub.Signal = -86;
            Until(() => Text("signalStrengthLabel") == "Signal Strength: Weak");
        }

        [Fact]
        public void TheDevicesTabShowsTheChargerSerial()
        {
            Launch();

            // The text comes from the hub built with Phone.ChargerSerial.
            Assert.Equal("Charger Serial: 100LOC258", Text("serialTextView"));
        }

        [Fact]
        public void ALostConnectionWarnsAndOkClosesTheScreen()
        {
            var hub = Launch();
            hub.SendData(twoDetectors);

            hub.Drop();
            Assert.True(Launcher.Press("Ok"));

            // Ok closes the last screen. Teardown must also empty the list and drop both
            // singletons' handlers, which are read through the same private PropertyChanged field
            // that Phone.InRange clears.
            Assert.Null(Launcher.Top);
            Assert.Empty(LookoutManager.Instance.lookoutList);
            foreach (object singleton in new object[] { Bluetooth.Instance, LookoutManager.Instance })
            {
                Assert.Null(singleton.GetType().GetField("PropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(singleton));
            }
        }

        [Fact]
        public void TheVoltageLabelShowsOneLevelVariousInRedOrWaiting()
        {
            var hub = Launch();
            Assert.Equal("Waiting for Detectors", Text("sensitivityLabel"));

            hub.SendData(twoDetectors);
            Assert.Equal("System Voltage: 25kV", Text("sensitivityLabel"));

            hub.SendData(Data(Record(0x2C010000), Record(0x2D010000, level: 0x50)));
            // Differing levels render "Various" with its colour shown as the ARGB value in the
            // screen text.
            Assert.Contains("sensitivityLabel: System Voltage:[#FFFF0000 Various]", Launcher.Screen());
        }
    }
}
