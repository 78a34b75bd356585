/*
 * Reads, validates and writes per-application license registrations kept as encrypted strings
 * under a local-machine registry key, binding each one to an identifier computed from this
 * machine's hardware. The identifier is built from WMI queries (processor, motherboard, OS volume,
 * disk, OS serial), a network adapter address and a salt persisted in the registry. Several id
 * versions are kept side by side: new registrations use the SHA-1-based V5 id, while validation
 * accepts any version so older registrations stay valid. Online registration and unregistration go
 * through the SOAP registration service, offline activation reads an encrypted response or
 * certificate file, and every path ends in SaveRegistration, whose stored value
 * GetCurrentRegistration later reads back.
 */
namespace Alnenix.Licensing.Client
{
    using Alnenix.Licensing;
    using Alnenix.Licensing.Admin;
    using Alnenix.Licensing.RegistrationService;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web.Services.Protocols;

    /// <summary>
    ///     Class that allows to register current applications to a licensing server. Registration data is stored in a local registry
    ///     key.
    /// </summary>
    public static class RegistrationManager
    {
        /// <summary>
        ///     Returns an instance of <see cref="Registration" /> stored in the registry for the current application.
        ///     If no registration data is found, it returns registration with status <c>Trial</c>.
        /// </summary>
        /// <param name="appName">The application name</param>
        /// <returns>The <see cref="Registration" /> instance.</returns>
        public static Registration GetCurrentRegistration(string appName)
        {
            // An empty name is rejected before any hardware query or registry access, because the
            // registry path below is built by appending appName.
            if (appName.Length == 0)
            {
                throw new ArgumentException("A non empty application name is required");
            }

            // All id versions are computed on every call so that a registration bound by any older
            // scheme can still be validated. The V4 and V5 ids both read the shared salt; the
            // first of them creates and stores it if it is missing, so both see the same value.
            string machineIdV2 = GetCurrentMachineIdV2();
            string machineIdV3 = GetCurrentMachineIdV3();
            string machineIdV4 = GetCurrentMachineIdV4();
            string machineIdV5 = GetCurrentMachineIdV5();
            // Every fallback registration built below carries the V5 id, the same id that Register
            // sends to the service for new activations.
            string machineId = machineIdV5;
            string machineIdSimple = GetSimpleMachineId();

            // Opened read-only; OpenSubKey returns null when the application has no key yet, which
            // means it has never been saved by SaveRegistration.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Alnenix\" + appName, false);
            if (regKey == null)
            {
                // app not registered: return default registration
                return new Registration(appName, null, machineId, ActivationStatus.Trial, DateTime.Now.AddDays(-1));
            }

            // Because an empty-string default is supplied, a missing Registration value comes back
            // as an empty string and is handled by the length check further down.
            object value = regKey.GetValue("Registration", "");
            regKey.Close();

            if (value == null)
            {
                // no registration data found: return default registration
                return new Registration(appName, null, machineId, ActivationStatus.Trial, DateTime.Now.AddDays(-1));
            }

            // Convert.ToString turns whatever registry value type was stored into text before it
            // is decoded.
            string regString = Convert.ToString(value);
            if (regString.Length == 0)
            {
                // no registration data found: return default registration
                return new Registration(appName, null, machineId, ActivationStatus.Trial, DateTime.Now.AddDays(-1));
            }

            // The string is the encrypted Base64 form written by SaveRegistration through
            // ToEcryptedBase64String.
            Registration regData = Registration.FromEncryptedBase64String(regString);

            // validates the registration data

            bool validMachineId = string.Equals(regData.MachineId, machineIdV2, StringComparison.OrdinalIgnoreCase)
                || string.Equals(regData.MachineId, machineIdV3, StringComparison.OrdinalIgnoreCase)
                || string.Equals(regData.MachineId, machineIdV4, StringComparison.OrdinalIgnoreCase)
                || string.Equals(regData.MachineId, machineIdV5, StringComparison.OrdinalIgnoreCase)
                || string.Equals(regData.MachineId, machineIdSimple, StringComparison.OrdinalIgnoreCase);

            // The stored id is accepted when it equals any of the five ids computed above,
            // ignoring case, and the stored application name must match appName the same way. Any
            // mismatch, such as registration data copied from another machine, yields a fresh
            // Trial registration instead of an exception.
            if (!string.Equals(regData.ApplicationName, appName, StringComparison.OrdinalIgnoreCase) || !validMachineId)
            {
                // invalid data: return default registration
                return new Registration(appName, null, machineId, ActivationStatus.Trial, DateTime.Now.AddDays(-1));
            }

            // Returned as decoded, so the caller sees the stored status, license key and dates,
            // including a Deactivated registration written by Unregister.
            return regData;
        }

