using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using ExchangeCloudConnector.Models;

namespace ExchangeCloudConnector.Helpers
{
    /// <summary>
    /// Abstraction over the calendar service so callers can be given a substitute implementation in
    /// place of a live server connection.
    /// </summary>
    public interface IExchangeService
    {
        /// <summary>
        /// Must be set, either directly, through SetEwsServerUrl or through AutoDiscoverUrl, before
        /// any lookup call can reach a server.
        /// </summary>
        Uri EwsUrl { get; set; }
        /// <summary>
        /// When set, calls act on behalf of the given mailbox rather than the signed-in account.
        /// </summary>
        ImpersonatedUserId ImpersonatedUserId { get; set; }
        /// <summary>
        /// Read-only reference; callers add headers to the returned dictionary rather than
        /// replacing it.
        /// </summary>
        IDictionary<string, string> HttpHeaders { get; }

        /// <summary>
        /// Finds appointments specified by the parameters, in the mailbox specified by the folderId parameter
        /// </summary>
        /// <param name="folderId">The folder within the mailbox in which to search for appointments</param>
        /// <param name="calendarView">The calendar view controlling the number of results returned by the search</param>
        /// <returns>The search results</returns>
        IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, CalendarView calendarView);

        /// <summary>
        /// Finds appointments specified by the parameters, in the mailbox specified by the folderId parameter
        /// </summary>
        /// <param name="folderId">The folder within the mailbox in which to search for appointments</param>
        /// <param name="itemView">The item view controlling the number of results returned by the search</param>
        /// <param name="searchFilter">Optional search filter the results by specific criteria. May be null</param>
        /// <returns>The search results</returns>
        IEnumerable<AppointmentWrapper> FindAppointments(FolderId folderId, ItemView itemView, SearchFilter searchFilter);

        /// <summary>
        /// Loads the EWS service object using the specified additional properties. This retrieves extra info not returned in the results from a FindItems/FindAppointments operation.
        /// </summary>
        /// <param name="serviceObject">The service object to load info for</param>
        /// <param name="additionalProperties">Additional properties that should be retrieved for the object</param>
        void LoadServiceObject(ServiceObject serviceObject, IEnumerable<PropertyDefinitionBase> additionalProperties = null);

        /// <summary>
        /// Attempts to autodiscover the EWS URL
        /// </summary>
        void AutoDiscoverUrl();

        /// <summary>
        /// Resolve a client name or email to known address list
        /// </summary>
        /// <param name="name">Client email or name</param>
        /// <param name="resolveNameSearchLocation">Resolve type (Directory,DirectoryThenContacts or ContactsOnly)</param>
        /// <param name="returnContactDetails">Return contact/directory records</param>
        /// <returns>A collection of name is returned</returns>
        NameResolutionCollection ResolveName(string name, ResolveNameSearchLocation resolveNameSearchLocation, bool returnContactDetails);

        /// <summary>
        /// Loads the appointment specified by the appointmentWrapper using the specified additional properties. This retrieves extra info not returned in the results from a FindAppointments operation.
        /// </summary>
        /// <param name="appointmentWrapper">The appointment object to load info for</param>
        /// <param name="additionalProperties">Additional properties that should be retrieved for the appointment</param>
        void LoadAppointment(AppointmentWrapper appointmentWrapper, IEnumerable<PropertyDefinitionBase> additionalProperties = null);

        /// <summary>
        /// Returns an appointment bound to the Exchange Web Services service and wrapped in the AppointmentWrapper class.
        /// </summary>
        /// <param name="itemId">The ItemId to bind.</param>
        /// <returns>The bound appointment</returns>
        AppointmentWrapper BindAppointment(ItemId itemId);

        /// <summary>
        /// Sets the Exchange Web Services Url to the value specified in the ewsServerUrl param
        /// </summary>
        /// <param name="ewsServerUrl">The new Exchange Web Services Url to use.</param>
        void SetEwsServerUrl(string ewsServerUrl);
    }
}
