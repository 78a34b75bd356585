using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Configuration;
using System.Security.Cryptography;

namespace Alnenix.Licensing
{
	/// <summary>
	/// LicenseRequest class is a wrapper for request or response messages pertaining to license activation requests
	/// and responses.
	/// </summary>
	[Serializable]
	public abstract class LicensingMessage<T> : Encryptable<T>
	{
		#region private fields
		private Guid _Id;
		private Guid _LicenseKey;
		private string _MachineId;
		private DateTime _Created;
		private string _OrganizationName;
		/// <summary>
		/// Initialized to "" here, while _OrganizationName relies on its getter mapping null to "".
		/// </summary>
		private string _ApplicationName = "";
		#endregion

		#region public constructors
		/// <summary>
		/// constructor taking license key, requesting enviroment id, organization name
		/// and request expiration
		/// </summary>
		/// <param name="messageId"></param>
		/// <param name="licenseKey"></param>
		/// <param name="machineId"></param>
		/// <param name="created"></param>
		public LicensingMessage(Guid messageId, Guid licenseKey, string machineId, DateTime created)
			: this(messageId, licenseKey, machineId, created, "")
		{
		}
		/// <summary>
		/// constructor taking license key, requesting enviroment id, organization name
		/// and request expiration
		/// </summary>
		/// <param name="messageId"></param>
		/// <param name="licenseKey"></param>
		/// <param name="machineId"></param>
		/// <param name="created"></param>
		/// <param name="organizationName"></param>
		public LicensingMessage(Guid messageId, Guid licenseKey, string machineId, DateTime created, string organizationName)
		{
			this._Id = messageId;
			this._LicenseKey = licenseKey;
			this._MachineId = machineId;
			this._Created = created;
			this._OrganizationName = organizationName;
		}
		/// <summary>
		/// Constructor taking license key and requesting environment id and generating
		/// new defaults for the other properties
		/// </summary>
		/// <param name="licenseKey"></param>
		/// <param name="machineId"></param>
		public LicensingMessage(Guid licenseKey, string machineId)
		{
			// Id is left empty and Created taken from the local clock.
			this._Id = Guid.Empty;
			this._LicenseKey = licenseKey;
			this._MachineId = machineId;
			this._Created = DateTime.Now;
		}
		/// <summary>
		/// default constructor
		/// </summary>
		public LicensingMessage()
		{
		}
		#endregion

		#region public properties
		[XmlElement]
		public Guid Id
		{
			get { return _Id; }
			set { _Id = value; }
		}

		[XmlElement]
		public Guid LicenseKey
		{
			get { return _LicenseKey; }
			set { _LicenseKey = value; }
		}

		[XmlElement]
		public string MachineId
		{
			get { return _MachineId; }
			set { _MachineId = value; }
		}
		[XmlElement]
		public DateTime Created
		{
			get { return _Created; }
			set { _Created = value; }
		}

		[XmlElement]
		public string OrganizationName
		{
			get
			{
				// The getter never returns null, so callers can compare or concatenate without
				// checks.
				if (_OrganizationName != null)
				{
					return _OrganizationName;
				}
				return "";
			}
			set
			{
				_OrganizationName = value;
			}
		}

		[XmlElement]
		public string ApplicationName
		{
			get
			{
				if (_ApplicationName != null)
				{
					return _ApplicationName;
				}
				return "";
			}
			set
			{
				_ApplicationName = value;
			}
		}
		#endregion
	}

	#region inherited message classes
	/// <summary>
	/// Activation request class
	/// </summary>
	[Serializable]
	public class ActivationRequest : LicensingMessage<ActivationRequest>
	{
		#region public constructors
		/// <summary>
		/// Constructor taking values for all properties. This constructor is
		/// used by the static FromString() method.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="licenseKey"></param>
		/// <param name="machineId"></param>
		/// <param name="created"></param>
		public ActivationRequest(System.Guid id, System.Guid licenseKey, string machineId, System.DateTime created)
			: base()
		{
			// Going through base() leaves OrganizationName unset; its getter reports "" rather
			// than null.
			this.Id = id;
			this.LicenseKey = licenseKey;
			this.MachineId = machineId;
			this.Created = created;
		}

