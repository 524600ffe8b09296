/*
 * Builds the start screen: a view pager filled by ConnectedPagesAdapter, then subscriptions to the
 * shared LookoutManager and Bluetooth instances, then the scan. Each handler does its UI work
 * through RunOnUiThread. OnDestroy removes both handlers so the shared instances stop calling into
 * a closed activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Widget;
using SharedLibrary;
using System.ComponentModel;

namespace AndroidLookoutUI.ViewControllers
{
    /// <summary>
    /// The app's start: the Settings and Devices tabs, and the scan for a hub to connect to.
    /// </summary>
    [Activity(Label = "LookOut", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ConnectedActivity : FragmentActivity
    {
        ViewPager viewPager;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.connected);

            viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            viewPager.Adapter = new ViewAdapters.ConnectedPagesAdapter(SupportFragmentManager, this);

            // Both handlers are attached before ScanForDevices, so a "NoDevicesFound" raised once
            // the scan runs is not missed.
            LookoutManager.Instance.PropertyChanged += UpdateTabTitles;
            Bluetooth.Instance.PropertyChanged += NoDevicesFound;
            Bluetooth.Instance.ScanForDevices();
        }

        protected override void OnDestroy()
        {
            LookoutManager.Instance.PropertyChanged -= UpdateTabTitles;
            Bluetooth.Instance.PropertyChanged -= NoDevicesFound;
            base.OnDestroy();
        }

        /// <summary>
        /// Keeps the "Devices (N)" title in step with the detector list.
        /// </summary>
        private void UpdateTabTitles(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UpdateList")
            {
                // Rather than setting a title, the whole adapter is told its data changed, so the
                // pager asks it again for pages and titles.
                RunOnUiThread(() => viewPager.Adapter.NotifyDataSetChanged());
            }
        }

        private void NoDevicesFound(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NoDevicesFound")
            {
                RunOnUiThread(() => Toast.MakeText(this, "No LookOut charger found. Check that it is on and in range.", ToastLength.Long).Show());
            }
        }
    }
}
