/*
 * Advertises this machine as a Wi-Fi Direct device and watches for nearby association endpoints,
 * trying to connect to each one whose name contains "RED". Scan starts a publisher, and only when
 * it reports Started does it create a DeviceWatcher that asks for information elements, attach the
 * handlers and start watching. OnDeviceAdded connects through FromIdAsync and subscribes to status
 * changes, while the other handlers only log.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFiDirect;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Security.Cryptography;
using ToolManager;

namespace WlanManager
{
	internal class WlanDirect
	{
		public static class Globals
		{
			public static readonly byte[] CustomOui = new byte[] { 0xaa, 0xbb, 0xcc };
			public static readonly byte CustomOuiType = 0xDD;
			public static readonly byte[] WfaOui = new byte[] { 0x50, 0x6F, 0x9A };
			public static readonly byte[] MsftOui = new byte[] { 0x00, 0x50, 0xF2 };

			public static readonly string strServerPort = "50001";

			public static readonly int iAdvertisementStartTimeout = 5000;
		}

		/// <summary>
		/// Runs once for each endpoint the watcher reports. The name match is case-sensitive, so
		/// any other device is logged and then ignored.
		/// </summary>
		private async void OnDeviceAdded(DeviceWatcher deviceWatcher, DeviceInformation deviceInfo)
		{
			Logcat.Log("===========OnDeviceAdded===========" + deviceInfo.Name);
			if (deviceInfo.Name.Contains("RED"))
			{
				WiFiDirectDevice wfdDevice = null;
				try
				{
					// FromIdAsync makes the connection attempt itself, so any pairing or consent
					// step happens inside this await.
					wfdDevice = await WiFiDirectDevice.FromIdAsync(deviceInfo.Id);
				}
				catch (TaskCanceledException)
				{
					// The connection attempt was canceled.
					return;
				}
				catch (Exception e)
				{
					// The connection failed or was declined.
					Logcat.Log(e);
					return;
				}
				if (wfdDevice == null)
				{
					return;
				}

				// The status handler is attached only after FromIdAsync succeeds, so a failed
				// attempt leaves no subscription behind.
				wfdDevice.ConnectionStatusChanged += OnConnectionStatusChanged;

				// The endpoint pairs hold the local and remote host names of the link that has
				// just been set up.
				System.Collections.Generic.IReadOnlyList<Windows.Networking.EndpointPair> endpointPairs = wfdDevice.GetConnectionEndpointPairs();
			}
		}

		private void OnConnectionStatusChanged(WiFiDirectDevice sender, object arg)
		{
			Logcat.Log("===========OnConnectionStatusChanged===========");
		}

		private async void OnDeviceRemoved(DeviceWatcher deviceWatcher, DeviceInformationUpdate deviceInfoUpdate)
		{
			Logcat.Log("===========OnDeviceRemoved===========");
		}

		private async void OnDeviceUpdated(DeviceWatcher deviceWatcher, DeviceInformationUpdate deviceInfoUpdate)
		{
			Logcat.Log("===========OnDeviceUpdated===========" + deviceInfoUpdate.ToString());
		}

		private void OnEnumerationCompleted(DeviceWatcher deviceWatcher, object o)
		{
			Logcat.Log("===========OnEnumerationCompleted===========");
		}
		private void OnStopped(DeviceWatcher deviceWatcher, object o)
		{
			Logcat.Log("===========OnStopped===========");
		}

		public void Scan()
		{
			var t = new WiFiDirectAdvertisementPublisher();
			t.Start();

			// Status is read right after Start with no waiting. A publisher that is still starting
			// therefore counts as not started, and no watcher is created.
			if(t.Status != WiFiDirectAdvertisementPublisherStatus.Started)
			{
				return;
			}

			// The AssociationEndpoint selector picks Wi-Fi Direct devices discovered over the air,
			// not device interfaces.
			string aqs = WiFiDirectDevice.GetDeviceSelector(WiFiDirectDeviceSelectorType.AssociationEndpoint);
			string[] reqProperties = { "System.Devices.WiFiDirect.InformationElements" };

			DeviceWatcher deviceWatcher = DeviceInformation.CreateWatcher(aqs, reqProperties);

			// The handlers are attached before Start so that no Added event from the first
			// enumeration is missed.
			deviceWatcher.Added += OnDeviceAdded;
			deviceWatcher.Removed += OnDeviceRemoved;
			deviceWatcher.Updated += OnDeviceUpdated;
			deviceWatcher.EnumerationCompleted += OnEnumerationCompleted;
			deviceWatcher.Stopped += OnStopped;
			deviceWatcher.Start();
		}
	}
}