        /// <summary>
        ///     Returns the id generated for the current machine.
        /// </summary>
        /// <returns>A <c>string</c> that identifies the machine.</returns>
        public static string GetCurrentMachineId()
        {
            // by default we return last id v5
            return GetCurrentMachineIdV5();
        }

        /// <summary>
        ///     Returns the id used to activate the current application in current machine.
        /// </summary>
        /// <returns>A <c>string</c> that identifies the machine for the specified application.</returns>
        public static string GetCurrentMachineId(string appName)
        {
            // The registration lookup already falls back to a Trial registration carrying the V5
            // id, so regMachineId is never taken from missing data.
            Registration reg = GetCurrentRegistration(appName);
            string regMachineId = reg.MachineId;
            string machineId = GetCurrentMachineId();
            string machineIdV2 = GetCurrentMachineIdV2();
            string machineIdV3 = GetCurrentMachineIdV3();
            string machineIdV4 = GetCurrentMachineIdV4();
            string machineIdV5 = GetCurrentMachineIdV5();

            // Unlike GetCurrentRegistration this uses ordinal, case-sensitive equality, so a
            // stored id only counts when it matches character for character.
            if (regMachineId == machineId
                || regMachineId == machineIdV2
                || regMachineId == machineIdV3
                || regMachineId == machineIdV4
                || regMachineId == machineIdV5)
            {
                // Returning the stored id lets callers address the service with the id the license
                // was actually activated under, even when it was an older version.
                return regMachineId;
            }

            // if not found return machineId V5
            return machineIdV5;
        }

        /// <summary>
        ///     Returns the id v2 generated for the current machine.
        /// </summary>
        /// <returns>A <c>string</c> that identifies the machine.</returns>
        private static string GetCurrentMachineIdV2()
        {
            //// previous version of machine id, in order to maintain compatibility with old registrations.
            return GetWindowsProductId() + "-" + GetHardDriveSerialNo();
        }

        /// <summary>
        ///     Returns the new id v3 generated for the current machine.
        /// </summary>
        /// <returns>A <c>string</c> that identifies the machine.</returns>
        private static string GetCurrentMachineIdV3()
        {
            //// remove HDD
            return GetWindowsProductId() + "-" + GetProcessorId() + "-" + GetMotherboardId();
        }

        /// <summary>
        /// Returns the new id v4 generated for the current machine.
        /// </summary>
        /// <returns>A <c>string</c> that identifies the machine.</returns>
        private static string GetCurrentMachineIdV4()
        {
            // obsolet in favor of V5 that uses a shared salt
            return GetCurrentMachineIdV3() + "-" + GetSalt();
        }

        /// <summary>
        /// Returns the new id v5 generated for the current machine.
        /// </summary>
        /// <returns>A <c>string</c> that identifies the machine.</returns>
        private static string GetCurrentMachineIdV5()
        {
            //// use Alchemi style and remove Windows ProductId
            return GetHash(GetOSVolumeSerialNo() + "-" + GetProcessorId() + "-" + GetMotherboardId() + "-" + GetSalt());
        }

