/*
 * Queries and changes the machine's network setup. It reads addresses, gateway and DNS from
 * NetworkInterface and Dns. It changes DHCP, static IP, DNS servers and the computer name through
 * WMI. It tests internet access with a native check followed by HTTP GET probes, and finds the
 * proxy the default web proxy chooses for a URI. Every WMI change first goes through
 * GetActiveNetworkAdapter and acts on that one adapter. Those methods accept WMI return codes 0
 * and 1, report 1 as true, and throw on any larger code.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Management;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Alnenix.Utilities
{
	public static class NetworkUtils
	{
		/// <summary>
		/// Bit values of the flags filled in by InternetGetConnectedState.
		/// </summary>
		[Flags]
		private enum ConnectionState : int
		{
			INTERNET_CONNECTION_MODEM = 0x1,
			INTERNET_CONNECTION_LAN = 0x2,
			INTERNET_CONNECTION_PROXY = 0x4,
			INTERNET_RAS_INSTALLED = 0x10,
			INTERNET_CONNECTION_OFFLINE = 0x20,
			INTERNET_CONNECTION_CONFIGURED = 0x40
		}

		[DllImport("wininet.dll", CharSet = CharSet.Auto)]
		static private extern bool InternetGetConnectedState(ref ConnectionState lpdwFlags, int dwReserved);

		[DllImport("sensapi.dll")]
		static private extern bool IsNetworkAlive(out int flags);


		static public bool IsConnectedToInternet()
		{
			ConnectionState flags = 0;
			// A false result ends the check. The flags it fills in are not inspected, and a real
			// HTTP probe decides the rest.
			if (!InternetGetConnectedState(ref flags, 0))
			{
				return false;
			}

			return IsConnectedToInternetHttpGet();
		}

		/// <summary>
		/// Gets the first IP address of the device on which code is running.
		/// </summary>
		/// <returns>IP address as a string</returns>
		static public string GetFirstIPAddress()
		{
			string hostName = Dns.GetHostName();
			return GetFirstIPAddress(hostName);
		}

		static public string GetFirstIPAddress(string hostName)
		{
			string ipAddress = "";
			IPHostEntry ipHostInfo;
			ipHostInfo = Dns.GetHostEntry(hostName);

			// Takes the first IPv4 address in DNS order and skips IPv6. Returns "" when the host
			// has no IPv4 address.
			foreach (IPAddress addr in ipHostInfo.AddressList)
				if (addr.AddressFamily.ToString() == "InterNetwork")
				{
					ipAddress = addr.ToString();
					break;
				}

			ipHostInfo = null;
			return ipAddress;
		}

		static public string GetSubnetMask()
		{
			string subnetMask = "";
			NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

			foreach (NetworkInterface adapter in nics)
			{
				// Looks at every non-loopback adapter for the unicast address equal to the host's
				// first IPv4 address. If more than one matches, the last match wins, and "" is
				// returned when none match. Each adapter checked repeats the DNS lookup.
				if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				{
					string myIP = GetFirstIPAddress();
					UnicastIPAddressInformationCollection ilist = adapter.GetIPProperties().UnicastAddresses;
					foreach (UnicastIPAddressInformation uai in ilist)
					{
						if (uai.Address.ToString() == myIP)
							subnetMask = uai.IPv4Mask.ToString();
					}
				}
			}
			return subnetMask;
		}

		static public string GetDefaultGateway()
		{
			IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
			NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

			foreach (NetworkInterface adapter in nics)
			{
				// Returns the first gateway of the first adapter that is up, in the order the
				// system lists adapters. Returns "" if none has a gateway.
				if (adapter.OperationalStatus == OperationalStatus.Up)
				{
					GatewayIPAddressInformationCollection addr = adapter.GetIPProperties().GatewayAddresses;
					foreach (GatewayIPAddressInformation gateway in addr)
					{
						return gateway.Address.ToString();
					}
				}
			}
			return "";
		}

		static public string GetFirstDNSServer()
		{
			NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

			foreach (NetworkInterface adapter in nics)
			{
				if (adapter.OperationalStatus == OperationalStatus.Up)
				{
					IPAddressCollection addr = adapter.GetIPProperties().DnsAddresses;
					foreach (IPAddress server in addr)
					{
						// Skips IPv6 DNS servers, so an adapter that only has IPv6 servers is
						// passed over.
						if (server.AddressFamily == AddressFamily.InterNetwork)
						{
							return server.ToString();
						}
					}
				}
			}
			return "";
		}

		#region Management Stuff

		static public bool IsDHCPEnabled()
		{
			// No IP-enabled adapter is read as DHCP off rather than as an error.
			ManagementObject mo = GetActiveNetworkAdapter();
			bool isDhcp = false;
			if (mo == null)
			{
				return false;
			}
			isDhcp = (bool)mo["DHCPEnabled"];
			return isDhcp;
		}

		/// <summary>
		/// Returns the first WMI adapter configuration whose IPEnabled is true, and disposes the
		/// instances it skips. Returns null when none qualifies, which the change methods turn into
		/// a SystemException.
		/// </summary>
		static private ManagementObject GetActiveNetworkAdapter()
		{
			using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
			using (ManagementObjectCollection moc = mc.GetInstances())
			{
				foreach (ManagementObject mo in moc)
				{
					if ((bool)mo["IPEnabled"] == true)
						return mo;
					mo.Dispose();
				}
			}
			return null;
		}

		static public bool EnableDHCP()
		{
			ManagementObject mo = GetActiveNetworkAdapter();
			if (mo == null)
			{
				throw new System.SystemException("No network adapter has IP enabled.");
			}
			// Codes 0 and 1 are success. A larger code throws, and 1 is returned as true.
			UInt32 retVal = (UInt32)mo.InvokeMethod("EnableDHCP", null);
			if (retVal > 1)
			{
				throw new System.SystemException(string.Format(
					"EnableDHCP method of Win32_NetworkAdapterConfiguration Class returned an error code {0}", retVal));
			}
			return (retVal == 1);
		}

		static public bool EnableStaticIp(string ip, string netMask, string gateway)
		{
			ManagementObject mo = GetActiveNetworkAdapter();
			if (mo == null)
			{
				throw new System.SystemException("No network adapter has IP enabled.");
			}
			ManagementBaseObject newIP = null;
			ManagementBaseObject newGate = null;
			ManagementBaseObject inParams = null;
			bool isRebootRequired = false;

			// Sets address and mask first, then the gateway. If the gateway call fails, the new
			// address stays applied.
			inParams = mo.GetMethodParameters("EnableStatic");
			inParams["IPAddress"] = new string[] { ip };
			inParams["SubnetMask"] = new string[] { netMask };
			newIP = mo.InvokeMethod("EnableStatic", inParams, null);
			UInt32 retVal = (UInt32)newIP.Properties["ReturnValue"].Value;
			if (retVal > 1)
			{
				throw new System.SystemException(string.Format(
					"EnableStatic method of Win32_NetworkAdapterConfiguration Class returned an error code {0}", retVal));
			}
			isRebootRequired = (retVal == 1);

			newGate = mo.GetMethodParameters("SetGateways");
			newGate["DefaultIPGateway"] = new string[] { gateway };
			// One cost metric per gateway entry, so the array lengths match.
			newGate["GatewayCostMetric"] = new int[] { 1 };
			newIP = mo.InvokeMethod("SetGateways", newGate, null);
			retVal = (UInt32)newIP.Properties["ReturnValue"].Value;
			if (retVal > 1)
			{
				throw new System.SystemException(string.Format(
					"SetGateways method of Win32_NetworkAdapterConfiguration Class returned an error code {0}", retVal));
			}
			// A 1 from either call makes the result true. Example: EnableStatic returns 1 and
			// SetGateways returns 0, giving true.
			isRebootRequired = retVal == 1 ? true : isRebootRequired;

			return isRebootRequired;
		}

		static public bool AddDNSServer(string ip)
		{
			ManagementObject mo = GetActiveNetworkAdapter();
			if (mo == null)
			{
				throw new System.SystemException("No network adapter has IP enabled.");
			}
			ManagementBaseObject newDNS = null;
			newDNS = mo.GetMethodParameters("SetDNSServerSearchOrder");
			// The search order is replaced with this single server, not appended to, so any
			// servers set before are dropped.
			newDNS["DNSServerSearchOrder"] = new string[] { ip };
			ManagementBaseObject setDNS = mo.InvokeMethod("SetDNSServerSearchOrder", newDNS, null);

			UInt32 retVal = (UInt32)setDNS.Properties["ReturnValue"].Value;
			if (retVal > 1)
			{
				throw new System.SystemException(string.Format(
					"SetDNSServerSearchOrder method of Win32_NetworkAdapterConfiguration Class returned an error code {0}", retVal));
			}
			else
			{
				return (retVal == 1);
			}
		}

		static public bool RemoveDNSServer()
		{
			ManagementObject mo = GetActiveNetworkAdapter();
			if (mo == null)
			{
				throw new System.SystemException("No network adapter has IP enabled.");
			}
			ManagementBaseObject setDNS;
			ManagementBaseObject newDNS = null;
			newDNS = mo.GetMethodParameters("SetDNSServerSearchOrder");
			// A null search order clears the DNS server list on the adapter.
			newDNS["DNSServerSearchOrder"] = null;
			setDNS = mo.InvokeMethod("SetDNSServerSearchOrder", newDNS, null);

			UInt32 retVal = (UInt32)setDNS.Properties["ReturnValue"].Value;
			if (retVal > 1)
			{
				throw new System.SystemException(string.Format(
					"SetDNSServerSearchOrder method of Win32_NetworkAdapterConfiguration Class returned an error code {0}", retVal));
			}
			return retVal == 1;
		}

		static public void RenameComputer(string newName)
		{
			//http://stackoverflow.com/questions/2393315/changing-machine-name-programmatically-using-wmi-c-sharp
			string path = String.Format("Win32_ComputerSystem.Name='{0}'", Environment.MachineName);
			// The WMI path is keyed on the current machine name. Any non-zero Rename result
			// throws, and the instance is disposed either way.
			ManagementObject classInstance = new ManagementObject(new ManagementPath(path));
			try
			{
				ManagementBaseObject inParams = classInstance.GetMethodParameters("Rename");
				inParams["Name"] = newName;
				ManagementBaseObject outParams = classInstance.InvokeMethod("Rename", inParams, null);
				uint result = (uint)outParams.Properties["ReturnValue"].Value;
				if (result != 0)
				{
					throw new System.SystemException(string.Format(
						"Rename method of Win32_ComputerSystem Class returned an error code {0}", result));
				}
			}
			finally
			{
				if (classInstance != null)
					classInstance.Dispose();
			}
		}

		#endregion

		#region Network Connectivity Test

		/// <summary>
		/// Tests whether a network connection exists
		/// </summary>
		/// <returns>true if there is a network connection</returns>
		static public bool IsNetworkAlive()
		{
			int flags;
			return IsNetworkAlive(out flags);
		}

		/// <summary>
		/// Uses http GET against known good targets.
		/// Tests whether it is possible to download from the web server.
		/// </summary>
		/// <returns>True if the download is successful</returns>
		static private bool IsConnectedToInternetHttpGet()
		{
			// The second site is tried only if the first fails. With the 10-second timeout each,
			// the caller can block for about 20 seconds.
			bool test = IsConnectedToInternetHttpGet("http://www.google.com");
			if (!test)
			{
				test = IsConnectedToInternetHttpGet("http://www.bing.com");
			}
			return test;
		}

		static private bool IsConnectedToInternetHttpGet(string urlToTest)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlToTest);
			// MaximumResponseHeadersLength is counted in kilobytes. Going past four redirects
			// throws and is counted as not connected.
			request.MaximumAutomaticRedirections = 4;
			request.MaximumResponseHeadersLength = 4;
			request.Timeout = 10000; //Should not exceed 10 seconds for the caller will block during the check.
			request.Credentials = CredentialCache.DefaultCredentials;
			bool isConnected = false;

			try
			{
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				// Only a final 200 status counts as connected. A 404 or other status that still
				// returns a response gives false.
				isConnected = (response.StatusCode == HttpStatusCode.OK);
				response.Close();
			}
			catch { } //If we get any error, it means the request didn't go through, so we're not connected.

			return isConnected;
		}
		#endregion


		#region Managing Proxies
		static public bool IsProxyServerInUse(Uri target)
		{
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			Uri serverUri = proxy.GetProxy(target);
			if (proxy.IsBypassed(target))
			{
				return false;
			}
			if (target.ToString() != serverUri.ToString())
			{
				return true;
			}
			return false;
		}

		static public bool IsProxyServerInUse(string targetUrl)
		{
			return IsProxyServerInUse(new Uri(targetUrl));
		}

		static public IWebProxy GetProxyInUse(Uri target)
		{
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			Uri serverUri = proxy.GetProxy(target);
			if (proxy.IsBypassed(target))
			{
				return null;
			}
			if (target.ToString() != serverUri.ToString())
			{
				return proxy;
			}
			return null;
		}

		static public IWebProxy GetProxyInUse(string targetUrl)
		{
			return GetProxyInUse(new Uri(targetUrl));
		}

		static public Uri GetProxyUriInUse(Uri target)
		{
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			Uri serverUri = proxy.GetProxy(target);
			if (proxy.IsBypassed(target))
			{
				return null;
			}
			if (target.ToString() != serverUri.ToString())
			{
				return serverUri;
			}
			return null;
		}

		/// <summary>
		/// The binding cast throws InvalidCastException if the endpoint does not use
		/// BasicHttpBinding. When a proxy applies, its address is set explicitly and the default
		/// proxy is turned off.
		/// </summary>
		static public void VerifyProxySetting(ServiceEndpoint endpoint)
		{
			if (IsProxyServerInUse(endpoint.Address.Uri))
			{
				BasicHttpBinding binding = (BasicHttpBinding)endpoint.Binding;
				Uri proxyUsedUri = GetProxyUriInUse(endpoint.Address.Uri);
				if (proxyUsedUri != null)
				{
					binding.ProxyAddress = proxyUsedUri;
					binding.UseDefaultWebProxy = false;
				}
			}
		}

		#endregion

	}
}
