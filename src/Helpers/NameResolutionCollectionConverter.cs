/*
 * Maps Exchange name-resolution results to ExchangeUser objects, one per resolution, copying the
 * mailbox, the contact and that contact's phone numbers.
 */
using System.Collections.Generic;
using System.Linq;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    public class NameResolutionCollectionConverter
    {
        public virtual List<ExchangeUser> ConvertNameResolutionCollection(NameResolutionCollection collection)
        {
            // A null collection gives an empty list, so callers never receive null.
            if (collection == null)
            {
                return new List<ExchangeUser>();
            }
            return
                (from NameResolution resolution in collection
                 select new ExchangeUser { Mailbox = resolution.Mailbox, Contact = resolution.Contact, PhoneNumbers = resolution.Contact.PhoneNumbers }).
                    ToList();
        }
    }
}