        /// <summary>
        ///     Returns a simple id for the current machine, based only on CPU id. This is  useful for quick debugging or testing
        ///     purpooses.
        /// </summary>
        /// <returns>A <c>string</c> that identifies the machine.</returns>
        public static string GetSimpleMachineId()
        {
            // The suffix keeps this id from colliding with a plain processor id;
            // GetCurrentRegistration and RegisterFromFile accept it as a valid binding.
            return GetProcessorId() + "-SIMPLE-ID";
        }

        /// <summary>
        ///     Gets the unique id of the current processor.
        /// </summary>
        /// <returns>A <c>string</c> containing the processor id.</returns>
        private static string GetProcessorId()
        {
            // An empty result set leaves this empty string, so the method then returns an empty id
            // rather than an error marker.
            string value = "";
            string wmiQuery = "SELECT ProcessorId FROM Win32_Processor";
            try
            {
                var searcher = new ManagementObjectSearcher(wmiQuery);
                var results = searcher.Get();
                foreach (ManagementObject result in results)
                {
                    // Only the first processor is read; on multi-socket machines the remaining
                    // processors are ignored because of the break.
                    value = (string)result["ProcessorId"];
                    break;
                }
                // If ProcessorId was null the Trim call throws, and the catch below turns that
                // into the error marker.
                return value.Trim();
            }
            catch
            {
                // Any WMI or null failure becomes a fixed marker, so machines where the query
                // fails all share the same processor part in their ids.
                return "processor-error";
            }
        }

        /// <summary>
        ///     Gets the unique serial number of the current hard drive.
        /// </summary>
        /// <returns>A <c>string</c> containing the hard drive's serial number.</returns>
        private static string GetHardDriveSerialNo()
        {
            //// IDE/SATA: HDD disks
            //// SCSI(?): CD disks

            // Get the first serial number available
            string value = "none";

            // SerialNumber, PartNumber and SKU are tried in that order on the first physical
            // medium only.
            string wmiQuery = "SELECT SerialNumber, PartNumber, SKU FROM Win32_PhysicalMedia";
            try
            {
                var searcher = new ManagementObjectSearcher(wmiQuery);
                var results = searcher.Get();
                foreach (ManagementObject result in results)
                {
                    // Each property cast yields null when WMI has no value, which moves the lookup
                    // on to the next property.
                    value = (string)result["SerialNumber"];
                    if (value == null)
                    {
                        value = (string)result["PartNumber"];
                    }
                    if (value == null)
                    {
                        value = (string)result["SKU"];
                    }
                    if (value != null)
                    {
                        break;
                    }
                    // When none of the three properties is set the value is reset to the default
                    // marker, and the loop still stops after this first medium.
                    value = "none";
                    break;
                }
            }
            catch
            {
            }

            // Values of four characters or fewer, including the default marker, are treated as
            // unusable and replaced by the MAC address.
            if (value.Length <= 4)
            {
                value = GetMacAddress();
            }

            // Second fallback: a short MAC result or one carrying the MAC error marker is replaced
            // by the Windows product id, so the disk part always ends up with some value.
            if (value.Length <= 4 || value.Contains("error"))
            {
                value = GetWindowsProductId();
            }

            return value.Trim();
        }

        /// <summary>
        ///     Gets the unique serial number of the of the Windows volume where the current operating system is installed.
        /// </summary>
        /// <returns>A <c>string</c> containing the OS volume serial number.</returns>
        private static string GetOSVolumeSerialNo()
        {
            // Stays empty when the query matches no disk, and that empty string then becomes part
            // of the V5 hash input.
            string value = string.Empty;

            try
            {
                // Example: a system directory on drive C gives the root "C:\", and removing the
                // separator leaves "C:", the DeviceID format Win32_LogicalDisk uses.
                string root = Path.GetPathRoot(Environment.SystemDirectory);
                string driveName = root.Replace(Path.DirectorySeparatorChar.ToString(), "");
                string wmiQuery = string.Format("SELECT VolumeSerialNumber, DeviceID FROM Win32_LogicalDisk WHERE DeviceID='{0}'", driveName);

                var searcher = new ManagementObjectSearcher(wmiQuery);
                var results = searcher.Get();
                // The DeviceID filter should match a single logical disk; if several rows came
                // back, the last one read would win.
                foreach (ManagementObject result in results)
                {
                    value = (string)result["VolumeSerialNumber"];
                }
            }
            catch
            {
                value = "OSVolume-SN-Error";
            }

            return value;
        }

