/*
 * Drives the four booking commands (add, get, edit and delete) as query strings through the full
 * MVC pipeline and reads the XML answers. Each test resets the shared settings first and uses room
 * addresses of its own, so no test reads another test's bookings. Every booking uses one fixed
 * future day. Results are compared through Codes, which joins the general and booking result codes
 * as in 2/1200, and through Purposes, which flattens the bookings into purpose@start_time text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static ExchangeCloudConnector.Tests.Pipeline;

namespace ExchangeCloudConnector.Tests
{
    /// <summary>The booking commands through the whole pipeline, against the Exchange stand-in.</summary>
    public class BookingTests
    {
        /// <summary>
        /// The day in yyyyMMdd form, used by the helpers for both start and end dates unless
        /// overridden.
        /// </summary>
        private const string Day = "20300107";
        /// <summary>
        /// A Windows time zone id, passed as time_zone.
        /// </summary>
        private const string Pacific = "Pacific Standard Time";

        public BookingTests()
        {
            // The settings are static and shared, so changes such as an empty server URL or a
            // missing demo key are undone here before the next test.
            UseDemo();
        }

        /// <summary>
        /// extra is appended as given and must begin with &amp;. A booking added here always starts
        /// and ends on Day.
        /// </summary>
        private static XElement Add(string room, string start, string end, string extra = "")
        {
            return Api("command=add_booking&room_id=" + room + "&start_date=" + Day + "&start_time=" + start + "&end_date=" + Day + "&end_time=" + end + extra);
        }

        /// <summary>
        /// startDay and endDay let a test widen the range beyond Day or pass a malformed date.
        /// </summary>
        private static XElement GetBookings(string room, string start, string end, string extra = "", string startDay = Day, string endDay = Day)
        {
            return Api("command=get_bookings&room_id=" + room + "&range_start_date=" + startDay + "&range_start_time=" + start + "&range_end_date=" + endDay + "&range_end_time=" + end + extra);
        }

        private static XElement Edit(string room, string bookingId, string changes)
        {
            return Api("command=edit_booking&room_id=" + room + "&booking_id=" + bookingId + changes);
        }

        /// <summary>
        /// Every booking element in the answer, in document order.
        /// </summary>
        private static IEnumerable<XElement> Bookings(XElement result)
        {
            return result.Descendants(Rb + "booking");
        }

        private static string Purposes(XElement result)
        {
            // For example, two bookings give First@090000,Second@110000, and no bookings give an
            // empty string.
            return string.Join(",", Bookings(result).Select(b => b.Element(Rb + "purpose").Value + "@" + b.Element(Rb + "start_time").Value));
        }

        private static string Id(XElement result)
        {
            // Single throws unless the answer holds exactly one booking.
            return Bookings(result).Single().Attribute("booking_id").Value;
        }

        [Fact]
        public void AddBookingAnswersTheNewBookingAndRefusesAnOverlappingOne()
        {
            // impromptu=Y comes back as is_impromptu Y, and the host, email and phone values
            // become one attendee with role host.
            var result = Add("add@example.com", "090000", "100000", "&purpose=Standup&notes=Daily&host=Alice&email=alice@example.com&phone=555&impromptu=Y");

            Assert.Equal("0", Codes(result));
            var bookings = result.Element(Rb + "bookings");
            Assert.Equal("add@example.com", bookings.Attribute("room_id").Value);
            var booking = Bookings(result).Single();
            // The id has to fit into a later query string, so only letters, digits, underscore,
            // dot and dash are allowed.
            Assert.Matches("^[A-Za-z0-9_.-]+$", booking.Attribute("booking_id").Value);
            Assert.Equal("Standup", booking.Element(Rb + "purpose").Value);
            Assert.Equal("Daily", booking.Element(Rb + "notes").Value);
            Assert.Equal(Day + "090000" + Day + "100000", booking.Element(Rb + "start_date").Value + booking.Element(Rb + "start_time").Value
                + booking.Element(Rb + "end_date").Value + booking.Element(Rb + "end_time").Value);
            Assert.Equal("Y", booking.Element(Rb + "is_impromptu").Value);
            var host = booking.Descendants(Rb + "attendee").Single();
            Assert.Equal("host", host.Attribute("role").Value);
            Assert.Equal("Alice", host.Element(Rb + "name").Value);

            // 09:30 to 10:30 overlaps the 09:00 to 10:00 booking, so it is refused with booking
            // code 1200. The read that follows shows nothing was added.
            Assert.Equal("2/1200", Codes(Add("add@example.com", "093000", "103000", "&purpose=Clash")));
            Assert.Equal("Standup@090000", Purposes(GetBookings("add@example.com", "000000", "235959")));
        }

        [Fact]
        public void GetBookingsAnswersTheRoomsBookingsInTheRangeShownInTheZone()
        {
            Add("get@example.com", "090000", "100000", "&purpose=First");
            Add("get@example.com", "110000", "120000", "&purpose=Second");
            Add("get-other@example.com", "090000", "100000", "&purpose=Elsewhere");
            Add("get-zone@example.com", "090000", "100000", "&purpose=Zoned&time_zone=" + Pacific);

            // 09:30 to 11:30 overlaps each booking at one end, so a booking need only overlap the
            // range, not lie inside it.
            Assert.Equal("First@090000,Second@110000", Purposes(GetBookings("get@example.com", "093000", "113000")));
            // A booking that ends at 12:00 is not in a range that starts at 12:00.
            Assert.Equal("", Purposes(GetBookings("get@example.com", "120000", "130000")));
            // Booked and read in the same zone, the time comes back as it was given.
            Assert.Equal("Zoned@090000", Purposes(GetBookings("get-zone@example.com", "000000", "235959", "&time_zone=" + Pacific)));
            // Without a zone the booking is shown in server local time, so the expected time is
            // worked out from 09:00 Pacific. The range spans the day before and the day after in
            // case the shift crosses midnight.
            var serverTime = TimeZoneInfo.ConvertTime(new DateTime(2030, 1, 7, 9, 0, 0), TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles"), TimeZoneInfo.Local);
            var unzoned = GetBookings("get-zone@example.com", "000000", "235959", "", "20300106", "20300108");
            Assert.Equal("Zoned@" + serverTime.ToString("HHmmss"), Purposes(unzoned));
        }

        [Fact]
        public void EditBookingChangesTheBookingUnlessItIsUnknownOrWouldOverlapAnother()
        {
            var id = Id(Add("edit@example.com", "090000", "100000", "&purpose=Plan"));
            Add("edit@example.com", "110000", "120000", "&purpose=Other");

            // Moving the end to 10:30 still clears the 11:00 booking, so the edit succeeds.
            Assert.Equal("0", Codes(Edit("edit@example.com", id, "&new_end_date=" + Day + "&new_end_time=103000")));
            // Changes start, end and purpose at once; the answer shows the booking as changed.
            var moved = Edit("edit@example.com", id, "&new_start_date=" + Day + "&new_start_time=130000&new_end_date=" + Day + "&new_end_time=140000&new_purpose=Moved");
            Assert.Equal("Moved@130000", Purposes(moved));
            // 11:30 to 12:30 would overlap Other, so booking code 1200 is returned. The read that
            // follows shows the booking still at 13:00.
            Assert.Equal("2/1200", Codes(Edit("edit@example.com", id, "&new_start_date=" + Day + "&new_start_time=113000&new_end_date=" + Day + "&new_end_time=123000")));
            Assert.Equal("Other@110000,Moved@130000", Purposes(GetBookings("edit@example.com", "000000", "235959")));
            // An unknown booking id gives booking code 1300.
            Assert.Equal("2/1300", Codes(Edit("edit@example.com", "unknown", "&new_purpose=Lost")));
        }

        [Fact]
        public void DeleteBookingRemovesTheBooking()
        {
            var id = Id(Add("delete@example.com", "090000", "100000"));

            Assert.Equal("0", Codes(Api("command=delete_booking&room_id=delete@example.com&booking_id=" + id)));
            Assert.Empty(Bookings(GetBookings("delete@example.com", "000000", "235959")));
            // Deleting the same id again gives 1300, as for any unknown booking.
            Assert.Equal("2/1300", Codes(Api("command=delete_booking&room_id=delete@example.com&booking_id=" + id)));
        }

        [Fact]
        public void WithoutImpersonationTheRoomIsResolvedByName()
        {
            // Passing false changes only the impersonation flag; the other demo settings stay as
            // UseDemo sets them.
            UseDemo(impersonation: false);

            Assert.Equal("0", Codes(Add("plain@example.com", "090000", "100000", "&purpose=Plain")));
            Assert.Equal("Plain@090000", Purposes(GetBookings("plain@example.com", "000000", "235959")));
            // A room name that resolves to no mailbox gives booking code 103.
            Assert.Equal("2/103", Codes(GetBookings("nomailbox", "000000", "235959")));

            // Requests resolve rooms at the same time through the one resolver and its cache.
            var requests = System.Threading.Tasks.Task.Run(() => System.Threading.Tasks.Parallel.For(0, 5000, i =>
                Assert.Equal("0", Codes(GetBookings(i + "@example.com", "000000", "235959")))));
            // 5000 distinct rooms are read in parallel. An assertion that fails inside
            // Parallel.For makes Wait throw, and the one-minute limit turns a hang into a failure
            // instead of stalling the run.
            Assert.True(requests.Wait(TimeSpan.FromMinutes(1)));
        }

        [Fact]
        public void WithoutAServerUrlTheServerIsFoundFromTheServiceMailbox()
        {
            // An empty server URL is the case where the server must be found from the mailbox. The
            // next test's reset puts the URL back.
            Pipeline.Config.EwsServerUrl = "";

            Assert.Equal("0", Codes(Add("discovered@example.com", "090000", "100000")));
        }

        [Fact]
        public void ErrorsAnswerTheirCodes()
        {
            // room_id is left out, so the answer is 2/101, and debug names the command and the
            // controller action, Bookings.
            var missing = Api("command=get_bookings&range_start_date=" + Day + "&range_start_time=000000&range_end_date=" + Day + "&range_end_time=235959");
            Assert.Equal("2/101", Codes(missing));
            Assert.Equal("get_bookings", missing.Element(Kwe + "debug").Element(Kwe + "command").Value);
            Assert.Equal("Bookings", missing.Element(Kwe + "debug").Element(Kwe + "method").Value);
            // A missing start_date on add also gives booking code 101.
            Assert.Equal("2/101", Codes(Api("command=add_booking&room_id=errors@example.com&start_time=090000&end_date=" + Day + "&end_time=100000")));
            // A date with dashes is not yyyyMMdd, so the answer is 1100.
            Assert.Equal("2/1100", Codes(GetBookings("errors@example.com", "000000", "235959", "", "2024-01-31")));
            Assert.Equal("2/103", Codes(GetBookings("nomailbox", "000000", "235959")));
            Assert.Equal("2/103", Codes(Add("nomailbox", "090000", "100000")));
            // An unknown zone gives result code 1 with no booking code.
            Assert.Equal("1", Codes(GetBookings("errors@example.com", "000000", "235959", "&time_zone=Mars")));
        }

        [Fact]
        public void WithoutALicenceOrDemoBookingsAreRefused()
        {
            // With no demo key and no licence key the general code is 2 with no booking code, and
            // the reason appears in the debug information.
            Pipeline.Config.DemoKey = null;
            var refused = GetBookings("licence@example.com", "000000", "235959");
            Assert.Equal("2", Codes(refused));
            Assert.Equal("License Key Invalid", refused.Element(Kwe + "debug").Element(Kwe + "information").Value);

            // An expired demo is refused with its own reason.
            Pipeline.Config.DemoKey = ExpiredDemoKey();
            Assert.Equal("Demo Expired", GetBookings("licence@example.com", "000000", "235959").Element(Kwe + "debug").Element(Kwe + "information").Value);
        }
    }
}
