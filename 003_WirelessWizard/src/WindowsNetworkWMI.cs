/*
 * Queries WMI's Win32_NetworkAdapterConfiguration class and picks the first adapter whose
 * Description contains the given text, returning its MAC address or first IP address; each method
 * runs its own query.
 */
using System.Management;

namespace WirelessWizard {
	public static class WindowsNetworkWMI {
		public static string GetDeviceMacFromDesc(string desc) {
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(
				"Select * from Win32_NetworkAdapterConfiguration"
			);

			ManagementObjectCollection adapters = searcher.Get();
			foreach(ManagementObject adapter in adapters) {
				var strDesc = (string)adapter["Description"];
				// Case-sensitive substring match, so an empty desc matches the first adapter with
				// any description.
				if(strDesc != null && strDesc.Contains(desc))
					return (string)adapter["MACAddress"];
			}

			return null;
		}


		public static string GetDeviceFirstIPAddressFromDesc(string desc) {
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(
				"Select * from Win32_NetworkAdapterConfiguration"
			);

			ManagementObjectCollection adapters = searcher.Get();
			foreach(ManagementObject adapter in adapters) {
				var strDesc = (string)adapter["Description"];
				if(strDesc != null && strDesc.Contains(desc)) {
					var ips = (string[])adapter["IPAddress"];
					if (ips != null && ips.Length > 0 && ips[0] != null && ips[0].Length >= 7)
						return ips[0];
				}
			}

			// A string is returned when nothing matches, unlike the null above.
			return "0.0.0.0";
		}
	}
}
