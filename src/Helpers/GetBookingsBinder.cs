/*
 * Binds a bookings query for MVC: reads the range, time zone and room id values, converts the
 * RoomWizard date and time pairs into server-local DateTime values, and validates the resulting
 * GetBookingsRequest.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.Controllers;
using ExchangeCloudConnector.ApiModels;

namespace ExchangeCloudConnector.Helpers
{
    public class GetBookingsBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var valueProvider = bindingContext.ValueProvider;

            var startDate = valueProvider.SafelyGetValue("range_start_date");
            var startTime = valueProvider.SafelyGetValue("range_start_time");
            var endDate = valueProvider.SafelyGetValue("range_end_date");
            var endTime = valueProvider.SafelyGetValue("range_end_time");
            var timeZone = valueProvider.SafelyGetValue("time_zone");
            var roomId = valueProvider.SafelyGetValue("room_id");

            // A missing date or time leaves StartTime or EndTime null; a malformed one throws
            // DateFormatException, and an unknown zone throws InvalidTimeZoneException, out of the
            // binder.
            var getBookingsRequest = new GetBookingsRequest
            {
                StartTime = DateHelper.ConvertFromRoomWizard(startDate, startTime, timeZone),
                EndTime = DateHelper.ConvertFromRoomWizard(endDate, endTime, timeZone),
                TimeZone = timeZone,
                RoomId = roomId
            };

            ((ApiController)controllerContext.Controller).TryValidateModel(getBookingsRequest);
            
            // TryValidateModel records errors on the controller's ModelState instead of throwing,
            // so the request is returned even when invalid.
            return getBookingsRequest;
        }
    }
}
