/*
 * Holds one resolved Exchange user: the mailbox address, its contact record and its phone numbers.
 */
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Models
{
    public class ExchangeUser
    {
        public EmailAddress Mailbox { get; set; }
        public Contact Contact { get; set; }
        public PhoneNumberDictionary PhoneNumbers { get; set; }
    }
}