		/// <summary>
		/// Constructor taking LicenseKey and new environment id
		/// </summary>
		/// <param name="licenseKey"></param>
		/// <param name="machineId"></param>
		public ActivationRequest(System.Guid licenseKey, string machineId)
			: base()
		{
			this.Id = Guid.Empty;
			this.LicenseKey = licenseKey;
			this.MachineId = machineId;
			this.Created = DateTime.Now;
		}

		public ActivationRequest(System.Guid licenseKey, string machineId, string appName)
			: base()
		{
			this.Id = Guid.Empty;
			this.LicenseKey = licenseKey;
			this.MachineId = machineId;
			this.Created = DateTime.Now;
			ApplicationName = appName;
		}
		#endregion
		/// <summary>
		/// FromString's XmlSerializer needs this public parameterless constructor.
		/// </summary>
		public ActivationRequest() : base()
		{
		}

		/// <summary>
		/// Hides the base member of the same name, so only calls through ActivationRequest reach
		/// this version.
		/// </summary>
		public static new ActivationRequest FromString(string serilizedString)
		{
			XmlSerializer xs = new XmlSerializer(typeof(ActivationRequest));
			StringReader sr = new StringReader(serilizedString);
			ActivationRequest request = (ActivationRequest)xs.Deserialize(sr);
			return request;
		}

		public new static ActivationRequest FromEncryptedBase64String(string serilizedBase64String)
		{
			// Input must be Base64 text produced by EncryptBase64; any other text throws
			// FormatException before decryption.
			string str = Encryption.DecryptBase64(serilizedBase64String);
			return FromString(str);
		}
	}

	/// <summary>
	/// LicenseResponse is a extension of LicenseRequest and includes information on prepared
	/// license requests which can then be persisted and returned back to the client in serialized
	/// form.
	/// </summary>
	public class ActivationResponse : LicensingMessage<ActivationResponse>
	{
		private Guid _RequestId;

		#region public constructors
		/// <summary>
		/// Constructor that takes an ActivationRequest and wraps its properties
		/// into an ActivationResponse instance
		/// </summary>
		/// <param name="request"></param>
		public ActivationResponse(ActivationRequest request)
			: base()
		{
			this.Id = Guid.Empty;
			this.LicenseKey = request.LicenseKey;
			this.MachineId = request.MachineId;
			// RequestId ties the response to the request's Id; the response's own Id stays empty.
			this._RequestId = request.Id;
			this.Created = DateTime.Now;
		}
		#endregion

		/// <summary>
		/// Parameterless constructor kept for XML deserialization.
		/// </summary>
		public ActivationResponse()
			: base()
		{
		}

		/// <summary>
		/// Write-only, so XmlSerializer ignores it. It copies key, machine id and request Id, and
		/// restamps Created with the current time; names are not copied.
		/// </summary>
		public ActivationRequest ActivationRequest
		{
			set
			{
				base.LicenseKey = value.LicenseKey;
				base.MachineId = value.MachineId;
				_RequestId = value.Id;
				base.Created = DateTime.Now;
			}
		}

		#region public properties
		[XmlElement]
		public Guid RequestId
		{
			get { return _RequestId; }
			set { _RequestId = value; }
		}
		#endregion
	}

	#endregion

	/// <summary>
	/// Internal class which provides encryption facilites for other library classes.
	/// </summary>
	internal static class Encryption
	{
		/// <summary>
		/// based on the FIPS compliant quider setting, this method will call the correct encrption method
		/// currently, this will use either RC2 or DES
		/// </summary>
		/// <param name="what"></param>
		/// <returns></returns>
		internal static byte[] Encrypt(string what)
		{
			if (IsFIPSCompliantEcryption())
				return EncryptDES(what);
			return EncryptRC2(what);
		}

