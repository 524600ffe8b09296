using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Plugin.BLE.Abstractions.Contracts;

namespace SharedLibrary
{
	/// <summary>
	/// Singleton Class For Managing all Connected Lookout Detector Devices
	/// </summary>
	class LookoutManager:INotifyPropertyChanged
	{
		private static LookoutManager instance;

		/// <summary>
		/// List of Connected Devices
		/// </summary>
		public List<LookoutModel> lookoutList { get; set; }

        bool hasJumped = false;

		/// <summary>
		/// Connected flag indicated whether or not the app has a primary Bluetooth connection server
		/// </summary>
		public bool Connected { get; set; }

		/// <summary>
		/// Property Changed Event Handler
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Public Singleton Access
		/// </summary>
		public static LookoutManager Instance
        {
			get
            {
				if (instance == null)
                {
					instance = new LookoutManager();
				}

				return instance;
			}
		}

		private byte[] lookoutOneArray = new byte[8];
		private byte[] lookoutTwoArray = new byte[8];

		private static byte[] noDevicesArray = new byte[8];
		public static string NO_DETECTORS_FOUND = "NoActiveDetectorsFound";

		//ID (4 BYTES) 
		//STRENGTH (1 BYTE)
		//BATTERY (1 BYTE)
		//ALERT (1 BYTE)
		//STATE (1 BYTE)
		private LookoutManager()
        {
			lookoutList = new List<LookoutModel>();
		}

		/// <summary>
		/// Takes one notification from the data characteristic. It holds two 8-byte detector
		/// records back to back, 16 bytes in all. Anything shorter than 8 bytes is ignored.
		/// </summary>
		public void ParseLookoutArray(byte[] lookoutInfo)
        {
			if (lookoutInfo == null || lookoutInfo.Length < 8) {
				return;
			}

			Array.Copy(lookoutInfo, 0, lookoutOneArray, 0, 8);

			// If the first record is all zero bytes, the hub is reporting no detectors, so the
			// list is emptied, the alert is re-armed and "UpdateList" raised. This is checked
			// before the 16-byte length test, so an 8-byte all-zero packet still clears the list.
			if (lookoutOneArray.SequenceEqual(noDevicesArray)) {
				lookoutList.Clear();
				HandleListUpdatesWithAlert();
				RaisePropertyChangedEvent("UpdateList");
				return;
			}

			// A non-empty first record with no second record is dropped entirely, and the first
			// record is not added on its own.
			if (lookoutInfo.Length < 16) {
				return;
			}

			// Both records are copied into fields that are reused on every call, so they are
			// overwritten by the next notification.
			Array.Copy(lookoutInfo, 8, lookoutTwoArray, 0, 8);

			AddLookoutDevice(lookoutOneArray);
			AddLookoutDevice(lookoutTwoArray);
		}

		/// <summary>
		/// Updates Device Name, If Its Name has changed
		/// </summary>
		public void ParseLookoutName(byte[] lookoutNameInfo) 
		{
			// The name packet is a 4-byte serial followed by a 16-byte name, 20 bytes minimum.
			// Bytes past 20 are ignored.
			byte[] tempSerial = new byte[4];
			byte[] tempName = new byte[16];

			if (lookoutNameInfo == null || lookoutNameInfo.Length < tempSerial.Length + tempName.Length) {
				return;
			}

			//Parse Serial Number Array
			for (int i = 0; i < 4; i++) {
				tempSerial[i] = lookoutNameInfo[i];
			}

			// Every list entry whose serial matches is updated, so duplicate serials would all be
			// renamed.
			foreach(LookoutModel device in lookoutList) {
				if (tempSerial.SequenceEqual(device.SerialNumber)) {
					//Check To See If The Name has Changed, Update If Neccessary
					Array.Copy(lookoutNameInfo, 4, tempName, 0, 16);
					// The name is updated only when the bytes differ, so repeating the same name
					// packet causes no update.
					if(!tempName.SequenceEqual(device.DeviceNameArray)) {
						device.UpdateName(tempName);
					}
				}
			}
		}

