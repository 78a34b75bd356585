namespace Alnenix.Licensing
{
    using System;

    /// <summary>
    ///     Represents a trial request message sent to the trial service.
    /// </summary>
    [Serializable]
    public class TrialRequest : LicensingMessage<TrialRequest>
    {
        /// <summary>
        /// Only this constructor sets Id explicitly; the two-argument one leaves Id untouched.
        /// </summary>
        public TrialRequest()
        {
            Id = Guid.Empty;
        }

        public TrialRequest(string appName, string machineId)
        {
            ApplicationName = appName;
            MachineId = machineId;
        }
    }
}
