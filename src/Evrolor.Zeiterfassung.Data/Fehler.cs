/*
 * Defines the exceptions thrown for failed logins and for bookings that the current stamp state
 * does not allow. It also defines the error code and the message-and-details payload that is
 * returned to service callers.
 */
using System;

namespace Evrolor.Zeiterfassung.Data.Exceptions
{
    public class UnknownUserException : Exception
    {
        public UnknownUserException(string message) : base(message) { }
    }

    public class WrongPasswordException : Exception
    {
        public WrongPasswordException(string message) : base(message) { }
    }

    public class WrongISOCardException : Exception
    {
        public WrongISOCardException(string message) : base(message) { }
    }

    /// <summary>
    /// Die Buchung ist im aktuellen Stempelstatus nicht erlaubt
    /// </summary>
    public class TimeTrackingStateException : Exception
    {
        public TimeTrackingStateException(string message) : base(message) { }
    }
}

namespace Evrolor.Zeiterfassung.Data.ServiceErrors
{
    /// <summary>
    /// There is one code for each login exception above. None and UnknownError have no matching
    /// exception, and neither does TimeTrackingStateException. Values are numbered by position, so
    /// inserting a member changes the number of every member after it.
    /// </summary>
    public enum ErrorCodes
    {
        None,
        UnknownUser,
        WrongPassword,
        UnknownError,
        WrongISOCard
    }

    /// <summary>
    /// Used as the detail of a web fault; its properties are serialized as the response body.
    /// </summary>
    public class ErrorData
    {
        public ErrorData(ErrorCodes code, string message, string details)
        {
            Code = code;
            Message = message;
            Details = details;
        }

        public ErrorCodes Code { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
    }
}
