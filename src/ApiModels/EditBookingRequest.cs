/*
 * Holds the parameters of an edit-booking command. Only RoomId and BookingId are Required. The
 * New* fields are optional nullable times and strings, which the conflict detector and the
 * appointment factory read when they check and apply the edit.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ExchangeCloudConnector.ApiModels
{
    public class EditBookingRequest : ICommandRequest
    {
        [Required]
        public string RoomId { get; set; }
        [Required]
        public string BookingId { get; set; }
        public DateTime? NewStartTime { get; set; }
        public DateTime? NewEndTime { get; set; }
        public string NewHost { get; set; }
        public string NewPurpose { get; set; }
        public string NewEmail { get; set; }
        public string NewPhone { get; set; }
        public string NewNotes { get; set; }
        public string TimeZone { get; set; }
        public string Operation { get; set; }
        public string OriginalEndTime { get; set; }
        public ApiFlag Impromptu { get; set; }
        public ApiFlag MeetingStarted { get; set; }
    }
}
