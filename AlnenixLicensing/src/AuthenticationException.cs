namespace Alnenix.Licensing
{
    using System;

    /// <summary>
    ///     Raised when the authentication service refuses an authentication request.
    /// </summary>
    [Serializable]
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
