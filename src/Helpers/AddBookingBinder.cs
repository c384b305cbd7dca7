/*
 * Builds an AddBookingRequest from the posted booking fields. Each date and time pair is combined
 * with the time_zone value through DateHelper, and room_id is resolved to an Exchange mailbox. The
 * finished request is then validated against the calling ApiController and returned.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Controllers;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;
using StructureMap;

namespace ExchangeCloudConnector.Helpers
{
    public class AddBookingBinder : IModelBinder
    {
        private readonly IContainer context;

        public AddBookingBinder(IContainer context)
        {
            this.context = context;
        }

	    public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
	    {
		    // Runs before the room lookup below, so that ResolveName is called on an authenticated
		    // Exchange session.
		    context.GetInstance<ExchangeAuthenticator>().EnsureAuthenticated();
		    var nameResolver = context.GetInstance<ExchangeNameResolver>();

		    var valueProvider = bindingContext.ValueProvider;
		    var startDate = valueProvider.SafelyGetValue("start_date");
		    var startTime = valueProvider.SafelyGetValue("start_time");
		    var endDate = valueProvider.SafelyGetValue("end_date");
		    var endTime = valueProvider.SafelyGetValue("end_time");
		    var impromptu = valueProvider.SafelyGetValue("impromptu");
		    var timeZone = valueProvider.SafelyGetValue("time_zone");

		    EmailAddress roomEmail = null;
		    var roomId = valueProvider.SafelyGetValue("room_id");
		    // Without a room_id, RoomEmail stays null and no lookup is made.
		    if (!string.IsNullOrEmpty(roomId))
		    {
			    roomEmail = nameResolver.ResolveName(roomId).Mailbox;
		    }

		    var request = new AddBookingRequest
		    {
			    StartTime = DateHelper.ConvertFromRoomWizard(startDate, startTime, timeZone),
			    EndTime = DateHelper.ConvertFromRoomWizard(endDate, endTime, timeZone),
			    TimeZone = timeZone,
			    RoomId = valueProvider.SafelyGetValue("room_id"),
			    Purpose = valueProvider.SafelyGetValue("purpose"),
			    Notes = valueProvider.SafelyGetValue("notes"),
			    Host = valueProvider.SafelyGetValue("host"),
			    Email = valueProvider.SafelyGetValue("email"),
			    Phone = valueProvider.SafelyGetValue("phone"),
			    RoomEmail = roomEmail,
			    Impomptu = ApiFlagExtensions.TryParse(impromptu)
		    };

		    ((ApiController)controllerContext.Controller).TryValidateModel(request);

		    // Returned even when validation fails, with any errors left in the controller's
		    // ModelState for the action to check. A controller that is not an ApiController fails
		    // at the cast above.
		    return request;
	    }
    }
}
