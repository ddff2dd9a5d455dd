/*
 * Static helpers around the RegawMOD AndroidController singleton. They refresh the device list,
 * then report whether any device is connected, or install an APK on the first connected device and
 * return that call's result.
 */
using System.Windows;
using System.Windows.Controls;
using RegawMOD.Android;
using DorroVik.PowerManagerUpdaterSvc;
using DorroVik;

namespace DorroVik.mobileApp
{
	public static class AndroidInstalator
	{
		public static bool isDeviceConnected()
		{
			AndroidController manager = AndroidController.Instance;
			manager.UpdateDeviceList();
			return (manager.HasConnectedDevices);
		}

	    public static bool install(string filePath)
		{
			AndroidController manager = AndroidController.Instance;
			manager.UpdateDeviceList();
			// Requires at least one connected device; the controller checks isDeviceConnected
			// first.
			string dev = manager.ConnectedDevices[0];
			return manager.GetConnectedDevice(dev).InstallApk(filePath, -1);
		}
	}
}