		/// <summary>
		/// encrypt provided string using RC2 encryption provider and return the encrypted bytes
		/// </summary>
		/// <param name="what"></param>
		/// <returns></returns>
		private static byte[] EncryptRC2(string what)
		{
			// initialize key defaults for encryption
			System.Security.Cryptography.RC2CryptoServiceProvider rC2CryptoServiceProvider = new System.Security.Cryptography.RC2CryptoServiceProvider();
			byte[] key = GetRc2Key();
			byte[] iv = GetRcIV();

			// encrypt the supplied string
			System.Security.Cryptography.ICryptoTransform encryptor = rC2CryptoServiceProvider.CreateEncryptor(key, iv);
			MemoryStream memory = new MemoryStream();
			CryptoStream cryptostream = new CryptoStream(memory, encryptor, CryptoStreamMode.Write);
			// UTF-16 doubles the byte count, and padding rounds up to 8-byte blocks. For example,
			// 5 characters become 10 bytes, 16 encrypted bytes and 24 Base64 characters. The
			// decrypt methods decode with the same encoding.
			byte[] encoded = Encoding.Unicode.GetBytes(what);
			cryptostream.Write(encoded, 0, encoded.Length);
			// Writes the padded final block. Without it the last partial block would be missing
			// from memory.
			cryptostream.FlushFinalBlock();

			// return encryption
			byte[] result = memory.ToArray();
			return result;
		}

		/// <summary>
		/// encrypt provided string using DES encryption provider and return the encrypted bytes
		/// </summary>
		/// <param name="what"></param>
		/// <returns></returns>
		private static byte[] EncryptDES(string what)
		{
			// initialize key defaults for encryption
			System.Security.Cryptography.DESCryptoServiceProvider provider = new System.Security.Cryptography.DESCryptoServiceProvider();
			byte[] key = GetDesKey();
			byte[] iv = GetDesIV();

			// encrypt the supplied string
			System.Security.Cryptography.ICryptoTransform encryptor = provider.CreateEncryptor(key, iv);
			MemoryStream memory = new MemoryStream();
			CryptoStream cryptostream = new CryptoStream(memory, encryptor, CryptoStreamMode.Write);
			byte[] encoded = Encoding.Unicode.GetBytes(what);
			cryptostream.Write(encoded, 0, encoded.Length);
			cryptostream.FlushFinalBlock();

			// return encryption
			byte[] result = memory.ToArray();
			return result;
		}

		/// <summary>
		/// decrypts bytes assumed to have been encrypted by the RC2 provider
		/// </summary>
		/// <param name="what"></param>
		/// <returns></returns>
		private static string DecryptRC2(byte[] what)
		{
			// initialize key defaults for decryption
			System.Security.Cryptography.RC2CryptoServiceProvider rC2CryptoServiceProvider = new System.Security.Cryptography.RC2CryptoServiceProvider();
			byte[] key = GetRc2Key();
			byte[] iv = GetRcIV();

			// create crypto stream
			System.Security.Cryptography.ICryptoTransform decryptor = rC2CryptoServiceProvider.CreateDecryptor(key, iv);
			MemoryStream memory = new MemoryStream(what);
			CryptoStream cryptostream = new CryptoStream(memory, decryptor, CryptoStreamMode.Read);

			// decrypt bytes
			List<byte> decodedBytes = new List<byte>();
			int decodedByte;
			do
			{
				// Padding is checked when the stream ends, so a mismatched key or algorithm
				// usually throws here, where Decrypt catches it.
				decodedByte = cryptostream.ReadByte();
				if (decodedByte != -1)
				{
					decodedBytes.Add((byte)decodedByte);
				}
			} while (decodedByte != -1);

			// convert bytes to string
			string output = Encoding.Unicode.GetString(decodedBytes.ToArray());
			return output;
		}

