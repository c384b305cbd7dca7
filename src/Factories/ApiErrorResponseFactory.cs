/*
 * Turns API failures into ErrorResult objects that callers return to clients. Each result carries
 * an ApiStatusCode, usually a RoomBookingError, and a DebugInfo whose fields are either fixed text
 * or taken from the failing request. BuildExceptionResponse maps a caught exception onto one of
 * these shapes by checking its type, and it shares the private BuildDebugInfo helper with the
 * conflict, calendar and date results. That helper fills Command only from a route keyed on
 * "command". The license builder accepts only failing validation states and throws on any other.
 */
using System;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Helpers;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Factories
{
    public class ApiErrorResponseFactory
    {
        /// <summary>
        /// BuildExceptionResponse compares a ServiceResponseException's ErrorCode against this
        /// value, and a match gives the same FailedToOpenCalendar result as a
        /// CalendarAccessException.
        /// </summary>
        private const ServiceError CalendarAccessErrorCode = (ServiceError)304;

        /// <summary>
        /// Carries no BookingError, only the UnknownError code and a fixed description.
        /// </summary>
        public virtual ErrorResult BuildUnknownErrorResponse()
        {
            return new ErrorResult
            {
                ResultCode = ApiStatusCode.UnknownError,
                DebugInfo = new DebugInfo
                {
                    Desc = "An unexpected and unknown error occured"
                }
            };
        }

        public virtual ErrorResult BuildCommandNotFoundErrorResponse()
        {
            return new ErrorResult
                {
                    ResultCode = ApiStatusCode.ApplicationError,
                    BookingError = RoomBookingError.CommandNotFound,
                    DebugInfo = new DebugInfo
                        {
                            Desc = "Command Not Found"
                        }
                };
        }

        /// <summary>
        /// The three strings are copied into DebugInfo unchanged, and null values are passed
        /// through as null.
        /// </summary>
        public virtual ErrorResult BuildMissingParamResponse(string command, string method, string information)
        {
            return new ErrorResult
            {
                ResultCode = ApiStatusCode.ApplicationError, 
                BookingError = RoomBookingError.MissingParameter,
                DebugInfo = new DebugInfo
                {
                    Command = command,
                    Method = method,
                    Info = information,
                    Desc = "Missing Parameter(s)"
                }
            };
        }

        /// <summary>
        /// The checks run in a fixed order: a date-format failure first, then a service error with
        /// the calendar code, then a calendar access failure. Anything else, including a
        /// ServiceResponseException with a different ErrorCode, falls through to an UnknownError
        /// result whose debug text is the exception message.
        /// </summary>
        public virtual ErrorResult BuildExceptionResponse(Exception exception, UrlParameterRoute route, string action)
        {

            // This is an exact type comparison, so a subclass of DateFormatException skips this
            // branch, while the later IsInstanceOfType checks do match subclasses.
            if (exception.GetType() == typeof(DateFormatException))
            {
                return DateErrorResult(exception, route, action);
            }

            if (typeof (ServiceResponseException).IsInstanceOfType(exception))
            {
                var responseException = (ServiceResponseException) exception;
                if (responseException.ErrorCode == CalendarAccessErrorCode)
                {
                    return CalendarErrorResult(exception, route, action);
                }
            }

            if (typeof (CalendarAccessException).IsInstanceOfType(exception))
            {
                return CalendarErrorResult(exception, route, action);
            }

            return new ErrorResult
            {
                ResultCode = ApiStatusCode.UnknownError,
                DebugInfo = BuildDebugInfo(exception, action, route)
            };
        }

        /// <summary>
        /// With no exception and no route, BuildDebugInfo leaves Desc and Command null, so only
        /// Method identifies the failing call.
        /// </summary>
        public virtual ErrorResult BuildBookingConflictResult(string method)
        {
            return new ErrorResult
                {
                    ResultCode = ApiStatusCode.ApplicationError, 
                    BookingError = RoomBookingError.Conflict, 
                    DebugInfo = BuildDebugInfo(null, method, null)
                };
        }

        private ErrorResult CalendarErrorResult(Exception exception, UrlParameterRoute route, string action)
        {
            return new ErrorResult
            {
                ResultCode = ApiStatusCode.ApplicationError, 
                BookingError = RoomBookingError.FailedToOpenCalendar,
                DebugInfo = BuildDebugInfo(exception, action, route)
            };
        }

        /// <summary>
        /// Command is set only when the matched route is keyed on "command" and holds that route's
        /// configured value. For the catch-all route registered with "*", Command is therefore "*",
        /// not the value the client sent.
        /// </summary>
        private static DebugInfo BuildDebugInfo(Exception exception, string action, UrlParameterRoute route)
        {
            return new DebugInfo
                {
                    Command = route != null && route.UrlKey == "command" ? route.UrlValue : null,
                    Method = action,
                    Desc = exception == null ? null : exception.Message
                };
        }

        private ErrorResult DateErrorResult(Exception exception, UrlParameterRoute route, string method)
        {
            return new ErrorResult
                {
                    ResultCode = ApiStatusCode.ApplicationError,
                    BookingError = RoomBookingError.IncorrectDate,
                    DebugInfo = BuildDebugInfo(exception, method, route)
                };
        }

        public virtual ErrorResult BuildUnknownBookingResponse(string bookingId)
        {
            return new ErrorResult
                {
                    ResultCode = ApiStatusCode.ApplicationError,
                    BookingError = RoomBookingError.UnknownBooking,
                    DebugInfo = new DebugInfo
                        {
                            Desc = "Booking was not found with ID: " + bookingId
                        }
                };
        }

        /// <summary>
        /// Only Invalid and DemoExpired produce a result. Valid, ValidDemo or any other value
        /// throws ArgumentOutOfRangeException, so callers must first confirm that validation
        /// failed, as RequireValidLicenseAttribute does.
        /// </summary>
        public virtual ErrorResult BuildLicenseErrorResult(LicenseKeyValidation invalid)
        {
            switch(invalid)
            {
                case LicenseKeyValidation.Invalid:
                    return new ErrorResult
                    {
                        ResultCode = ApiStatusCode.ApplicationError,
                        DebugInfo = new DebugInfo
                        {
                            Desc = "RoomWizard Synchronization Software's license key entered in configuration file is invalid",
                            Info = "License Key Invalid"
                        }
                    };
                case LicenseKeyValidation.DemoExpired:
                    return new ErrorResult
                    {
                        ResultCode = ApiStatusCode.ApplicationError,
                        DebugInfo = new DebugInfo
                        {
                            Desc = "The demo period has expired. Please go to http://store.fenvalor.com to purchase a license key.",
                            Info = "Demo Expired"
                        }

                    };
                default: 
                    throw new ArgumentOutOfRangeException("invalid");
            }
        }
    }
}
