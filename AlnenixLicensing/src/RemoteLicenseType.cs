namespace Alnenix.Licensing
{
    /// <summary>
    ///     The kind of licence the authentication service reports for a license key.
    /// </summary>
    public enum RemoteLicenseType
    {
        Trial,
        Full
    }
}