		/// <summary>
		/// decrypt provided bytes assumed to have been encrypted by the DES provider
		/// </summary>
		/// <param name="what"></param>
		/// <returns></returns>
		private static string DecryptDES(byte[] what)
		{
			// initialize key defaults for decryption
			System.Security.Cryptography.DESCryptoServiceProvider cryptoProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
			byte[] key = GetDesKey();
			byte[] iv = GetDesIV();

			// create crypto stream
			System.Security.Cryptography.ICryptoTransform decryptor = cryptoProvider.CreateDecryptor(key, iv);
			MemoryStream memory = new MemoryStream(what);
			CryptoStream cryptostream = new CryptoStream(memory, decryptor, CryptoStreamMode.Read);

			// decrypt bytes
			List<byte> decodedBytes = new List<byte>();
			int decodedByte;
			do
			{
				decodedByte = cryptostream.ReadByte();
				if (decodedByte != -1)
				{
					decodedBytes.Add((byte)decodedByte);
				}
			} while (decodedByte != -1);

			// convert bytes to string
			string output = Encoding.Unicode.GetString(decodedBytes.ToArray());
			return output;
		}

		/// <summary>
		/// Check for a choice of the encryption provider. the default action is FIPS complient encryption. You can disable that and use RC2
		/// by setting a FIPSCompliantEcryption = 'no' in the App.config. By default the cryptoprovider is DES
		/// </summary>
		/// <returns></returns>
		private static bool IsFIPSCompliantEcryption()
		{
			// A missing setting means DES. Any value other than "yes" in any case, e.g. "no" or
			// empty, selects RC2. Both ends must use the same setting for DES-encrypted data.
			string val = ConfigurationManager.AppSettings.Get("FIPSCompliantEcryption");
			if (val == null)
				val = "yes";
			return val.ToLower() == "yes";
		}
		/// <summary>
		/// based on the FIPS compliant quider setting, this method will call the correct decryption method
		/// currently, this will use either RC2 or DES
		/// </summary>
		/// <param name="what"></param>
		/// <returns></returns>
		internal static string Decrypt(byte[] what)
		{
			string str = string.Empty;
			if (IsFIPSCompliantEcryption())
			{
				// Input that DES rejects with a CryptographicException, e.g. bad padding, is
				// retried with RC2. With the setting off, only RC2 is tried.
				try
				{
					str = DecryptDES(what);
					return str;
				}
				catch (CryptographicException)
				{ }
			}
			return DecryptRC2(what);
		}

		/// <summary>
		/// encrypts a string using the Encrypt() method and returns it as Base64
		/// </summary>
		/// <param name="what"></param>
		/// <returns></returns>
		internal static string EncryptBase64(string what)
		{
			byte[] encrypted = Encryption.Encrypt(what);
			return Convert.ToBase64String(encrypted);
		}

		/// <summary>
		/// decrypts a Base64 string using the Decrypt() method
		/// </summary>
		/// <param name="what"></param>
		/// <returns></returns>
		internal static string DecryptBase64(string what)
		{
			byte[] bytes = Convert.FromBase64String(what);
			return Encryption.Decrypt(bytes);
		}

		/// <summary>
		/// Returns a key for use with an RC encryption method.
		/// </summary>
		/// <returns></returns>
		private static byte[] GetRc2Key()
		{
			// Encrypt and Decrypt must use the same key on both ends; changing it makes previously
			// written messages and files unreadable.
			byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
			return key;
		}

		/// <summary>
		/// Return a key for use with an DES encryption method.
		/// </summary>
		/// <returns></returns>
		private static byte[] GetDesKey()
		{
			// DES requires exactly 8 key bytes.
			byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
			return key;
		}

		/// <summary>
		/// Return an initialization vector for use with a DES encryption method.
		/// </summary>
		/// <returns></returns>
		private static byte[] GetDesIV()
		{
			// DES and RC2 both use 8-byte blocks, so one IV serves both; changing GetRcIV changes
			// both algorithms.
			byte[] key = GetRcIV();
			return key;
		}

		/// <summary>
		/// Return an initialization vector for use with an RC encryption method.
		/// </summary>
		/// <returns></returns>
		private static byte[] GetRcIV()
		{
			byte[] iv = { 63, 225, 27, 39, 3, 48, 51, 12 };
			return iv;
		}
	}

}
