/*
 * Supplies the two-tab pager for the connected screen and the row adapter for its device list,
 * both reading the shared LookoutManager.Instance list. ConnectedPagesAdapter creates a settings
 * page at position 0 and a device list page at any other position, and labels the device tab with
 * the current list size. DeviceListAdapter binds each LookoutModel to a recycled row, and the
 * per-device alert icon only varies while at least one device in the list reports isAlertering.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using SharedLibrary;
using System.Collections.Generic;

namespace AndroidLookoutUI.ViewAdapters
{
    public class ConnectedPagesAdapter : Android.Support.V4.App.FragmentPagerAdapter
    {
        Context mContext;
        /// <summary>
        /// The page title reads this shared instance each time it is asked for, so the device count
        /// in the tab is the list size at that moment.
        /// </summary>
        LookoutManager manager = LookoutManager.Instance;

        Android.Graphics.Drawables.Drawable settingsIcon;
        Android.Graphics.Drawables.Drawable devicesIcon;

        public ConnectedPagesAdapter(Android.Support.V4.App.FragmentManager fm, Context context) : base(fm)
        {
            mContext = context;
            
            settingsIcon = Android.Support.V4.Content.ContextCompat.GetDrawable(mContext, Resource.Drawable.settings_black);
            devicesIcon = settingsIcon = Android.Support.V4.Content.ContextCompat.GetDrawable(mContext, Resource.Drawable.lookoutIcon);
        }

        public override int Count
        {
            get
            {
                // Exactly two pages; GetItem and GetPageTitleFormatted treat 0 as settings and
                // every other position as the device list.
                return 2;
            }
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            if (position == 0)
                return ViewControllers.SettingsFragment.newIntance(mContext);
            else
                return ViewControllers.DeviceListFragment.newIntance(mContext);
        }

        // For using text...
        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            if (position == 0)
                return new Java.Lang.String("Settings");

            // With three devices the tab reads "Devices (3)"; an empty list shows plain "Devices".
            if (manager.lookoutList.Count == 0)
                return new Java.Lang.String("Devices");
            return new Java.Lang.String("Devices (" + manager.lookoutList.Count + ")");
        }
    }
        
    class DeviceListAdapter : BaseAdapter<LookoutModel>
    {
        public List<LookoutModel> mItems;
        private Context mContext;
        LookoutManager manager = LookoutManager.Instance;

        public DeviceListAdapter(Context context)
        {
            mContext = context;
            // Rows come from manager.lookoutList, and the fragment's click handlers also index
            // manager.lookoutList by row position.
            mItems = manager.lookoutList;
        }
        public override LookoutModel this[int position]
        {
            get { return mItems[position]; }
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        public override long GetItemId(int position)
        {
            // The id is the row position, so ids shift when entries are added or removed ahead of
            // a row.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            // A recycled row is reused as is; only a new one is inflated, without a parent. Either
            // way its views are looked up and refilled below.
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(Resource.Layout.device_item_row, null, false);
            }

            ImageView imgAlert = row.FindViewById<ImageView>(Resource.Id.alertImageView);
            TextView txtName = row.FindViewById<TextView>(Resource.Id.titleTextView);
            TextView txtSerial = row.FindViewById<TextView>(Resource.Id.serialNumberTextView);
            TextView systemVoltage = row.FindViewById<TextView>(Resource.Id.levelTextView);
            TextView batteryLevel = row.FindViewById<TextView>(Resource.Id.batteryTextView);
            TextView trigger = row.FindViewById<TextView>(Resource.Id.triggerTextview);

            if (position >= 0 && position <= Count)
            {
                // When no device is alerting, every row shows the normal icon whatever its own
                // Alert value. Otherwise Alert 0 and 1 show normal, 2 the low icon and 3 the
                // triangle, and any other value leaves the icon the row already had.
                if (highAlertCheck())
                {
                    switch (mItems[position].Alert)
                    {
                        case 0x00:
                            imgAlert.SetImageResource(Resource.Drawable.normal_icon);
                            break;
                        case 1:
                            imgAlert.SetImageResource(Resource.Drawable.normal_icon);
                            break;
                        case 0x02:
                            imgAlert.SetImageResource(Resource.Drawable.lowAlert_icon);
                            break;
                        case 0x03:
                            imgAlert.SetImageResource(Resource.Drawable.triangleAlert_icon);
                            break;
                    }
                }
                else
                {
                    imgAlert.SetImageResource(Resource.Drawable.normal_icon);
                }
            }

            string deviceName = mItems[position].DeviceName;

            // An empty name falls back to a 1-based label, so position 2 shows "Detector 3".
            if (deviceName == "")
            {
                deviceName = "Detector " + (position + 1);
            }

            txtName.Text = "Name: " + deviceName;
            txtSerial.Text = "Serial: " + mItems[position].SerialString;
            systemVoltage.Text = "System Voltage: " + mItems[position].SensitivityString();
            batteryLevel.Text = "Battery Level: " +  mItems[position].BatteryLevel + "%";

            return row;
        }

        bool highAlertCheck()
        {
            // Runs on every GetView call, scanning the whole list and stopping at the first
            // alerting device.
            foreach (LookoutModel item in mItems)
            {
                if (item.isAlertering()) return true;
            }

            return false;
        }

    }
}
