/*
 * Builds a DeleteBookingRequest from room_id and a Base64-encoded booking_id, which UriHelper
 * decodes. The request is validated against the calling ApiController and returned whether or not
 * validation passed, with any errors left in ModelState.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Controllers;

namespace ExchangeCloudConnector.Helpers
{
    public class DeleteBookingBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var valueProvider = bindingContext.ValueProvider;
            var request = new DeleteBookingRequest
                              {
                                  RoomId = valueProvider.SafelyGetValue("room_id"),
                                  BookingId =
                                      UriHelper.DecodeBase64String(valueProvider.SafelyGetValue("booking_id")),
                              };

            ((ApiController)controllerContext.Controller).TryValidateModel(request);

            return request;
        }
    }
}
