/*
 * Thin wrapper over an NLog logger that adds a Windows Event Log error writer and a per-field
 * debug dump of appointments. Its members are virtual, so callers can substitute it.
 */
using System;
using System.Linq;
using System.Diagnostics;
using ExchangeCloudConnector.Models;
using NLog;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    public class LoggerWrapper
    {
        private readonly Logger logger;

        public LoggerWrapper(Logger logger)
        {
            this.logger = logger;
        }

        public LoggerWrapper()
        {
        }

        public virtual void Error(string message, Exception exception)
        {
            logger.Error(exception, message);
        }

        public virtual void ErrorToEventLog(string message)
        {
            // Writes under a fixed event source name. The added text points readers to the on-disk
            // application logs for detail.
            EventLog.WriteEntry("RoomWizard Exchange Connector",
                                message + " (more information may be available on disk in the application logs)",
                                EventLogEntryType.Error);
        }

        public virtual void Info(string message)
        {
            logger.Info(message);
        }

        /// <summary>
        /// A null wrapper is logged and ignored. A property getter that throws is caught by the
        /// outer handler, which stops the remaining fields and attendees from being logged.
        /// </summary>
        public virtual void DebugBooking(AppointmentWrapper b)
        {

            if (b == null)
            {
                logger.Debug("AppointmentWrapper was null");
                return;
            }

            try
            {
                // Each property value is read here, before DebugLogField is called, so
                // DebugLogField's own try only covers formatting and writing the line.
                DebugLogField(b.Id, "HostName", b.HostName);
                DebugLogField(b.Id, "Body", b.Body);
                DebugLogField(b.Id, "Subject", b.Subject);
                DebugLogField(b.Id, "IsRecurring", b.IsRecurring);
                DebugLogField(b.Id, "Impromptu", b.Impromptu);
                DebugLogField(b.Id, "LastModifiedTime", b.LastModifiedTime);
                b.RequiredAttendees.Each(requiredAttendee =>
                                         logger.Debug(
                                             string.Format("\tRequired attendee: {0}", requiredAttendee.Address)));
                b.OptionalAttendees.Each(optionalAttendee =>
                                         logger.Debug(
                                             string.Format("\tOptional attendee: {0}", optionalAttendee.Address)));
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to debug log an appointment");
            }
        }

        /// <summary>
        /// A failure while formatting or writing one field is logged as an error naming the field
        /// and appointment, and the caller then moves on to the next field.
        /// </summary>
        private void DebugLogField(ItemId id, string fieldName, object fieldValue)
        {
            try
            {
                logger.Debug(string.Format("{0} - {1}: {2}", id, fieldName, fieldValue));
            }
            catch (Exception)
            {
                logger.Error(string.Format("Error reading field {0} from appointment {1}", fieldName, id));
            }
        }

        public virtual void Trace(string message)
        {
            logger.Trace(message);
        }
    }
}
