/*
 * Names the room and the booking that a delete command targets; neither field is marked Required.
 */
namespace ExchangeCloudConnector.ApiModels
{
    public class DeleteBookingRequest : ICommandRequest
    {
        public string RoomId { get; set; }
        public string BookingId { get; set; }
    }
}
