/*
 * Serves the booking API commands (about, get, add, edit and delete) as XML results. Each booking
 * action first answers invalid model state with a missing-parameter reply, then reads or changes
 * appointments through ExchangeDatasource and turns them into reply objects with
 * BookingApiFactory. The filter attributes run the license check (Order 1) before the Exchange
 * access filter (Order 2). Replies for missing parameters, unknown bookings and conflicts come
 * from ApiErrorResponseFactory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Helpers;
using MvcContrib.ActionResults;

namespace ExchangeCloudConnector.Controllers
{
    [ApiExceptionFilter]
    public class ApiController : Controller
    {
        private readonly BookingApiFactory bookingApiFactory;
        private readonly ExchangeDatasource exchangeDatasource;
        private readonly ApiErrorResponseFactory apiErrorResponseFactory;
        private readonly AppointmentFactory appointmentFactory;
        private readonly AppointmentConflictDetector appointmentConflictDetector;
        private readonly LoggerWrapper logger;

        public ApiController(BookingApiFactory bookingApiFactory, ExchangeDatasource exchangeDatasource, ApiErrorResponseFactory apiErrorResponseFactory, AppointmentFactory appointmentFactory, AppointmentConflictDetector appointmentConflictDetector, LoggerWrapper logger)
        {
            this.bookingApiFactory = bookingApiFactory;
            this.exchangeDatasource = exchangeDatasource;
            this.apiErrorResponseFactory = apiErrorResponseFactory;
            this.appointmentFactory = appointmentFactory;
            this.appointmentConflictDetector = appointmentConflictDetector;
            this.logger = logger;
        }

        /// <summary>
        /// Hides Controller.TryValidateModel with a public virtual method that forwards to the base
        /// and discards its bool result, so that subclasses can override the call.
        /// </summary>
        public virtual new void TryValidateModel(object model)
        {
            base.TryValidateModel(model);
        }

        /// <summary>
        /// Carries no license or Exchange filter attributes, unlike the booking actions. time_zone
        /// may be null and is passed as is to the clock formatting.
        /// </summary>
        public ActionResult About(string time_zone)
        {
            return new XmlResult(AboutResult.Current(time_zone));
        }

        [ExchangeAccess(Order = 2), RequireValidLicense(Order = 1)]
        public ActionResult Bookings(GetBookingsRequest getBookingsRequest)
        {
            // These counters feed the summary log line: appointments received from Exchange,
            // bookings built, and appointments whose conversion threw.
            var countOfExpectedBookingsFromExchange = 0;
            var countOfBookingResponses = 0;
            var countOfBookingsThatFailedToMapToResponse = 0;
            try
            {
                if (!ModelState.IsValid)
                    return new XmlResult(apiErrorResponseFactory.BuildMissingParamResponse("get_bookings", "Bookings", "get_bookings"));

                // ToList runs the Exchange query once, so the count and the mapping below both use
                // the same appointments.
                var appointments = exchangeDatasource.FindBookings(getBookingsRequest).ToList();
                countOfExpectedBookingsFromExchange = appointments.Count();

                // An appointment that fails to convert is written to the log and the event log and
                // turned into null, which the Where drops. A single bad appointment therefore
                // costs only its own booking, not the whole reply. The failure counter has its
                // final value once the ToList below has enumerated the sequence.
                var bookings = appointments.Map(b =>
                {
                    try
                    {
                        var booking = bookingApiFactory.BuildBooking(b, getBookingsRequest.TimeZone);
                        logger.Trace(string.Format("Built booking for appointment {0}: {1} - {2}", getBookingsRequest.RoomId, b.Start, b.End));
                        return booking;
                    }
                    catch (Exception ex)
                    {
                        countOfBookingsThatFailedToMapToResponse++;
                        var msg = string.Format("Unable to build a booking for appointment {0}: {1} - {2}",
                            getBookingsRequest.RoomId, b.Start, b.End);
                        logger.Error(msg, ex);
                        logger.DebugBooking(b);
                        logger.ErrorToEventLog(msg);
                        return null;
                    }
                }).Where(b => b != null)
                  .ToCachingEnumerable()
                  .ToList();
                // Example: 5 appointments with 1 failed conversion give 5 received, 4 returned and
                // 1 failed in the log line.
                countOfBookingResponses = bookings.Count();

                var result = bookingApiFactory.BuildBookingsResult(getBookingsRequest.RoomId,
                                                                   getBookingsRequest.TimeZone,
                                                                   bookings);
                
                logger.Info(
                    string.Format("Get Bookings request for room {0} in date range {1} - {2} for time zone {3} received {4} meetings from Exchange and returned {5} bookings to caller. ({6} bookings failed to map to response object)",
                                  getBookingsRequest.RoomId, getBookingsRequest.StartTime, getBookingsRequest.EndTime,
                                  getBookingsRequest.TimeZone, countOfExpectedBookingsFromExchange, countOfBookingResponses,
                                  countOfBookingsThatFailedToMapToResponse));

                return new XmlResult(result);
            }
            catch (Exception e)
            {
                // Logs the room, date range and time zone, then rethrows with throw, which keeps
                // the original stack trace.
                logger.Error(string.Format("Unable to retrieve bookings for room {0} in date range {1} - {2} for time zone {3}", getBookingsRequest.RoomId, getBookingsRequest.StartTime,
                                    getBookingsRequest.EndTime, getBookingsRequest.TimeZone), e);
                throw;
            }
        }

        [ExchangeAccess(Order = 2), RequireValidLicense(Order = 1)]
        public ActionResult AddBooking(AddBookingRequest addBookingRequest)
        {
            if (!ModelState.IsValid)
                return new XmlResult(apiErrorResponseFactory.BuildMissingParamResponse("add_booking", "AddBooking", "add_booking"));

            // The appointment is saved first and only checked afterwards. HasConflictingMeetings
            // is read after SaveAndLoad has run, and a conflicting booking is deleted again before
            // the conflict reply is returned.
            var appointment = appointmentFactory.BuildFromAddBookingRequest(addBookingRequest);
            exchangeDatasource.SaveAndLoad(appointment, addBookingRequest.RoomEmail.Address);

            if (appointment.HasConflictingMeetings)
            {
                exchangeDatasource.DeleteAppointment(appointment);
                return new XmlResult(apiErrorResponseFactory.BuildBookingConflictResult("AddBooking"));
            }

            // The reply lists the single new booking in the same bookings format that get-bookings
            // uses.
            var booking = bookingApiFactory.BuildBooking(appointment, addBookingRequest.TimeZone);
            return new XmlResult(bookingApiFactory.BuildBookingsResult(addBookingRequest.RoomId, addBookingRequest.TimeZone, new[] { booking }));
        }


        [ExchangeAccess(Order = 2), RequireValidLicense(Order = 1)]
        public ActionResult EditBooking(EditBookingRequest editBookingRequest)
        {
            if (!ModelState.IsValid)
                return new XmlResult(apiErrorResponseFactory.BuildMissingParamResponse("edit_booking", "EditBooking", "edit_booking"));

            // A booking id for which FindAppointment returns null gets an unknown-booking reply.
            var appointment = exchangeDatasource.FindAppointment(editBookingRequest.BookingId);
            if (appointment == null)
                return new XmlResult(apiErrorResponseFactory.BuildUnknownBookingResponse(editBookingRequest.BookingId));

            // The conflict check compares the unchanged appointment with the requested values
            // before any update is copied in, so a rejected edit returns without writing anything
            // to Exchange.
            if (appointmentConflictDetector.ChangeWouldCauseConflict(appointment, editBookingRequest))
                return new XmlResult(apiErrorResponseFactory.BuildBookingConflictResult("EditBooking"));

            // The updates must be copied before UpdateAndLoad, and the reply is built from the
            // same appointment object after that call.
            appointmentFactory.CopyUpdatesFromEditBookingRequest(appointment, editBookingRequest);
            exchangeDatasource.UpdateAndLoad(appointment);

            var booking = bookingApiFactory.BuildBooking(appointment, editBookingRequest.TimeZone);
            return new XmlResult(bookingApiFactory.BuildBookingsResult(editBookingRequest.RoomId, editBookingRequest.TimeZone, new[] { booking }));
        }

        [ExchangeAccess(Order = 2), RequireValidLicense(Order = 1)]
        public ActionResult DeleteBooking(DeleteBookingRequest deleteBookingRequest)
        {
            if (!ModelState.IsValid)
                return new XmlResult(apiErrorResponseFactory.BuildMissingParamResponse("delete_booking", "DeleteBooking", "delete_booking"));
            
            var appointment = exchangeDatasource.FindAppointment(deleteBookingRequest.BookingId);
            if (appointment == null)
                return new XmlResult(apiErrorResponseFactory.BuildUnknownBookingResponse(deleteBookingRequest.BookingId));

            exchangeDatasource.DeleteAppointment(appointment);

            // A successful delete replies with only the Ok code and no booking data.
            return new XmlResult(new DeleteBookingResult {ResultCode = ApiStatusCode.Ok});
        }
    }
}
