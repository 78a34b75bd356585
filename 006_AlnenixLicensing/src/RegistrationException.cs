namespace Alnenix.Licensing
{
    using System;

    /// <summary>
    ///     Raised when a registration, trial or activation is refused.
    /// </summary>
    [Serializable]
    public class RegistrationException : Exception
    {
        private string _Field;

        public RegistrationException(string message)
            : base(message)
        { }

        public RegistrationException(string message, string field)
            : base(message)
        {
            _Field = field;
        }

        public RegistrationException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        ///     Gets the name of the field that failed the check, if any.
        /// </summary>
        public string Field
        {
            get { return _Field; }
        }
    }
}
