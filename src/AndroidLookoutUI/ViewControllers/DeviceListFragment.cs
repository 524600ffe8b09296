/*
 * Shows the connected detectors in a list and passes user actions and device events between that
 * list and the shared Bluetooth and LookoutManager singletons. OnCreate subscribes to both
 * objects' PropertyChanged and prepares a high-voltage notification. OnCreateView builds the list
 * with a DeviceListAdapter and wires the trigger button and row clicks, and OnDestroy
 * unsubscribes. Manager events "UpdateList" and "Jump" refresh the list or raise the alert on the
 * UI thread, while the Bluetooth "ChargerSerialChanged" event rewrites the charger serial label.
 * Tapping a row opens the device's detail screen, and a long press starts a self-test for that
 * device.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using SharedLibrary;
using System;
using System.ComponentModel;

namespace AndroidLookoutUI.ViewControllers
{
    [Activity(Label = "DeviceList", ScreenOrientation = ScreenOrientation.Portrait)]
    public partial class DeviceListFragment : Android.Support.V4.App.Fragment
    {
        Context mContext;
        /// <summary>
        /// Both singletons keep references to the handlers attached in OnCreate, so those handlers
        /// must be removed in OnDestroy or the fragment stays reachable through them.
        /// </summary>
        LookoutManager manager = LookoutManager.Instance;
        readonly Bluetooth bluetooth = Bluetooth.Instance;
        ViewAdapters.DeviceListAdapter myAdapter;
        Android.App.Dialog alertDialog;

        ListView deviceListView;
        Button triggerButton;
        TextView chargerSerial;

        NotificationManagerCompat notificationManagerCompact;
        Notification notification;

        /// <summary>
        /// The adapter and item clicks use the context; OnCreate sets it to the attached activity,
        /// as the system recreates a fragment through the parameterless constructor.
        /// </summary>
        public DeviceListFragment(Context context)
        {
            mContext = context;
        }
        public DeviceListFragment()
        {
        }

        public static DeviceListFragment newIntance(Context context)
        {
            return new DeviceListFragment(context);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mContext = Activity;
            // Subscriptions are made once per fragment instance and removed in OnDestroy.
            manager.PropertyChanged += UpdateList;
            bluetooth.PropertyChanged += GlobalDeviceEvents;

            if (Activity != null)
            {
                Android.Content.Intent backIntent = new Intent(Activity, typeof(ConnectedActivity));
                Android.App.TaskStackBuilder stackBuilder = Android.App.TaskStackBuilder.Create(Activity);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(ConnectedActivity)));
                stackBuilder.AddNextIntent(backIntent);
                // The tapped notification opens ConnectedActivity, the screen that holds the list;
                // UpdateCurrent lets a rebuilt intent replace the extras of an existing one with
                // request code 0.
                PendingIntent resultPendingIntent = stackBuilder.GetPendingIntent(0, PendingIntentFlags.UpdateCurrent);
            
                // Priority 1 is NotificationCompat's high priority. The vibration pattern waits
                // 3000 ms, vibrates for 3000 ms, then pauses 3000 ms. The accent-colored light
                // blinks 3 s on and 3 s off.
                NotificationCompat.Builder builder =
                    new NotificationCompat.Builder(Activity)
                        .SetContentIntent(resultPendingIntent)
                        .SetPriority(1)
                        .SetVibrate(new long[] { 3000, 3000, 3000 })
                        .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                        .SetLights(Android.Support.V4.Content.ContextCompat.GetColor(Activity, Resource.Color.colorAccent), 3000, 3000)
                        .SetContentTitle("High Voltage Alert")
                        .SetContentText("High Voltage Detected!")
                        .SetSmallIcon(Resource.Drawable.triangleAlert_icon);

                // Built once here and reused for every alert that NotifyHighVoltage raises.
                notification = builder.Build();
                notificationManagerCompact = NotificationManagerCompat.From(Activity);
            }
        }

        public override void OnDestroy()
        {
            manager.PropertyChanged -= UpdateList;
            bluetooth.PropertyChanged -= GlobalDeviceEvents;
            base.OnDestroy();
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            System.Console.WriteLine("DeviceFragment OnCreate");
            View view = inflater.Inflate(Resource.Layout.device_list, container, false);

            deviceListView = view.FindViewById<ListView>(Resource.Id.lookoutListView);
            triggerButton = view.FindViewById<Button>(Resource.Id.triggerButton);
            chargerSerial = view.FindViewById<TextView>(Resource.Id.serialTextView);

            triggerButton.Click += TriggerThem;

            // A new adapter is created each time the view is built; this field is the one
            // UpdateList refreshes.
            myAdapter = new ViewAdapters.DeviceListAdapter(mContext);
            deviceListView.Adapter = myAdapter;
            deviceListView.ItemClick += DisplayLookoutInfo;
            deviceListView.ItemLongClick += SelfTest;

            return view;
        }

        private void SelfTest(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // The row position indexes manager.lookoutList, the list the adapter was built from,
            // and that device's serial number selects the self-test target.
            LookoutModel device = manager.lookoutList[e.Position];
            bluetooth.IndividualSelfTest(device.SerialNumber);
        }

        private void DisplayLookoutInfo(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (mContext != null)
            {
                Intent deviceData = new Intent(mContext, typeof(DeviceDataActivity));
                // Only the row position is passed, not a serial number.
                deviceData.PutExtra("DeviceIndex", e.Position);
                StartActivity(deviceData);
            }
        }


        private void TriggerThem(object sender, EventArgs e)
        {
            // There are three outcomes. Without a connection, a blocking warning appears (only
            // while the fragment is added and visible) whose Ok button releases Bluetooth
            // resources and closes the host activity. With an empty list, a toast asks for
            // detectors to be turned on. Otherwise a self-test is sent to all devices.
            if (!bluetooth.Connected)
            {
                if (Activity != null && IsAdded && IsVisible)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        Android.App.AlertDialog.Builder dialogConnectionWarning = new Android.App.AlertDialog.Builder(Activity);
                        dialogConnectionWarning.SetTitle("Warning");
                        dialogConnectionWarning.SetMessage("Your connection with the charger was lost. Please reconnect.");
                        dialogConnectionWarning.SetPositiveButton("Ok", (senderAlert, args) =>
                        {
                            bluetooth.CleanUpResources();
                            Activity.Finish();
                        });
                        alertDialog = dialogConnectionWarning.Create();
                        alertDialog.SetCancelable(false);
                        alertDialog.Show();
                    });
                }

                return;
            }

            if (manager.lookoutList.Count == 0)
            {
                Toast.MakeText(Context, "Turn detectors on in order to test them.", ToastLength.Long).Show();
                return;
            }
            bluetooth.GlobalSelfTest();
        }

        private void GlobalDeviceEvents(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ChargerSerialChanged" && chargerSerial != null)
            {
                // Only the "ChargerSerialChanged" notification updates the label, once the view is
                // created; other property names from the shared Bluetooth object are ignored.
                chargerSerial.Text = "Charger Serial: " + ConvertByteArrayToString(bluetooth.Serial);
                
            }
        }
        public string ConvertByteArrayToString(byte[] info)
        {
            // This has to be reversed
            Array.Reverse(info);
            // The reversal happens in place on the passed array. For example {0x00, 0x00, 0x01,
            // 0x02} becomes {0x02, 0x01, 0x00, 0x00}, which BitConverter reads on a little-endian
            // device as 258, giving "100LOC258". Only the first four bytes are read.
            int serialInt = BitConverter.ToInt32(info, 0);
            return "100LOC" + serialInt;
        }

        /// <summary>
        /// Refreshes the list on "UpdateList" and raises the high-voltage alert on "Jump".
        /// </summary>
        private void UpdateList(object sender, PropertyChangedEventArgs e)
        {
            // Manager events can arrive while no activity is attached; with no activity there is
            // no UI thread to post to, so the event is dropped.
            if (Activity == null)
            {
                return;
            }

            if (e.PropertyName == "UpdateList")
            {
                Activity.RunOnUiThread(() => myAdapter.NotifyDataSetChanged());
            }
            else if (e.PropertyName == "Jump")
            {
                Activity.RunOnUiThread(NotifyHighVoltage);
            }
        }

        private void NotifyHighVoltage()
        {
            // Id 0 is reused, so a new alert replaces an earlier one that is still shown rather
            // than adding another; the list also scrolls back to the top.
            notificationManagerCompact.Notify(0, notification);
            deviceListView.SmoothScrollToPosition(0);

        }
    }
}
