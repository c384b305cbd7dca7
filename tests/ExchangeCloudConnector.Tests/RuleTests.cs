/*
 * Tests the connector's rules below the web layer. It covers date conversion between the booking
 * format and server time, refusal of bad dates and zones, which appointments FindBookings keeps,
 * and how ApiErrorResponseFactory maps exceptions to result and booking codes. Each test builds
 * the objects it needs directly, not through the container or Pipeline. FindBookings is fed by a
 * private IExchangeService that returns one appointment of each response type and counts how often
 * it loads one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Config;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Helpers;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace ExchangeCloudConnector.Tests
{
    public class RuleTests
    {
        [Fact]
        public void DatesConvertThroughAZoneBothWays()
        {
            // The IANA id, used to work out independently what Pacific Standard Time should give.
            var pacific = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
            // With a zone, the date and time are read as that zone's wall clock and returned in
            // server local time.
            var server = DateHelper.ConvertFromRoomWizard("20300107", "090000", "Pacific Standard Time").Value;

            Assert.Equal(TimeZoneInfo.ConvertTime(new DateTime(2030, 1, 7, 9, 0, 0), pacific, TimeZoneInfo.Local), server);
            // RoomWizardDate and RoomWizardTime convert back into the zone and give yyyyMMdd and
            // HHmmss text.
            Assert.Equal("20300107090000", server.RoomWizardDate("Pacific Standard Time") + server.RoomWizardTime("Pacific Standard Time"));
            // Without a zone the value is taken as server local time, unchanged.
            Assert.Equal(new DateTime(2030, 1, 7, 9, 0, 0), DateHelper.ConvertFromRoomWizard("20300107", "090000"));
            // A null date gives null, not an error.
            Assert.Null(DateHelper.ConvertFromRoomWizard(null, "090000"));
            // today and now stand for the current moment, so the result must fall between one
            // second before the call and just after it.
            var before = DateTime.Now.AddSeconds(-1);
            Assert.InRange(DateHelper.ConvertFromRoomWizard("today", "now").Value, before, DateTime.Now);
        }

        [Fact]
        public void BadDatesAndUnknownZonesAreRefused()
        {
            // A date with dashes or a time with a colon does not fit yyyyMMdd or HHmmss, so
            // DateFormatException is thrown.
            Assert.Throws<DateFormatException>(() => DateHelper.ConvertFromRoomWizard("2024-01-31", "090000"));
            Assert.Throws<DateFormatException>(() => DateHelper.ConvertFromRoomWizard("20240131", "9:00"));
            // An unknown zone name throws InvalidTimeZoneException even when the date and time are
            // valid.
            Assert.Throws<InvalidTimeZoneException>(() => DateHelper.ConvertFromRoomWizard("20240131", "090000", "Mars"));
            // A name with quote characters is refused like any other unknown zone name.
            Assert.Throws<InvalidTimeZoneException>(() => DateHelper.GetTimeZoneStandardName("UTC' or '1'='1"));
        }

        [Fact]
        public void FindBookingsKeepsOnlyAcceptedAndOrganisedAppointments()
        {
            // One appointment per response type, each with the type's name as its subject, so the
            // kept ones can be identified.
            var types = (MeetingResponseType[])Enum.GetValues(typeof(MeetingResponseType));
            var service = new ListedExchangeService(types.Select(t => new AppointmentWrapper { MyResponseType = t, Subject = t.ToString() }));
            var datasource = new ExchangeDatasource(service, new ExchangeRequestBuilder(null, new SiteConfiguration()), new LoggerWrapper(NLog.LogManager.GetLogger("test")));

            var found = datasource.FindBookings(new GetBookingsRequest { RoomId = "room@example.com", StartTime = DateTime.Today, EndTime = DateTime.Today.AddDays(1) });

            // Only the organiser's and the accepted appointments remain, in the order the service
            // returned them.
            Assert.Equal(new[] { "Organizer", "Accept" }, found.Select(a => a.Subject));
            // LoadAppointment ran exactly twice, as many times as appointments were kept.
            Assert.Equal(2, service.Loaded);
        }

        [Fact]
        public void ExceptionsMapToTheirErrorCodes()
        {
            var factory = new ApiErrorResponseFactory();
            var route = new UrlParameterRoute("api", "command", "get_bookings");
            // Joins the two codes, for example ApplicationError/IncorrectDate. An empty booking
            // error leaves a trailing slash.
            Func<Exception, string> codes = e =>
            {
                var result = factory.BuildExceptionResponse(e, route, "Bookings");
                return result.ResultCode + "/" + result.BookingError;
            };

            Assert.Equal("ApplicationError/IncorrectDate", codes(new DateFormatException("bad date")));
            // A subclass of DateFormatException is not mapped like its base and falls to
            // UnknownError, so the mapping matches the exact type.
            Assert.Equal("UnknownError/", codes(new LaterDateFormatException()));
            // Exchange error code 304 maps to FailedToOpenCalendar, while ErrorItemNotFound is
            // left as UnknownError.
            Assert.Equal("ApplicationError/FailedToOpenCalendar", codes(new ServiceResponseException((ServiceError)304, "no mailbox")));
            Assert.Equal("UnknownError/", codes(new ServiceResponseException(ServiceError.ErrorItemNotFound, "not found")));
            // A user that cannot be found also maps to FailedToOpenCalendar.
            Assert.Equal("ApplicationError/FailedToOpenCalendar", codes(new ExchangeUserNotFoundException("no user")));
            // For an exception with no mapping, debug carries the route's command value, the
            // method name passed in and the exception message.
            var debug = factory.BuildExceptionResponse(new InvalidOperationException("broken"), route, "Bookings").DebugInfo;
            Assert.Equal("get_bookings/Bookings/broken", debug.Command + "/" + debug.Method + "/" + debug.Desc);
            // ValidDemo is not a failure, so the factory has no licence error result for it and
            // throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => factory.BuildLicenseErrorResult(LicenseKeyValidation.ValidDemo));
        }

        /// <summary>
        /// Exists only to test how a subclass is mapped.
        /// </summary>
        private class LaterDateFormatException : DateFormatException
        {
            public LaterDateFormatException() : base("later") { }
        }

        /// <summary>Supplies appointments of every response type, which the stand-in never makes.</summary>
        private class ListedExchangeService : IExchangeService
        {
            /// <summary>
            /// The appointments returned for every calendar view.
            /// </summary>
            private readonly List<AppointmentWrapper> appointments;
            /// <summary>
            /// Counts LoadAppointment calls.
            /// </summary>
            public int Loaded;

            public ListedExchangeService(IEnumerable<AppointmentWrapper> appointments)
            {
                this.appointments = appointments.ToList();
            }

            /// <summary>
            /// Ignores the folder and the view and returns every appointment.
            /// </summary>
            public IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, CalendarView calendarView) { return appointments; }
            public void LoadAppointment(AppointmentWrapper appointmentWrapper, IEnumerable<PropertyDefinitionBase> additionalProperties = null) { Loaded++; }
            public Uri EwsUrl { get; set; }
            public ImpersonatedUserId ImpersonatedUserId { get; set; }
            /// <summary>
            /// Members the test does not expect to be used throw NotSupportedException, so any
            /// unexpected call fails the test.
            /// </summary>
            public IDictionary<string, string> HttpHeaders { get { throw new NotSupportedException(); } }
            public IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, ItemView itemView, SearchFilter searchFilter) { throw new NotSupportedException(); }
            public void LoadServiceObject(ServiceObject serviceObject, IEnumerable<PropertyDefinitionBase> additionalProperties = null) { throw new NotSupportedException(); }
            public void AutoDiscoverUrl() { throw new NotSupportedException(); }
            public NameResolutionCollection ResolveName(string name, ResolveNameSearchLocation resolveNameSearchLocation, bool returnContactDetails) { throw new NotSupportedException(); }
            public AppointmentWrapper BindAppointment(ItemId itemId) { throw new NotSupportedException(); }
            public void SetEwsServerUrl(string ewsServerUrl) { throw new NotSupportedException(); }
        }
    }
}
