using System;
using System.Configuration;
using System.ServiceModel.Configuration;
using Alnenix.Utilities.Encryption;
using Microsoft.Win32;

namespace Alnenix.Utilities
{
	public static class ConfigurationUtils
	{

		public static string GetAppSetting(string name)
		{
			return GetAppSetting(name, "", false);
		}

		public static string GetAppSetting(string name, string defaultValue)
		{
			return GetAppSetting(name, defaultValue, false);
		}

		/// <summary>
		/// Empty or missing settings return defaultValue. Only a non-empty stored value is
		/// decrypted, so defaultValue is returned as given and never decrypted.
		/// </summary>
		public static string GetAppSetting(string name, string defaultValue, bool decrypt)
		{
			string settingValue = ConfigurationManager.AppSettings.Get(name);
			if (decrypt && !String.IsNullOrEmpty(settingValue))
			{
				settingValue = RC2.DecryptBase64(settingValue, GetRc2Key(), GetRcIV());
			}

			return StringUtils.NonNullString(settingValue, defaultValue);
		}

		public static string GetRegSetting(RegistryKey key, string name, string defaultValue, bool decrypt)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			// A missing value yields defaultValue, which is then decrypted as well when decrypt is
			// set. ToString turns non-string registry values, such as DWORDs, into text.
			string settingValue = key.GetValue(name, defaultValue).ToString();

			if (decrypt && !String.IsNullOrEmpty(settingValue))
			{
				settingValue = RC2.DecryptBase64(settingValue, GetRc2Key(), GetRcIV());
			}

			return StringUtils.NonNullString(settingValue, defaultValue);
		}

		public static string GetRegSetting(RegistryKey key, string name, string defaultValue)
		{
			return GetRegSetting(key, name, defaultValue, false);
		}

		public static string GetRegSetting(RegistryKey key, string name)
		{
			return GetRegSetting(key, name, "", false);
		}
	
		static byte[] GetRc2Key()
		{
			byte [] key = new byte[]
			{
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 
			};
			return key;
		}

		static byte[] GetRcIV()
		{
			byte[] iv = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
			return iv;
		}

		/// <summary>
		/// Uses the same key and IV as the readers, so the result can be stored and read back with
		/// decrypt set to true.
		/// </summary>
		public static string EncryptValue(string value)
		{
			string encrypted = RC2.EncryptBase64(value, GetRc2Key(), GetRcIV());
			return encrypted;
		}

		/// <summary>
		/// Returns true if there is a configured client endpoint with the supplied name.
		/// </summary>
		/// <param name="name">The name of the endpoint.</param>
		/// <returns>True if there is a configured endpoint by that name.</returns>
		public static bool ConfigDefinesEndPoint(string name)
		{
			ClientSection clientSection = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
			return HasEndPoint(clientSection.Endpoints, name);
		}

		/// <summary>
		/// Determines if an endpoint defined in a ChannelEndpointElementCollection matches supplied name.
		/// </summary>
		/// <param name="coll">The ChannelEndpointElementCollection to search.</param>
		/// <param name="name">The name of the endpoint.</param>
		/// <returns>True if the name is defined in the collection.</returns>
		private static bool HasEndPoint(ChannelEndpointElementCollection coll, string name)
		{
			for (int i = 0; i < coll.Count; ++i)
			{
				// Names match ignoring case. The loop stops at the first match.
				if (String.Compare(coll[i].Name, name, true) == 0)
					return true;
			}
			return false;
		}

	}
}
