namespace Alnenix.Licensing.Client
{
    using System;

    /// <summary>
    ///     Represents a registration instance, that is, registration data for an application on the current computer.
    /// </summary>
    [Serializable]
    public class Registration : Encryptable<Registration>
    {
        private string _MachineId;
        private DateTime _Expires;
        private ActivationStatus _Status;
        private Guid? _LicenseKey = null;
        private string _ApplicationName;
        private string _OrganizationName;
        private DateTime? _Created;

        /// <summary>
        /// Organization defaults to an empty string and the creation date to null.
        /// </summary>
        public Registration(string applicationName, Guid? licenseKey, string machineId, ActivationStatus status, DateTime expires)
          : this(applicationName, licenseKey, machineId, status, expires, "", null)
        { }

        public Registration(string applicationName, Guid? licenseKey, string machineId, ActivationStatus status, DateTime expires, string organizationName)
          : this(applicationName, licenseKey, machineId, status, expires, organizationName, null)
        { }

        /// <summary>
        /// Values are stored as given, with no checks.
        /// </summary>
        public Registration(string applicationName, Guid? licenseKey, string machineId, ActivationStatus status, DateTime expires, string organizationName, DateTime? created)
        {
            _LicenseKey    = licenseKey;
            _MachineId     = machineId;
            _Expires       = expires;
            _Status        = status;
            _ApplicationName = applicationName;
            _OrganizationName = organizationName;
            _Created       = created;
        }

        /// <summary>
        /// The parameterless constructor serves XML deserialization. Fields stay at their defaults:
        /// no license key, Expires at DateTime.MinValue.
        /// </summary>
        public Registration()
        { }

        /// <summary>
        ///     Gets or set the license key.
        /// </summary>
        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public Guid? LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }
        
        /// <summary>
        ///     Gets or set the unique hash representing the current machine.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public string MachineId
        {
            get { return _MachineId; }
            set { _MachineId = value; }
        }

        /// <summary>
        ///     Gets or sets the expiration date.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public DateTime Expires
        {
            get { return _Expires; }
            set { _Expires = value; }
        }

        /// <summary>
        ///     Gets or sets the current status of the registration on the current machine.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public ActivationStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        /// <summary>
        ///     Gets or sets the name of the registered application.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public string ApplicationName
        {
            get { return _ApplicationName; }
            set { _ApplicationName = value; }
        }

        /// <summary>
        ///     Gets or sets the entity that has acquired the license.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public string OrganizationName
        {
            get {
                // A null organization reads as an empty string, so callers never see null here.
                if (_OrganizationName != null)
                {
                    return _OrganizationName;
                }

                return "";
            }
            set { _OrganizationName = value; }
        }

        /// <summary>
        ///     Gets or sets the creation date
        /// </summary>
        public DateTime? Created
        {
            get { return _Created; }
            set { _Created = value; }
        }

        /// <summary>
        ///     Tells whether this application is registered on current machine.
        /// </summary>
        /// <returns><c>true</c> if registered on current machine, <c>false</c> otherwise.</returns>
        public bool IsRegistered()
        {
            // Both conditions are needed. An active or offline-active status without a license key
            // does not count as registered.
            return _LicenseKey.HasValue && (_Status == ActivationStatus.Active || _Status == ActivationStatus.ActiveOffline);
        }

        /// <summary>
        ///     Tells whether this application is in its first trial period on current machine.
        /// </summary>
        /// <returns><c>true</c> if in trial first period, <c>false</c> otherwise.</returns>
        public bool IsTrialPeriod()
        {
            // By operator precedence, the missing-key condition applies only to Trial.
            // TrialOffline qualifies even when a license key is present.
            if ((!LicenseKey.HasValue && Status == ActivationStatus.Trial) || Status == ActivationStatus.TrialOffline)
            {
                // The comparison uses local time and is strict, so the trial has already ended at
                // the exact Expires instant.
                if (Expires > DateTime.Now)
                {
                    if (Created.HasValue)
                    {
                        // A creation date in the future (for example, after a clock change) makes
                        // this false. A missing creation date does not block the trial.
                        return (Created < DateTime.Now);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
         
            return false;
        }
    }
}
