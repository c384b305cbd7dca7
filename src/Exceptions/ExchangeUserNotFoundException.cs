/*
 * Declares the application's exception types. ExchangeUserNotFoundException derives from
 * CalendarAccessException, so a handler for the broader calendar error also catches a failed user
 * lookup.
 */
using System;
using ExchangeCloudConnector.Helpers;

namespace ExchangeCloudConnector.Exceptions
{
    public class ExchangeUserNotFoundException : CalendarAccessException
    {
        public ExchangeUserNotFoundException(string message) : base(message) { }
        public ExchangeUserNotFoundException(string message, Exception cause) : base(message, cause) { }
    }

    public class CalendarAccessException : ApplicationException
    {
        public CalendarAccessException(string message) : base(message) { }
        public CalendarAccessException(string message, Exception cause) : base(message, cause) { }
    }

    public class EncryptionException : ApplicationException
    {
        public EncryptionException(string message) : base(message) { }
        public EncryptionException(string message, Exception cause) : base(message, cause) { }
    }

    public class LicenseKeyException : ApplicationException
    {
        /// <summary>
        /// The validation outcome is the only detail carried, because no message constructor is
        /// declared.
        /// </summary>
        public LicenseKeyValidation Type { get; set; }
    }
}
