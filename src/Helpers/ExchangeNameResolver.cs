/*
 * Resolves an email address to an ExchangeUser through Exchange name resolution, caching results
 * in a static dictionary shared by every instance until ClearCache is called.
 */
using System.Collections.Concurrent;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Models;
using System.Linq;
using StructureMap;

namespace ExchangeCloudConnector.Helpers
{
    [PluginFamily(IsSingleton = true)]
    public class ExchangeNameResolver
    {
        /// <summary>
        /// Keyed by the name exactly as passed, so names differing only in case are cached
        /// separately although matching ignores case.
        /// </summary>
        static ConcurrentDictionary<string, ExchangeUser> cache = new ConcurrentDictionary<string,ExchangeUser>();

        private readonly IContainer context;

        public static void ClearCache()
        {
            cache.Clear();
        }

        private static ExchangeUser Memoize(string name, System.Func<string, ExchangeUser> func)
        {
            // Failures are not cached: if func throws, nothing is stored and the next call for
            // that name queries Exchange again.
            if (!cache.ContainsKey(name))
            {
                cache[name] = func(name);
            }
            return cache[name];
        }

        public ExchangeNameResolver(IContainer context)
        {
            this.context = context;
        }

        public virtual ExchangeUser ResolveName(string name)
        {
            if (name == null)
            {
				throw new ExchangeUserNotFoundException("Unable to lookup user with null name");
            }

            // Both are fetched from the container on each call, even when the cache already holds
            // the name.
            var exchangeService = context.GetInstance<IExchangeService>();
            var nameResolutionConverter = context.GetInstance<NameResolutionCollectionConverter>();

            return Memoize(name, x =>
                    {
                        var response = exchangeService.ResolveName(x, Microsoft.Exchange.WebServices.Data.ResolveNameSearchLocation.ContactsThenDirectory, true);
                        var mailboxes = nameResolutionConverter.ConvertNameResolutionCollection(response);
                        // Keeps only mailboxes whose address equals the requested name ignoring
                        // case, so a display-name or partial match is rejected.
                        var result = from mailbox in mailboxes where mailbox.Mailbox.Address.ToLowerInvariant().Equals(name.ToLowerInvariant()) select mailbox;
                        var returnValue = result.FirstOrDefault();

                        if (returnValue != null)
                        {
                            return returnValue;
                        }
                        throw new ExchangeUserNotFoundException("The following resource or user could not be found: " + name);
                    });
        }
    }
}
