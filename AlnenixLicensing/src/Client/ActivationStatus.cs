namespace Alnenix.Licensing.Client
{
    /// <summary>
    ///     The state of an application's registration on the current machine.
    /// </summary>
    public enum ActivationStatus
    {
        Trial,
        TrialOffline,
        Active,
        ActiveOffline,
        Deactivated,
        BlockedLicenseType
    }
}
