using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace Alnenix.Licensing
{
    public abstract class Encryptable<T>
    {
        /// <summary>
        /// returns an xml representation of the Certificate
        /// Properties marked with XmlElement attributes will be included
        /// in the returned string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            XmlSerializer xs = new XmlSerializer(this.GetType());
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            xs.Serialize(sw, this);
            return sb.ToString();
        }

        /// <summary>
        /// Returns an encrypted Base64 string representation of this instance.
        /// </summary>
        /// <returns></returns>
        public string ToEcryptedBase64String()
        {
            string str = this.ToString();
            return Encryption.EncryptBase64(str);
        }

        /// <summary>
        /// returns a T object from an xml representation
        /// </summary>
        /// <param name="regString"></param>
        /// <returns></returns>
        public static T FromString(string regString)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            StringReader sr = new StringReader(regString);
            T request = (T)xs.Deserialize(sr);
            return request;
        }

        /// <summary>
        /// Returns a new T instance from the supplied encrypted Base 64 string.
        /// </summary>
        /// <param name="serilizedBase64String"></param>
        /// <returns></returns>
        public static T FromEncryptedBase64String(string serilizedBase64String)
        {
            string str = Encryption.DecryptBase64(serilizedBase64String);
            return Encryptable<T>.FromString(str);
        }
    }

    /// <summary>
    /// Certificate is the wrapper class used serialize registration information to a .reg
    /// file. The file is then sent back to the client and deserialized as a new instance.
    /// Registration can be deserialized from a .reg file or from a serialized xml string.
    /// </summary>
    [Serializable]
    public class ActivationCertificate : Encryptable<ActivationCertificate>
    {
        #region private fields
        private Guid _LicenseKey;
        private DateTime _Expires;
        private DateTime _Activated;
        private string _ApplicationName;
        private string _OrganizationName;
        private string _Department;
        private string _Location;
        private short _AllowedInstallations;
        private string _PasswordHash;
        private bool _Trial;
        #endregion

        #region default constructor
        public ActivationCertificate()
        { }
        #endregion

        #region custom constructors
        /// <summary>
        /// constructor accepting values for the Activation Certificate fields.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="licenseKey"></param>
        /// <param name="activated"></param>
        /// <param name="expires"></param>
        /// <param name="organizationName"></param>
        /// <param name="department"></param>
        /// <param name="allowedInstallations"></param>
        /// <param name="passwordHash"></param>
        /// <param name="trial"></param>
        public ActivationCertificate(string applicationName, Guid licenseKey, DateTime activated, DateTime expires,
                                string organizationName, string department, short allowedInstallations, string passwordHash, bool trial)
        {
            this._ApplicationName = applicationName;
            this._LicenseKey = licenseKey;
            this._Activated = activated;
            this._Expires = expires;
            this._OrganizationName = organizationName;
            this._Department = department;
            this._AllowedInstallations = allowedInstallations;
            this._PasswordHash = passwordHash;
            this._Trial = trial;
        }
        /// <summary>
        /// constructor accepting values for the Activation Certificate fields.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="licenseKey"></param>
        /// <param name="activated"></param>
        /// <param name="expires"></param>
        /// <param name="organizationName"></param>
        /// <param name="department"></param>
        /// <param name="allowedInstallations"></param>
        /// <param name="passwordHash"></param>
        public ActivationCertificate(string applicationName, Guid licenseKey, DateTime activated, DateTime expires,
                                string organizationName, string department, short allowedInstallations, string passwordHash)
            : this(applicationName, licenseKey, activated, expires, organizationName, department, allowedInstallations, passwordHash, false)
        {
        }
        #endregion

        #region public properties
        [System.Xml.Serialization.XmlElement]
        public Guid LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }
        [System.Xml.Serialization.XmlElement]
        public DateTime Expires
        {
            get { return _Expires; }
            set { _Expires = value; }
        }
        [System.Xml.Serialization.XmlElement]
        public DateTime Activated
        {
            get { return _Activated; }
            set { _Activated = value; }
        }
        [System.Xml.Serialization.XmlElement]
        public String ApplicationName
        {
            get { return _ApplicationName; }
            set { _ApplicationName = value; }
        }
        [System.Xml.Serialization.XmlElement]
        public String OrganizationName
        {
            get { return _OrganizationName; }
            set { _OrganizationName = value; }
        }
        [System.Xml.Serialization.XmlElement]
        public String Department
        {
            get { return _Department; }
            set { _Department = value; }
        }
        [System.Xml.Serialization.XmlElement]
        public String Location
        {
            get { return _Location; }
            set { _Location = value; }
        }
        [System.Xml.Serialization.XmlElement]
        public Int16 AllowedInstallations
        {
            get { return _AllowedInstallations; }
            set { _AllowedInstallations = value; }
        }
        [System.Xml.Serialization.XmlElement]
        public String PasswordHash
        {
            get { return _PasswordHash; }
            set { _PasswordHash = value; }
        }
        [System.Xml.Serialization.XmlElement]
        public bool Trial
        {
            get { return _Trial; }
            set { _Trial = value; }
        }
        #endregion
    }

    public class AuthenticationRequest : Encryptable<AuthenticationRequest>
    {
        public string MachineID;
        public Guid LicenseKey;
        public string UserName;

        public AuthenticationRequest()
        {
        }
        public AuthenticationRequest(Guid licenseKey, string machineID)
        {
            this.MachineID = machineID;
            this.LicenseKey = licenseKey;
        }
        public AuthenticationRequest(Guid licenseKey, string machineID, string userName)
        {
            this.MachineID = machineID;
            this.LicenseKey = licenseKey;
            this.UserName = userName;
        }
    }

    public class AuthenticationResponse : Encryptable<AuthenticationResponse>
    {
        public string SessionToken;
        public DateTime Expires;
        public RemoteLicenseType LicenseType;

        public AuthenticationResponse(string sessionToken, RemoteLicenseType licenseType, DateTime expires)
        {
            this.SessionToken = sessionToken;
            this.LicenseType = licenseType;
            this.Expires = expires;
        }
        public AuthenticationResponse()
        {
        }
    }

    public static class AuthenticationManager
    {
        public static AuthenticationResponse Authenticate(Guid licenseKey, string machineID, string userName)
        {
            AuthenticationRequest request = new AuthenticationRequest(licenseKey, machineID, userName);
            AuthenticationResponse response = null;
            string requestEncryptedString = request.ToEcryptedBase64String();
            try
            {
                AuthenticationService.AuthenticationServiceSoapClient svc = GetAuthSvcSoapClient();
                string responseEncryptedString = svc.Authenticate(requestEncryptedString);
                response = AuthenticationResponse.FromEncryptedBase64String(responseEncryptedString);
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                string desc = "Unable to authenticate. "+ex.Message;
                AuthenticationException exception = new AuthenticationException(desc, ex);
                throw exception;
            }
            return response;
        }

        public static string RenewToken(string token)
        {
            return string.Empty;
        }

        private static AuthenticationService.AuthenticationServiceSoapClient GetAuthSvcSoapClient()
        {
            AuthenticationService.AuthenticationServiceSoapClient webServiceClient = null;
            string endpointName = "AuthenticationServiceEndPoint";
            if (Alnenix.Utilities.ConfigurationUtils.ConfigDefinesEndPoint(endpointName))
            {
                webServiceClient = new AuthenticationService.AuthenticationServiceSoapClient(endpointName);
            }
            else
            {
                System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding();
                System.ServiceModel.EndpointAddress endptAddress = new System.ServiceModel.EndpointAddress("http://www.licensing-service.example/services/v2/licensing/AuthenticationService.asmx");
                webServiceClient = new AuthenticationService.AuthenticationServiceSoapClient(binding, endptAddress);
            }

            Alnenix.Utilities.NetworkUtils.VerifyProxySetting(webServiceClient.Endpoint);
            return webServiceClient;
        }
    }
}
