/*
 * Shows one detector: its index comes from the starting intent, and the LookoutModel at that index
 * is kept for the activity's life. The model's "UpdateModel" change redraws all five text views,
 * and "DeviceRemoved" finishes the activity, both through RunOnUiThread. OnDestroy drops the
 * subscription taken in OnCreate.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using SharedLibrary;
using System.ComponentModel;

namespace AndroidLookoutUI.ViewControllers
{
    /// <summary>
    /// Shows one detector, the one at "DeviceIndex" in the list; follows its updates and closes
    /// when it is removed.
    /// </summary>
    [Activity(Label = "Detector", ScreenOrientation = ScreenOrientation.Portrait)]
    public class DeviceDataActivity : Activity
    {
        LookoutModel device;
        int deviceIndex;
        TextView nameText;
        TextView serialText;
        TextView voltageText;
        TextView batteryText;
        TextView testText;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.device_data);

            nameText = FindViewById<TextView>(Resource.Id.titleTextView);
            serialText = FindViewById<TextView>(Resource.Id.serialNumberTextView);
            voltageText = FindViewById<TextView>(Resource.Id.levelTextView);
            batteryText = FindViewById<TextView>(Resource.Id.batteryTextView);
            testText = FindViewById<TextView>(Resource.Id.testTextView);

            // A missing "DeviceIndex" extra gives row 0. The model object itself is held
            // afterwards, so the same detector is shown even if the list changes later.
            // deviceIndex only feeds the fallback name.
            deviceIndex = Intent.GetIntExtra("DeviceIndex", 0);
            device = LookoutManager.Instance.lookoutList[deviceIndex];
            device.PropertyChanged += DeviceChanged;
            ShowDevice();
        }

        protected override void OnDestroy()
        {
            // Unsubscribes from the same model captured in OnCreate, not whatever now sits at
            // deviceIndex.
            device.PropertyChanged -= DeviceChanged;
            base.OnDestroy();
        }

        private void DeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UpdateModel")
            {
                RunOnUiThread(ShowDevice);
            }
            else if (e.PropertyName == "DeviceRemoved")
            {
                // Finish takes this activity off the stack and runs OnDestroy, which unsubscribes;
                // the activity beneath is then resumed.
                RunOnUiThread(Finish);
            }
        }

        /// <summary>
        /// Every field is read fresh from the model, so one call covers any change. With
        /// deviceIndex 2 and an empty DeviceName, the title reads "Name: Detector 3".
        /// </summary>
        private void ShowDevice()
        {
            // As in the list, a detector with no name is called by its row.
            nameText.Text = "Name: " + (device.DeviceName == "" ? "Detector " + (deviceIndex + 1) : device.DeviceName);
            serialText.Text = "Serial: " + device.SerialString;
            voltageText.Text = "System Voltage: " + device.SensitivityString();
            batteryText.Text = "Battery Level: " + device.getBatteryString();
            testText.Text = "Self-Test: " + device.getTestString();
        }
    }
}
