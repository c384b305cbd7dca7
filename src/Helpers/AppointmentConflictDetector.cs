/*
 * Checks whether moving or resizing a booking would overlap another booking in the same room. It
 * searches the room over the proposed time range and ignores the booking being edited.
 */
using System.Linq;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Models;

namespace ExchangeCloudConnector.Helpers
{
    public class AppointmentConflictDetector
    {
        private readonly ExchangeDatasource exchangeDatasource;

        public AppointmentConflictDetector(ExchangeDatasource exchangeDatasource)
        {
            this.exchangeDatasource = exchangeDatasource;
        }

        public virtual bool ChangeWouldCauseConflict(AppointmentWrapper appointment, EditBookingRequest request)
        {
	        // Times the request leaves out fall back to the appointment's current ones. The start
	        // is then moved on by one second, so a 10:00–11:00 change searches 10:00:01–11:00.
	        var startTime = request.NewStartTime ?? appointment.Start;
	        var endTime = request.NewEndTime ?? appointment.End;
	        startTime = startTime.AddSeconds(1);

            var bookingsRequest = new GetBookingsRequest
                                      {
										  RoomId = request.RoomId,
                                          StartTime = startTime,
                                          EndTime = endTime
                                      };

            var existing = exchangeDatasource.FindBookings(bookingsRequest)
                .Where(x => x.Id.UniqueId != request.BookingId);

            return existing.Count() != 0 ;
        }
    }
}
