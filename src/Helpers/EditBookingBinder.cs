/*
 * Builds an EditBookingRequest from the posted edit fields. The new start and end are each made
 * from a date and a time in the request's time_zone, and the booking id is Base64-decoded. The
 * impromptu and meeting_started flags are parsed by ApiFlagExtensions. The request is validated
 * against the calling ApiController and returned whatever the outcome.
 */
using System;
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Controllers;

namespace ExchangeCloudConnector.Helpers
{
    public class EditBookingBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var valueProvider = bindingContext.ValueProvider;
            var timeZone = valueProvider.SafelyGetValue("time_zone");
            var impromptu = ApiFlagExtensions.TryParse(valueProvider.SafelyGetValue("impromptu"));
            var meetingStarted = ApiFlagExtensions.TryParse(valueProvider.SafelyGetValue("meeting_started"));

            // Held as nullable: AppointmentConflictDetector treats a null new time as keeping the
            // appointment's current start or end.
            DateTime? newStartTime = DateHelper.ConvertFromRoomWizard(valueProvider.SafelyGetValue("new_start_date"), valueProvider.SafelyGetValue("new_start_time"), timeZone);
            DateTime? newEndTime = DateHelper.ConvertFromRoomWizard(valueProvider.SafelyGetValue("new_end_date"), valueProvider.SafelyGetValue("new_end_time"), timeZone);

            // Unlike the add-booking binder, nothing here talks to Exchange: the room stays as the
            // raw room_id and no mailbox is resolved.
            var request = new EditBookingRequest()
                              {
                                  RoomId = valueProvider.SafelyGetValue("room_id"),
                                  BookingId = UriHelper.DecodeBase64String(valueProvider.SafelyGetValue("booking_id")),
                                  NewStartTime = newStartTime,
                                  NewEndTime = newEndTime,
                                  NewHost = valueProvider.SafelyGetValue("new_host"),
                                  NewPurpose = valueProvider.SafelyGetValue("new_purpose"),
                                  NewEmail = valueProvider.SafelyGetValue("new_email"),
                                  NewPhone = valueProvider.SafelyGetValue("new_phone"),
                                  NewNotes = valueProvider.SafelyGetValue("new_notes"),
                                  TimeZone = timeZone,
                                  Operation = valueProvider.SafelyGetValue("operation"),
                                  Impromptu = impromptu,
                                  MeetingStarted = meetingStarted
                              };

            ((ApiController)controllerContext.Controller).TryValidateModel(request);

            return request;
        }
    }
}