		/// <summary>
		/// Helper function to create a Lookout Device based on which one the user has selected, Raises Property Changed Event"UpdateList"
		/// Which notifies the UI that the list should be updated
		/// 
		/// </summary>
		/// <param name="lookoutDevice">Array of bytes received over Bluetooth, containing the LookoutDevice information</param>
		private void AddLookoutDevice(byte[] lookoutDevice) {
			byte[] deviceIdArray = new byte[4];

			// The record layout read here is ID in bytes 0-3, then battery, alert, pass/fail and
			// sensitivity level in bytes 4-7. This differs from the order listed above the
			// constructor, which this code does not follow.
			byte battery = lookoutDevice[4];
			byte alert = lookoutDevice[5];
			byte passFail = lookoutDevice[6];
			byte sensitivityLevel = lookoutDevice[7];

			//Parse DeviceID
			Array.Copy(lookoutDevice, 0, deviceIdArray, 0, 4);
			// BitConverter uses the platform byte order, which is little-endian on Android. For
			// example, bytes 01 00 00 00 give ID 1.
			int deviceID = BitConverter.ToInt32(deviceIdArray, 0);

			// An ID of 0 marks an empty slot, for instance when the hub reports only one detector,
			// so nothing is added.
			if(deviceID == 0) {
				return;
			}

			int indexOfLookout = ContainsLookoutAtIndex(deviceID);
			if (indexOfLookout != -1) {
				lookoutList[indexOfLookout].UpdateLookoutModel(sensitivityLevel, battery, alert, passFail);
			} else {
				// A new detector starts with an empty name. A later name packet fills it in
				// through ParseLookoutName.
				LookoutModel newDevice = new LookoutModel("", deviceID, deviceIdArray, sensitivityLevel, battery, passFail, alert);
				lookoutList.Add(newDevice);
            }

            // The list is reordered before "UpdateList" is raised, so the UI always sees alerting
            // detectors first.
            HandleListUpdatesWithAlert();

			RaisePropertyChangedEvent("UpdateList");
		}

		/// <summary>
		/// Returns the index of the last match, or -1 if the ID is not present.
		/// </summary>
		private int ContainsLookoutAtIndex(int deviceId) {
			int foundAtIndex = -1;

			for (int deviceIndex = 0; deviceIndex < lookoutList.Count; deviceIndex++) {
				if (lookoutList[deviceIndex].DeviceID == deviceId) {
					foundAtIndex = deviceIndex;
				}
			}

			return foundAtIndex;
		}

        private bool CurrentlyAlertingDevice() {
			for (int index = 0; index < lookoutList.Count; index++) {
				if (lookoutList[index].isAlertering()) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Swaps each alerting entry into the next front slot, in a single pass. Alerting entries
		/// keep their relative order, but non-alerting entries can be shuffled. For example, [A, B,
		/// x] with only x alerting becomes [x, B, A].
		/// </summary>
		private void ReorderLookoutList() {
			int currIndex = 0;
			int alertIndex = 0;

			if (lookoutList.Count > 1) {
				//Move All Alertering Lookouts To The Fron Of The List
				for (; currIndex < lookoutList.Count; currIndex++) {
					if (lookoutList[currIndex].isAlertering()) {
						//Shuffle
						LookoutModel tmp = lookoutList[alertIndex];
						lookoutList[alertIndex] = lookoutList[currIndex];
						lookoutList[currIndex] = tmp;
						//Increase
						alertIndex++;
					}
				}
			}
		}

		/// <summary>
		/// "Jump" fires once when any detector starts alerting. It is not raised again until no
		/// detector is alerting, which resets hasJumped.
		/// </summary>
		private void HandleListUpdatesWithAlert() {

			if(CurrentlyAlertingDevice()) {
				if (!hasJumped) {
					hasJumped = true;
					RaisePropertyChangedEvent("Jump");
				}
				ReorderLookoutList();
			}
			else {
				hasJumped = false;
			}
		}

        /// <summary>
        /// Removes Detector From The List 
        /// Raises Updatelist property change event
        /// </summary>
        public void RemoveDevice(LookoutModel device)
        {
			lookoutList.Remove(device);
			RaisePropertyChangedEvent("UpdateList");
		}
		
        /// <summary>
        /// Clears The List of Detectors
        /// </summary>
		public void ClearLookoutDeviceList()
        {
			// Clearing the list raises no "UpdateList" event, unlike RemoveDevice.
			if (lookoutList != null) {
				lookoutList.Clear();
			}
		}


		protected void RaisePropertyChangedEvent(string propertyName)
        {
			// The handler runs on whatever thread delivered the Bluetooth callback. Subscribers
			// that touch the UI must marshal to the UI thread themselves.
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
