using System.Threading;
using SharedLibrary;
using Xunit;
using static Lookout.Tests.Phone;

namespace Lookout.Tests
{
    /// <summary>
    /// The rules the detector list rests on: LookoutManager's parsing and LookoutModel's strings.
    /// </summary>
    public class ManagerTests
    {
        readonly LookoutManager manager = LookoutManager.Instance;

        public ManagerTests()
        {
            InRange();
        }

        [Fact]
        public void ShortPacketsAreIgnoredAndAnAllZeroFirstRecordClearsTheList()
        {
            manager.ParseLookoutArray(Data(Record(1), Record(2)));

            manager.ParseLookoutArray(new byte[7]);
            manager.ParseLookoutArray(Record(3));
            Assert.Equal(2, manager.lookoutList.Count);
            bool updated = false;
            manager.PropertyChanged += (sender, e) => updated |= e.PropertyName == "UpdateList";

            manager.ParseLookoutArray(new byte[8]);
            Assert.Empty(manager.lookoutList);
            Assert.True(updated);
        }

        [Fact]
        public void IdZeroIsAnEmptySlotAndAKnownIdIsUpdated()
        {
            manager.ParseLookoutArray(Data(Record(1), Record(0)));
            manager.ParseLookoutArray(Data(Record(1, battery: 40, test: 0, level: 0x7F), Record(0)));

            LookoutModel detector = Assert.Single(manager.lookoutList);
            Assert.Equal(40, detector.BatteryLevel);
            Assert.Equal("Fail", detector.getTestString());
            Assert.Equal("500kV", detector.SensitivityString());
        }

        [Fact]
        public void AlertingDetectorsComeFirstAndJumpIsRaisedOncePerAlert()
        {
            int jumps = 0;
            manager.PropertyChanged += (sender, e) => jumps += e.PropertyName == "Jump" ? 1 : 0;

            manager.ParseLookoutArray(Data(Record(1), Record(2)));
            manager.ParseLookoutArray(Data(Record(1), Record(2, alert: 3)));
            manager.ParseLookoutArray(Data(Record(1), Record(2, alert: 3)));
            Assert.Equal(new[] { 2, 1 }, manager.lookoutList.ConvertAll(d => d.DeviceID));
            Assert.Equal(1, jumps);

            manager.ParseLookoutArray(Data(Record(1), Record(2)));
            manager.ParseLookoutArray(Data(Record(1, alert: 3), Record(2)));
            Assert.Equal(2, jumps);

            manager.ParseLookoutArray(new byte[16]);
            manager.ParseLookoutArray(Data(Record(1, alert: 3), Record(2)));
            Assert.Equal(3, jumps);
        }

        [Fact]
        public void LevelsFallIntoVoltageBandsAndSerialsReadMostSignificantFirst()
        {
            var bands = new (byte Level, string Band)[]
            {
                (4, "4kV"), (5, "15kV"), (16, "15kV"), (17, "25kV"), (22, "25kV"), (23, "35kV"), (43, "35kV"),
                (44, "69kV"), (61, "69kV"), (62, "115kV"), (68, "115kV"), (69, "138kV"), (79, "138kV"),
                (80, "230kV"), (114, "230kV"), (115, "345kV"), (126, "345kV"), (127, "500kV"), (255, "500kV"),
            };
            foreach (var (level, band) in bands)
            {
                Assert.Equal(band, new LookoutModel("", 1, Record(1), level, 0, 0, 0).SensitivityString());
            }

            var model = new LookoutModel("", 300, new byte[] { 0, 0, 1, 0x2C }, 0, 87, 1, 0);
            Assert.Equal("100LO300", model.SerialString);
            Assert.Equal("87%", model.getBatteryString());
            Assert.Equal("Pass", model.getTestString());
        }

        [Fact]
        public void ADetectorSilentFor12SecondsDropsOff()
        {
            manager.ParseLookoutArray(Data(Record(1), Record(2)));
            Thread.Sleep(6000);
            manager.ParseLookoutArray(Data(Record(1), Record(0)));
            Thread.Sleep(5500);
            Assert.Equal(2, manager.lookoutList.Count);

            Until(() => manager.lookoutList.Count == 1);
            Assert.Equal(1, manager.lookoutList[0].DeviceID);
        }
    }
}
