namespace Alnenix.Licensing
{
    using System;

    /// <summary>
    ///     Raised when a registration, trial or activation is refused.
    /// </summary>
    [Serializable]
    public class RegistrationException : Exception
    {
        public RegistrationException(string message)
            : base(message)
        { }

        public RegistrationException(string message, string field)
            : base(message)
        { }

        public RegistrationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
