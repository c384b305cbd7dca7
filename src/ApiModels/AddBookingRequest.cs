/*
 * Holds the parameters of an add-booking command as MVC binds them. StartTime, EndTime and RoomId
 * are marked Required, so a request missing any of them leaves ModelState invalid and gets a
 * missing-parameter reply before Exchange is contacted.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.ApiModels
{
    public class AddBookingRequest : ICommandRequest
    {
        [Required]
        public DateTime? StartTime { get; set; }
        [Required]
        public DateTime? EndTime { get; set; }
        public string TimeZone { get; set; }
        [Required]
        public string RoomId { get; set; }
        public string Purpose { get; set; }
        public string Notes { get; set; }
        public string Host { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public EmailAddress RoomEmail { get; set; }
        public ApiFlag Impomptu { get; set; }
    }
}
