/*
 * Carries the trial service's reply, holding the TrialRequest it answers and the trial expiry time
 * alongside what LicensingMessage supplies. The parameterless constructor sets Id to Guid.Empty,
 * while the request-taking one leaves Id untouched.
 */
namespace Alnenix.Licensing
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    /// <summary>
    ///     Represents a trial response message sent from the trial service.
    /// </summary>
    public class TrialResponse : LicensingMessage<TrialResponse>
    {
        private TrialRequest _Request;
        private DateTime _Expires;

        public TrialResponse()
        {
            Id = Guid.Empty;
        }

        /// <summary>
        /// Keeps the given request as it is, with no null check.
        /// </summary>
        public TrialResponse(TrialRequest request)
        {
            _Request = request;
        }

        public TrialRequest TrialRequest
        {
            get { return _Request; }
            set { _Request = value; }
        }

        /// <summary>
        /// Until set, TrialExpires holds default(DateTime), which is DateTime.MinValue.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public DateTime TrialExpires
        {
            get { return _Expires; }
            set { _Expires = value; }
        }
    }
}
