/*
 * Lets the user set the system voltage of all connected detectors, turn them all on or off, and
 * watch signal strength and connection state. OnCreate attaches three handlers to the
 * LookoutManager and Bluetooth singletons and OnDestroy removes them; events may come from other
 * threads, so label changes are posted with RunOnUiThread. A voltage button's text picks a byte
 * that is sent with WriteGlobalSensitivity after a confirmation dialog. Each manager event runs
 * UpdateUI, which folds the detectors' SensitivityLevel values into one label or "Various" and
 * enables the voltage buttons only while detectors are listed. Commands show a shared spinner
 * dismissed after a fixed delay.
 */
using System;
using System.ComponentModel;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

using SharedLibrary;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidLookoutUI.ViewControllers
{
    public class SettingsFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// One spinner dialog is shared by all commands. Each command resets its message, shows it
        /// again and schedules a delayed dismiss.
        /// </summary>
        ProgressDialog progress;
        Android.Content.Context mContext;
        readonly Bluetooth bluetooth = Bluetooth.Instance;
        readonly LookoutManager manager = LookoutManager.Instance;
        /// <summary>
        /// A one-byte buffer reused for every voltage write; SetSensitivityLevel overwrites its
        /// only byte before each send.
        /// </summary>
        byte[] writeData = new byte[1];

        TextView voltageSensitivityLabel;
        Button _4kvButton, _15kvButton, _25kvButton, _35kvButton, _69kvButton,
               _115kvButton, _138kvButton, _230kvButton, _345kvButton, _500kvButton, onButton, offButton;
        Android.App.Dialog alertDialog;

        TextView strengthLabel;

        public SettingsFragment()
        {
        }

        public SettingsFragment(Android.Content.Context context)
        {
            mContext = context;
        }

        public static SettingsFragment newIntance(Android.Content.Context context)
        {
            return new SettingsFragment(context);
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The system recreates a fragment through the parameterless constructor, so the
            // context is the activity it is attached to.
            mContext = Activity;
            // ConnectionUpdates and UpdateSignalStrength both listen on the Bluetooth object and
            // each filters by property name, whereas DeviceInfoChanged reacts to every manager
            // event.
            manager.PropertyChanged += DeviceInfoChanged;
            bluetooth.PropertyChanged += ConnectionUpdates;
            bluetooth.PropertyChanged += UpdateSignalStrength;
        }

        public override void OnDestroy()
        {
            manager.PropertyChanged -= DeviceInfoChanged;
            bluetooth.PropertyChanged -= ConnectionUpdates;
            bluetooth.PropertyChanged -= UpdateSignalStrength;
            base.OnDestroy();
        }


        private void ConnectionUpdates(object sender, PropertyChangedEventArgs e)
        {
            // Fires only on a connection status change that leaves Bluetooth disconnected, and
            // only while the fragment is added and visible. The dialog cannot be cancelled, so Ok
            // is the only way out; it releases Bluetooth resources and finishes the host activity.
            if (e.PropertyName == "ConnectionStatusChange" && !bluetooth.Connected && Activity != null && IsAdded && IsVisible)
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
        }

        private void UpdateSignalStrength(object sender, PropertyChangedEventArgs e)
        {
            // Logs the current strength for every Bluetooth property change, but only
            // "SignalStrengthChanged" updates the label.
            Console.WriteLine("UpdateSignalStrength " + bluetooth.SignalStrength);
            if (e.PropertyName == "SignalStrengthChanged")
            {
                // The value is read once, before posting, so the label shows the strength as it
                // was when the event fired.
                int signalValue = bluetooth.SignalStrength;
                Console.WriteLine("Signal Strength: " + bluetooth.SignalStrength);

                // Nothing is shown while the fragment is detached.
                Activity?.RunOnUiThread(() =>
                {
                    if (manager.lookoutList.Count != 0)
                    {

                        // The sign is dropped before comparing: -70 gives 70 and reads Normal,
                        // while -90 gives 90 and reads Weak. With no detectors listed, no value is
                        // shown.
                        if (Math.Abs(signalValue) <= 85)
                            strengthLabel.Text = "Signal Strength: Normal";
                        else
                        {
                            strengthLabel.Text = "Signal Strength: Weak";
                        }
                    }
                    else
                    {
                        strengthLabel.Text = "Signal Strength: Not available";
                    }
                });
                return;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.settings, container, false);

            // The progress dialog is built from mContext, the activity set in OnCreate.
            progress = new ProgressDialog(mContext);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetCancelable(false);

            voltageSensitivityLabel = view.FindViewById<TextView>(Resource.Id.sensitivityLabel);
            _4kvButton = view.FindViewById<Button>(Resource.Id._4kvButton);
            _15kvButton = view.FindViewById<Button>(Resource.Id._15kvButton);
            _25kvButton = view.FindViewById<Button>(Resource.Id._25kvButton);
            _35kvButton = view.FindViewById<Button>(Resource.Id._35kvButton);
            _69kvButton = view.FindViewById<Button>(Resource.Id._69kvButton);
            _115kvButton = view.FindViewById<Button>(Resource.Id._115kvButton);
            _138kvButton = view.FindViewById<Button>(Resource.Id._138kvButton);
            _230kvButton = view.FindViewById<Button>(Resource.Id._230kvButton);
            _345kvButton = view.FindViewById<Button>(Resource.Id._345kvButton);
            _500kvButton = view.FindViewById<Button>(Resource.Id._500kvButton);
            onButton = view.FindViewById<Button>(Resource.Id.globalOnButton);
            offButton = view.FindViewById<Button>(Resource.Id.globalOffButton);
            strengthLabel = view.FindViewById<TextView>(Resource.Id.signalStrengthLabel);

            // The voltage buttons start enabled only when detectors are listed; the same check
            // runs again on every posted voltage label update.
            EnableDisableButtons();

            _4kvButton.Click += SetSensitivityLevel;
            _15kvButton.Click += SetSensitivityLevel;
            _25kvButton.Click += SetSensitivityLevel;
            _35kvButton.Click += SetSensitivityLevel;
            _69kvButton.Click += SetSensitivityLevel;
            _115kvButton.Click += SetSensitivityLevel;
            _138kvButton.Click += SetSensitivityLevel;
            _230kvButton.Click += SetSensitivityLevel;
            _345kvButton.Click += SetSensitivityLevel;
            _500kvButton.Click += SetSensitivityLevel;

            onButton.Click += toggleDevicesStatusOn;
            offButton.Click += toggleDevicesStatusOff;

            progress.SetMessage("Enabling Services...");
            // The spinner covers the screen for about 3 s after the view is built. The thread only
            // schedules the Task.Delay continuation that dismisses it and waits on nothing else.
            progress.Show();
            new Thread(new ThreadStart(() =>
            {
                Task.Delay(3000).ContinueWith(t => progress.Dismiss());
            })).Start();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            Activity.RunOnUiThread(() =>
            {
                // With an empty list the label is reset to the waiting text; otherwise it keeps
                // whatever UpdateUI last set.
                if (!isListWithActiveDetectorsNotEmpty())
                {
                    voltageSensitivityLabel.Text = "Waiting for Detectors";
                }
            });
        }

        private void SetSensitivityLevel(object sender, EventArgs e)
        {
            if (bluetooth.Connected)
            {
                // The clicked button's own text picks the value, so it must match one of the case
                // strings below exactly, such as "138kV".
                string buttonValue = ((Button)sender).Text;

                Android.App.AlertDialog.Builder sensitivityConfirmation = new Android.App.AlertDialog.Builder(mContext);
                sensitivityConfirmation.SetTitle("Confirm Change");
                sensitivityConfirmation.SetMessage("System Voltage will be changed to " + buttonValue);
                sensitivityConfirmation.SetPositiveButton("Yes", (senderAlert, args) =>
                {
                    // Each byte falls inside the UpdateUI range with the same label, so a sent
                    // level reads back as that label: "69kV" writes 0x2C, which lies in 0x2C–0x3D
                    // and shows "System Voltage: 69kV". Text that matches no case sends whatever
                    // byte the previous write left, or 0 before any write.
                    switch (buttonValue)
                    {
                        case "4kV":
                            writeData[0] = 0x04;
                            break;

                        case "15kV":
                            writeData[0] = 0x0A;
                            break;

                        case "25kV":
                            writeData[0] = 0x11;
                            break;

                        case "35kV":
                            writeData[0] = 0x17;
                            break;

                        case "69kV":
                            writeData[0] = 0x2C;
                            break;

                        case "115kV":
                            writeData[0] = 0x3E;
                            break;

                        case "138kV":
                            writeData[0] = 0x45;
                            break;

                        case "230kV":
                            writeData[0] = 0x50;
                            break;

                        case "345kV":
                            writeData[0] = 0x73;
                            break;

                        case "500kV":
                            writeData[0] = 0x7F;
                            break;
                    }
                    bluetooth.WriteGlobalSensitivity(writeData);
                    
                    progress.SetMessage("Updating Voltage...");
                    // The spinner is dismissed after a fixed 3 s, without waiting for detectors to
                    // report the new level.
                    progress.Show();
                    new Thread(new ThreadStart(() => {
                        Task.Delay(3000).ContinueWith(t => progress.Dismiss());
                    })).Start();
                });

                // No closes the dialog without writing. The connection is checked once, at click
                // time, and not again when Yes is pressed.
                sensitivityConfirmation.SetNegativeButton("No", (senderAlert, args) => { });
                alertDialog = sensitivityConfirmation.Create();
                alertDialog.Show();
                return;
            }

            // Reached only when Bluetooth was not connected at click time.
            alertUserThatConnectionWasLost();
        }

        public void alertUserThatConnectionWasLost()
        {
            // Shown only while the fragment is attached and visible, so a lost connection noticed
            // on a hidden page raises nothing here.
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
        }

        private void toggleDevicesStatusOn(object sender, EventArgs e)
        {
            if (bluetooth.Connected)
            {
                progress.SetMessage("Turning detectors on...");
                progress.Show();
                new Thread(new ThreadStart(() =>
                {
                    // TurnAllDevicesOn runs on the new thread, and the 7.5 s delay starts only
                    // after it returns, so the spinner stays up for the whole call plus 7.5 s.
                    bluetooth.TurnAllDevicesOn();
                    Task.Delay(7500).ContinueWith(t => progress.Dismiss());
                })).Start();
                return;
            }

            alertUserThatConnectionWasLost();
        }

        private void toggleDevicesStatusOff(object sender, EventArgs e)
        {
            if (bluetooth.Connected)
            {
                progress.SetMessage("Turning detectors off...");
                progress.Show();
                new Thread(new ThreadStart(() =>
                {
                    // Same flow as turning on, using TurnAllDevicesOff.
                    bluetooth.TurnAllDevicesOff();
                    Task.Delay(7500).ContinueWith(t => progress.Dismiss());
                })).Start();
                return;
            }
            alertUserThatConnectionWasLost();
        }

        private void DeviceInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every manager event, whatever its name, recomputes the voltage label and the button
            // states.
            UpdateUI();
            if (e.PropertyName == "SignalStrengthChanged")
            {
                // The same thresholds as UpdateSignalStrength apply, and the value is taken from
                // the Bluetooth object even though this event came from the manager.
                int signalValue = bluetooth.SignalStrength;
                Console.WriteLine("Signal Strength: " + bluetooth.SignalStrength);

                Activity.RunOnUiThread(() =>
                {
                    if (manager.lookoutList.Count != 0)
                    {

                        if (Math.Abs(signalValue) <= 85)
                            strengthLabel.Text = "Signal Strength: Normal";
                        else
                        {
                            strengthLabel.Text = "Signal Strength: Weak";
                        }
                    }
                    else
                    {
                        strengthLabel.Text = "Signal Strength: Not available";
                    }
                });
                return;
            }
        }

        private void UpdateUI()
        {
            // tempVoltage starts at 9 for an empty list; firstLevel marks that no detector's level
            // has been captured yet.
            byte tempVoltage = 9;
            bool firstLevel = true;
            string voltage = null;

            // For example, levels {0x2C, 0x2C} keep 0x2C and show 69kV. Levels {0x2C, 0x11} differ
            // at the second device, so the label becomes "Various" without reaching the range
            // checks.
            foreach (LookoutModel device in manager.lookoutList)
            {
                if (device != null && firstLevel)
                {
                    tempVoltage = device.SensitivityLevel;
                    firstLevel = false;
                    continue;
                }
                else
                {
                    if (device.SensitivityLevel != tempVoltage)
                    {
                        UpdateVoltageLabel();
                        return;
                    }
                }
            }

            // The ranges are contiguous and together cover every byte value, so one label is
            // always chosen; 0x30, for example, lies in 0x2C–0x3D and gives 69kV. For an empty
            // list the starting 9 picks the 15kV text, which UpdateVoltageLabel then replaces with
            // "Waiting for Detectors".
            if (tempVoltage >= 0x00 && tempVoltage <= 0x04)
            {
                voltage = "System Voltage: 4kV";
            }
            else if (tempVoltage >= 0x05 && tempVoltage <= 0x10)
            {
                voltage = "System Voltage: 15kV";
            }
            else if (tempVoltage >= 0x11 && tempVoltage <= 0x16)
            {
                voltage = "System Voltage: 25kV";
            }
            else if (tempVoltage >= 0x17 && tempVoltage <= 0x2B)
            {
                voltage = "System Voltage: 35kV";
            }
            else if (tempVoltage >= 0x2C && tempVoltage <= 0x3D)
            {
                voltage = "System Voltage: 69kV";
            }
            else if (tempVoltage >= 0x3E && tempVoltage <= 0x44)
            {
                voltage = "System Voltage: 115kV";
            }
            else if (tempVoltage >= 0x45 && tempVoltage <= 0x4F)
            {
                voltage = "System Voltage: 138kV";
            }
            else if (tempVoltage >= 0x50 && tempVoltage <= 0x72)
            {
                voltage = "System Voltage: 230kV";
            }
            else if (tempVoltage >= 0x73 && tempVoltage <= 0x7E)
            {
                voltage = "System Voltage: 345kV";
            }
            else if (tempVoltage >= 0x7F)
            {
                voltage = "System Voltage: 500kV";
            }

            UpdateVoltageLabel(voltage);
        }

        private bool isListWithActiveDetectorsNotEmpty()
        {
            // Counts list entries only; it does not look at any device's state.
            return manager.lookoutList.Count != 0;
        }

        private void EnableDisableButtons()
        {
            // Only the ten voltage buttons follow the list; the on and off buttons are left as
            // they are.
            bool isListNotEmpty = isListWithActiveDetectorsNotEmpty();

            _4kvButton.Enabled = isListNotEmpty;
            _15kvButton.Enabled = isListNotEmpty;
            _25kvButton.Enabled = isListNotEmpty;
            _35kvButton.Enabled = isListNotEmpty;
            _69kvButton.Enabled = isListNotEmpty;
            _115kvButton.Enabled = isListNotEmpty;
            _138kvButton.Enabled = isListNotEmpty;
            _230kvButton.Enabled = isListNotEmpty;
            _345kvButton.Enabled = isListNotEmpty;
            _500kvButton.Enabled = isListNotEmpty;
        }

        private void UpdateVoltageLabel(string voltage)
        {
            // May be called from event handlers off the UI thread, so the buttons and label are
            // changed through RunOnUiThread. With no activity, nothing is updated.
            if (Activity != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    EnableDisableButtons();

                    // A null text leaves the label unchanged, and with an empty list the waiting
                    // text replaces the computed one.
                    if (voltage != null)
                    {
                        if (isListWithActiveDetectorsNotEmpty())
                        {
                            voltageSensitivityLabel.Text = voltage;
                        }
                        else
                        {
                            voltageSensitivityLabel.Text = "Waiting for Detectors";
                        }
                    }
                });
            }
        }


        private void UpdateVoltageLabel()
        {
            // Unlike the overload that takes text, this one also requires the fragment to be added
            // and visible.
            if (Activity != null && IsAdded && IsVisible)
            {
                Activity.RunOnUiThread(() =>
                {
                    EnableDisableButtons();

                    Android.Text.SpannableStringBuilder cs = new Android.Text.SpannableStringBuilder("System Voltage: Various");
                    Android.Text.Style.ForegroundColorSpan fcs = new Android.Text.Style.ForegroundColorSpan(Android.Graphics.Color.Red);
                    // "System Voltage: Various" has 23 characters. The span from 15 to 23 colors
                    // the space at index 15 and "Various" red, and InclusiveExclusive extends it
                    // to text inserted at its start but not at its end.
                    cs.SetSpan(fcs, 15, 23, Android.Text.SpanTypes.InclusiveExclusive);
                    voltageSensitivityLabel.SetText(cs, TextView.BufferType.Spannable);
                });
            }
        }
    }
}