        /// <summary>
        ///     Gets the unique mac address of the a network adapter activated in the current machine.
        /// </summary>
        /// <returns>A <c>string</c> containing the network adapter mac address.</returns>
        private static string GetMacAddress()
        {
            // Stays empty when no adapter is up, and the caller's length check then moves on to
            // the product id.
            string sMacAddress = "";

            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        // PhysicalAddress.ToString gives hex digits with no separators, for
                        // example 12 characters for an Ethernet adapter; an adapter without a
                        // hardware address gives an empty string.
                        sMacAddress += adapter.GetPhysicalAddress().ToString();
                        // Only the first adapter reported as up is used, so the result depends on
                        // the order in which the OS enumerates adapters.
                        break;
                    }
                }
            }
            catch
            {
                // The caller checks for the substring "error" in this marker to trigger its
                // product-id fallback.
                sMacAddress = "mac-address-error";
            }

            return sMacAddress;
        }

        /// <summary>
        ///     Gets the installed Windows product id. This is used to generate the machine id.
        /// </summary>
        /// <returns>A <c>string</c> containing the Windows product id.</returns>
        private static string GetWindowsProductId()
        {
            // Get the first serial number available
            string value = "none";
            // Win32_OperatingSystem.SerialNumber is the Windows product id that the V2, V3 and V4
            // ids, and the disk fallback, include.
            string wmiQuery = "SELECT SerialNumber FROM Win32_OperatingSystem";

            try
            {
                var searcher = new ManagementObjectSearcher(wmiQuery);
                var results = searcher.Get();
                foreach (ManagementObject result in results)
                {
                    // A null serial is replaced by the default marker before the loop exits, so
                    // this method never returns null from the WMI path.
                    value = (string)result["SerialNumber"];
                    if (value != null)
                    {
                        break;
                    }
                    value = "none";
                    break;
                }
            }
            catch
            {
                value = "OS-id-error";
            }

            return value;
        }

        /// <summary>
        ///     Gets the motherboard id. This is used to generate the machine id.
        /// </summary>
        /// <returns>A <c>string</c> containing the motherboard id.</returns>
        private static string GetMotherboardId()
        {
            //// in order to use SLMaker, first look for SLSerialNumber
            string slSerialNo = GetSLSerialNumber();
            // A value set in the registry overrides the hardware serial, which makes it possible
            // to force the motherboard part of the V3, V4 and V5 ids on a given machine.
            if (!string.IsNullOrEmpty(slSerialNo))
            {
                //// if exist return SLSerialNumber
                return slSerialNo;
            }

            // Get the first serial number available
            string value = "none";
            // Only the first baseboard row is read; a missing serial falls back to the default
            // marker, and a WMI failure to the error marker.
            string wmiQuery = "SELECT SerialNumber FROM Win32_BaseBoard";

            try
            {
                var searcher = new ManagementObjectSearcher(wmiQuery);
                var results = searcher.Get();
                foreach (ManagementObject result in results)
                {
                    value = (string)result["SerialNumber"];
                    if (value != null)
                    {
                        break;
                    }
                    value = "none";
                    break;
                }
            }
            catch
            {
                value = "motherboard-error";
            }

            return value;
        }

        /// <summary>
        ///     Gets the value currently stored in the registry for the key 'SLSerialNumber'. This value is used to force a specific
        ///     machine id. ex: This could be set using the SLMaker utility.
        /// </summary>
        /// <returns>A <c>string</c> containing the machine id forced.</returns>
        private static string GetSLSerialNumber()
        {
            // The key is opened for writing and created when absent, so even this read needs write
            // access to the local-machine key and has the side effect of creating it.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Alnenix", true);
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.CreateSubKey(@"Software\Alnenix");
            }

            // The empty-string default means an absent SLSerialNumber yields an empty string,
            // which GetMotherboardId treats as "no override".
            string slSerialNumber = (string)regKey.GetValue("SLSerialNumber", "");
            regKey.Close();

            return slSerialNumber;
        }

        /// <summary>
        ///     Gets the salt that is generated the first time the application is executed an stored for future uses. This id is
        ///     shared by all the applications using this mechanism.
        /// </summary>
        /// <returns>A <c>string</c> containing the salt.</returns>
        private static string GetSalt()
        {
            //// The last part of the new key. The first time it is used, it is generated and stored.
            string salt = string.Empty;

            // The salt lives in the key shared by all applications rather than in a
            // per-application key, so every application on the machine sees one salt.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Alnenix", true);
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.CreateSubKey(@"Software\Alnenix");
            }

            //// we use only one salt for all applications from Alnenix
            string saltValue = (string)regKey.GetValue("Salt", "");

            // Created on first use and reused afterwards; deleting this value changes the V4 and
            // V5 ids, so registrations bound to them then only validate through another id
            // version.
            if (saltValue == "")
            {
                salt = GenerateSalt();
                regKey.SetValue("Salt", salt);
            }
            else
            {
                salt = saltValue;
            }

            regKey.Close();

            return salt;
        }

        /// <summary>
        /// Generates the last part of the id.
        /// </summary>
        /// <returns>A <c>string</c> containing the salt.</returns>
        private static string GenerateSalt()
        {
            // The default GUID format is five hyphen-separated groups of 8, 4, 4, 4 and 12 hex
            // digits, so the salt is the last group of 12 lowercase hex digits.
            Guid guid = Guid.NewGuid();
            string guidValue = guid.ToString();
            string[] guidParts = guidValue.Split('-');
            // With the default format there are always five parts; the full GUID string is
            // returned only if the split yields fewer.
            if (guidParts.Length > 4)
            {
                return guidParts[4];
            }

            return guidValue;
        }

        /// <summary>
        /// Produces the V5 id: the SHA-1 digest of the combined hardware string, written as
        /// uppercase hex.
        /// </summary>
        private static string GetHash(string clearValue)
        {
            var sha1Provider = new SHA1CryptoServiceProvider();

            byte[] data;
            byte[] result;

            // ASCII encoding turns any non-ASCII character in the hardware values into a question
            // mark before hashing.
            data = Encoding.ASCII.GetBytes(clearValue);

            result = sha1Provider.ComputeHash(data);

            // The capacity is only an initial size; the builder grows as the hex digits are
            // appended.
            var builder = new StringBuilder(result.Length);

            for (int i = 0; i < result.Length; i++)
            {
                // Each of the 20 SHA-1 bytes becomes two uppercase hex digits, so the result is
                // always 40 characters, for example 0x0A becomes "0A".
                builder.Append(result[i].ToString("X2"));
            }

            return builder.ToString();
        }

        /// <summary>
        ///     Registers the application using the specified license key.
        /// </summary>
        /// <param name="appName">The name of the application to be registered.</param>
        /// <param name="licenseKey">The license key associated to the current application.</param>
        public static void Register(string appName, Guid licenseKey)
        {
            //// if licensingAppName is not specified, we use same application Name
            Register(appName, licenseKey, null);
        }

        /// <summary>
        ///     Registers the application using the specified license key.
        /// </summary>
        /// <param name="appName">The name of the application to be registered.</param>
        /// <param name="licenseKey">The license key associated to the current application.</param>
        /// <param name="licensingAppName">The name to use when registering a shared license.</param>
        public static void Register(string appName, Guid licenseKey, string licensingAppName)
        {
            // Unlike GetCurrentRegistration this overload also rejects a null name, before any
            // network call is made.
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException("A non empty application name argument is required");
            }

            // Allows several applications to activate against one shared license name while each
            // keeps its own registry key under appName.
            if (string.IsNullOrEmpty(licensingAppName))
            {
                licensingAppName = appName;
            }

            // New online activations are always bound to the current V5 id, and the same id is
            // stored in the local registration below.
            string machineId = GetCurrentMachineId();

            //  Activate the application via the Registration Service
            string response = "";

            ActivationRequest activationRequest = new ActivationRequest(licenseKey, machineId, licensingAppName);
            // The request sent to the service is the encrypted Base64 form, never the plain
            // license key.
            string encriptedRequest = activationRequest.ToEcryptedBase64String();

            try
            {
                var regSvc = new RegistrationService();

                //// use any proxy settings found in the app.config
                if (RegistrationAdmin.IsProxyServerInUse(regSvc.Url))
                {
                    // Proxy settings from the application configuration are applied only when
                    // RegistrationAdmin reports that a proxy is in use for the service URL.
                    regSvc.Proxy = RegistrationAdmin.GetProxyInUse(regSvc.Url);
                }

                response = regSvc.Register(encriptedRequest);
            }
            catch (SoapException ex)
            {
                string msg = "Unable to register. " + ex.Message;
                var regEx = new RegistrationException(msg, ex);
                // Only SOAP faults are wrapped into RegistrationException; other failures, such as
                // network errors, propagate unchanged, and in either case nothing is saved
                // locally.
                throw regEx;
            }

            // The decoded response supplies only the organization name; status, key and machine id
            // come from the request values.
            ActivationResponse activation = ActivationResponse.FromEncryptedBase64String(response);

            // The registration is saved as Active with a date 30 days ahead, under appName rather
            // than licensingAppName.
            var reg = new Registration(appName, licenseKey, machineId, ActivationStatus.Active, DateTime.Now.AddDays(30), activation.OrganizationName);

            SaveRegistration(appName, reg);
        }

        /// <summary>
        ///     Registers the application using an activation response that has been stored in a file. This allows to activate a
        ///     registration in an off-line mode.
        /// </summary>
        /// <param name="appName">The name of the application to be registered.</param>
        /// <param name="fileName">The full path to an activation response file.</param>
        public static void RegisterFromFile(string appName, string fileName)
        {
            // The name check comes before the file check, so an empty name fails even when the
            // file exists.
            if (appName.Length == 0)
            {
                throw new ArgumentException("A non empty application name argument is required");
            }

            if (!File.Exists(fileName))
            {
                throw new ArgumentException(string.Format("File {0} does not exist", fileName));
            }

            string activationStr;
            // The whole file is read as ASCII text, the encrypted Base64 response produced for
            // offline activation.
            using (var reader = new StreamReader(fileName, Encoding.ASCII, false))
            {
                activationStr = reader.ReadToEnd();
                reader.Close();
            }

            ActivationResponse activation = ActivationResponse.FromEncryptedBase64String(activationStr);

            // GetCurrentMachineId returns the V5 id, so all five versions are computed here as in
            // GetCurrentRegistration.
            string machineIdV5 = GetCurrentMachineId();
            string machineIdV2 = GetCurrentMachineIdV2();
            string machineIdV3 = GetCurrentMachineIdV3();
            string machineIdV4 = GetCurrentMachineIdV4();
            string machineIdSimple = GetSimpleMachineId();

            bool validMachineId = string.Equals(activation.MachineId, machineIdV5, StringComparison.OrdinalIgnoreCase)
                                  || string.Equals(activation.MachineId, machineIdV2, StringComparison.OrdinalIgnoreCase)
                                  || string.Equals(activation.MachineId, machineIdV3, StringComparison.OrdinalIgnoreCase)
                                  || string.Equals(activation.MachineId, machineIdV4, StringComparison.OrdinalIgnoreCase)
                                  || string.Equals(activation.MachineId, machineIdSimple, StringComparison.OrdinalIgnoreCase);

            // A response issued for another machine is rejected before anything is written to the
            // registry.
            if (!validMachineId)
            {
                throw new RegistrationException("Registration file was prepared for a different machine.", "MachineId");
            }

            // The machine id stored is the one from the response file, not the current V5 id, so
            // it validates later through whichever version matched here.
            var reg = new Registration(appName, activation.LicenseKey, activation.MachineId, ActivationStatus.Active, DateTime.Now.AddDays(30), activation.OrganizationName);

            SaveRegistration(appName, reg);
        }

        /// <summary>
        /// Every registration path ends here; the value written is exactly what
        /// GetCurrentRegistration reads back and decodes.
        /// </summary>
        private static void SaveRegistration(string appName, Registration reg)
        {
            // Stamps the creation time only when reg has none, so a creation time already carried
            // by reg is preserved.
            if (!reg.Created.HasValue)
            {
                reg.Created = DateTime.Now;
            }

            //// Save the registration information
            string serializedReg = reg.ToEcryptedBase64String();

            // CreateSubKey opens the per-application key or creates it if missing, and any
            // previous Registration value is overwritten.
            RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"Software\Alnenix\" + appName);
            try
            {
                // Written explicitly as a string value so GetCurrentRegistration can read it back
                // as text.
                regKey.SetValue("Registration", serializedReg, RegistryValueKind.String);
            }
            finally
            {
                if (regKey != null)
                {
                    ((IDisposable)regKey).Dispose();
                }
            }
        }

        /// <summary>
        ///     Registers the application as a trial version.
        /// </summary>
        /// <param name="appName">The name of the application to be registered.</param>
        public static void RegisterTrial(string appName)
        {
            // RegistrationAdmin builds the trial registration; this method only persists it under
            // appName.
            Registration reg = RegistrationAdmin.CreateTrial(appName);
            //// Save the registration information
            SaveRegistration(appName, reg);
        }

        /// <summary>
        /// Registers an application as a trial version using a trial request file.
        /// </summary>
        /// <param name="appName">The name of the application to be registered.</param>
        /// <param name="fileName">The full path to a trial request file.</param>
        public static void RegisterTrialFromFile(string appName, string fileName)
        {
            // The trial request file is parsed and checked by RegistrationAdmin; this method only
            // saves the result.
            Registration reg = RegistrationAdmin.CreateTrialFromFile(appName, fileName);
            SaveRegistration(appName, reg);
        }

        /// <summary>
        ///     Unregisters the application.
        /// </summary>
        /// <param name="appName">The name of the application to be unregistered.</param>
        public static void Unregister(string appName)
        {
            // Rejects an empty name before the registry lookup, just as the registration methods
            // do.
            if (appName.Length == 0)
            {
                throw new ArgumentException("A non empty application name argument is required");
            }

            Registration currReg = GetCurrentRegistration(appName);
            // A trial or fallback registration cannot be unregistered, so nothing is sent to the
            // service in that case.
            if (!currReg.IsRegistered())
            {
                throw new ArgumentException(string.Format("Application {0} is not registered", appName));
            }

            // The license key from the stored registration is sent to the service, not one
            // supplied by the caller.
            Guid licenseKey = currReg.LicenseKey.Value;

            //  Unregister the application via the Registration Service

            //// send registered machine id
            var request = new ActivationRequest(licenseKey, currReg.MachineId);
            // The stored machine id, not the current V5 id, goes into the request so the service
            // releases the exact binding it recorded.
            string encriptedRequest = request.ToEcryptedBase64String();

            try
            {
                var regSvc = new RegistrationService();

                //// use any proxy settings found in the app.config
                if (RegistrationAdmin.IsProxyServerInUse(regSvc.Url))
                {
                    regSvc.Proxy = RegistrationAdmin.GetProxyInUse(regSvc.Url);
                }

                // The service is contacted before anything changes locally, so if the SOAP call
                // fails the stored registration is left intact.
                regSvc.Unregister(encriptedRequest);
            }
            catch (SoapException ex)
            {
                string msg = "Unable to register. " + ex.Message;
                var regEx = new RegistrationException(msg, ex);
                // Wrapped the same way as in Register, so callers handle one exception type for
                // service faults.
                throw regEx;
            }

            //// create a deactivated registration for the current machine
            var reg2 = new Registration(appName, licenseKey, currReg.MachineId, ActivationStatus.Deactivated, DateTime.Now.AddDays(-1));

            // Saving a Deactivated registration, rather than deleting the key, keeps the license
            // key and machine id on record with a date one day in the past.
            SaveRegistration(appName, reg2);
        }

        /// <summary>
        ///     Registers the application using an activation certificate that has been stored in a file. This allows to activate a
        ///     registration in an off-line mode if password is correct.
        /// </summary>
        /// <param name="appName">The name of the application to be registered.</param>
        /// <param name="licenseKey">The license key associated to the current application.</param>
        /// <param name="fileName">The full path to an activation certificate.</param>
        /// <param name="clearPassword">The non encrypted password required to get validate the activation certificate file.</param>
        public static void RegisterFromCertificateFile(string appName, Guid licenseKey, string fileName, string clearPassword)
        {
            // Both appName and fileName are checked for null or empty before the file system is
            // touched.
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException("A non empty application name argument is required");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name is required", "fileName");
            }

            if (!File.Exists(fileName))
            {
                throw new ArgumentException(string.Format("File {0} does not exist", fileName));
            }

            string certStr = string.Empty;
            using (var reader = new StreamReader(fileName, Encoding.ASCII, false))
            {
                certStr = reader.ReadToEnd();
                reader.Close();
            }

            // An empty file is rejected before decoding so the decryption step never receives an
            // empty string.
            if (string.IsNullOrEmpty(certStr))
            {
                throw new ArgumentException("Invalid file format");
            }

            // The certificate carries its own password hash, expiry date, license key, application
            // name and trial flag, which are checked next in that order.
            ActivationCertificate cert = ActivationCertificate.FromEncryptedBase64String(certStr);

            //// verify password
            string passHash = CryptoUtils.GetMd5Hash(clearPassword);
            // Only the MD5 hash of the supplied password is compared, ignoring case, so a hex-case
            // difference between the two hashes does not matter.
            if (string.Compare(passHash, cert.PasswordHash, true) != 0)
            {
                throw new RegistrationException("Invalid password");
            }

            //// verify file expiration
            if (cert.Expires < DateTime.Now)
            {
                // Expiry is checked against local time; a certificate dated exactly now is still
                // accepted because only an earlier date fails.
                throw new RegistrationException("Certificate expired");
            }

            //// verify license key
            if (cert.LicenseKey.CompareTo(licenseKey) != 0)
            {
                // The license key passed in must equal the certificate's key exactly, which ties
                // the certificate to one license.
                throw new RegistrationException("Certificate mismatch. Invalid license key");
            }

            //// verify application name
            if (string.Compare(cert.ApplicationName, appName, true) != 0)
            {
                // The application name comparison ignores case, matching how
                // GetCurrentRegistration compares names.
                throw new RegistrationException("Certificate mismatch. Invalid application");
            }

            // No machine id is read from the certificate; the registration is bound to the current
            // V5 id of whichever machine imports it.
            string machineId = GetCurrentMachineId();

            Registration reg;
            // Trial certificates keep the certificate's own expiry date, while full certificates
            // get a date 90 days from now.
            if (cert.Trial)
            {
                //// create a trial offline registration
                reg = new Registration(cert.ApplicationName, licenseKey, machineId, ActivationStatus.TrialOffline, cert.Expires, cert.OrganizationName);
            }
            else
            {
                //// creates an activated offline registration valid for three months
                reg = new Registration(cert.ApplicationName, licenseKey, machineId, ActivationStatus.ActiveOffline, DateTime.Now.AddDays(90), cert.OrganizationName);
            }

            // Saved under appName, while the registration itself carries the certificate's
            // application name, which equals appName ignoring case after the check above.
            SaveRegistration(appName, reg);
        }
    }
}
