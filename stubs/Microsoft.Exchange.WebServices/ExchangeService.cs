// Stand-in for the EWS Managed API and the Exchange server behind it: the service, checking the
// Url and credentials on every call, and one in-memory Exchange organisation per process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Every SMTP address (one holding '@') is a mailbox with one calendar, named by the part before
    /// the '@'. Appointments are stored as private copies.
    /// </summary>
    internal static class Organisation
    {
        internal static readonly object Lock = new object();
        private static readonly Dictionary<string, List<Appointment>> calendars =
            new Dictionary<string, List<Appointment>>(StringComparer.OrdinalIgnoreCase);

        internal static bool IsMailbox(string address)
        {
            return address != null && address.Contains("@");
        }

        internal static string DisplayName(string address)
        {
            return address.Substring(0, address.IndexOf('@'));
        }

        internal static List<Appointment> Calendar(string mailbox)
        {
            List<Appointment> calendar;
            if (!calendars.TryGetValue(mailbox, out calendar))
                calendars[mailbox] = calendar = new List<Appointment>();
            return calendar;
        }

        internal static Appointment Find(ItemId id)
        {
            var stored = id == null ? null : calendars.Values.SelectMany(c => c).FirstOrDefault(a => a.Id.UniqueId == id.UniqueId);
            if (stored == null)
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            return stored;
        }
    }

    public class ExchangeService
    {
        /// <summary>
        /// The requested version is dropped, whereas the real service puts it on each request.
        /// </summary>
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            HttpHeaders = new Dictionary<string, string>();
        }

        public WebCredentials Credentials { get; set; }
        public Uri Url { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public IDictionary<string, string> HttpHeaders { get; private set; }
        public bool TraceEnabled { get; set; }
        public bool TraceEnablePrettyPrinting { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public ITraceListener TraceListener { get; set; }

        private void Trace(string traceType, string message)
        {
            if (TraceEnabled && TraceListener != null)
                TraceListener.Trace(traceType, message);
        }

        /// <summary>
        /// One request to the server: the Url must be set, the credentials must be a mailbox's with a
        /// password, and the acting mailbox (the impersonated one, else the credentials') and the
        /// target mailbox must exist. The body runs with the acting mailbox.
        /// </summary>
        internal T Call<T>(string request, string targetMailbox, Func<string, T> body)
        {
            if (Url == null)
                throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            Trace("EwsRequest", request);
            try
            {
                // Any username holding '@' and any non-empty password pass, unlike Exchange, which
                // checks the password against the account; no impersonation or delegate right is
                // checked for the acting or target mailbox either.
                if (Credentials == null || !Organisation.IsMailbox(Credentials.Username) || string.IsNullOrEmpty(Credentials.Password))
                    throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
                var acting = ImpersonatedUserId != null ? ImpersonatedUserId.Id : Credentials.Username;
                foreach (var mailbox in new[] { acting, targetMailbox ?? acting })
                {
                    if (!Organisation.IsMailbox(mailbox))
                        throw new ServiceResponseException(ServiceError.ErrorNonExistentMailbox, "The SMTP address has no mailbox associated with it: " + mailbox);
                }
                T result;
                lock (Organisation.Lock)
                    result = body(acting);
                Trace("EwsResponse", request + ": NoError");
                return result;
            }
            catch (ServiceRemoteException e)
            {
                Trace("EwsResponse", request + ": " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// A mailbox's domain has its EWS address at https://autodiscover.&lt;domain&gt;/EWS/Exchange.asmx,
        /// which is offered to the callback as a redirection.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, Func<string, bool> redirectionUrlValidationCallback)
        {
            Trace("AutodiscoverRequest", "GetUserSettings " + emailAddress);
            if (!Organisation.IsMailbox(emailAddress))
                throw new AutodiscoverLocalException("The Autodiscover service couldn't be located for " + emailAddress + ".");
            var url = "https://autodiscover." + emailAddress.Substring(emailAddress.IndexOf('@') + 1) + "/EWS/Exchange.asmx";
            // The callback is asked every time, whereas the EWS Managed API asks it only when
            // Autodiscover is actually redirected.
            if (!redirectionUrlValidationCallback(url))
                throw new AutodiscoverLocalException("Autodiscover blocked a potentially insecure redirection to " + url + ".");
            Url = new Uri(url);
            Trace("AutodiscoverResponse", "ExternalEwsUrl " + url);
        }

        public FindItemsResults<Appointment> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            var target = parentFolderId.MailboxAddress;
            return Call("FindItem CalendarView " + calendarView.StartDate + " - " + calendarView.EndDate, target, acting =>
                new FindItemsResults<Appointment>(Organisation.Calendar(target ?? acting)
                    .Where(a => a.Start < calendarView.EndDate && a.End > calendarView.StartDate)
                    .OrderBy(a => a.Start)
                    .Select(a => a.CopyFor(this))
                    .ToList()));
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            var target = parentFolderId.MailboxAddress;
            // Only an IsEqualTo filter naming an extended property works here, and other filters
            // fail on these casts, whereas the real service takes any search filter.
            var filter = (SearchFilter.IsEqualTo)searchFilter;
            return Call("FindItem IsEqualTo " + filter.Value, target, acting =>
                new FindItemsResults<Item>(Organisation.Calendar(target ?? acting)
                    .Where(a => Equals(a.PropertyValue((ExtendedPropertyDefinition)filter.PropertyDefinition), filter.Value))
                    .Take(view.PageSize)
                    .Select(a => (Item)a.CopyFor(this))
                    .ToList()));
        }

        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            return Call("ResolveNames " + nameToResolve, null, acting =>
            {
                var collection = new NameResolutionCollection();
                // Only a full SMTP address resolves, with an empty phone list, whereas Exchange
                // also matches partial names in contacts and the directory.
                if (Organisation.IsMailbox(nameToResolve))
                {
                    var name = Organisation.DisplayName(nameToResolve);
                    collection.Items.Add(new NameResolution
                    {
                        Mailbox = new EmailAddress { Name = name, Address = nameToResolve },
                        Contact = new Contact { DisplayName = name, PhoneNumbers = new PhoneNumberDictionary() }
                    });
                }
                return collection;
            });
        }

        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            // The count is fixed at one, whatever folder or view is given.
            return Call("FindFolder " + parentFolderName, null, acting => new FindFoldersResults { TotalCount = 1 });
        }
    }
}
