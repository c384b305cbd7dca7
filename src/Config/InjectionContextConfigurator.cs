/*
 * Registers services in the StructureMap ObjectFactory: site configuration read from the
 * siteConfiguration section, a logger wrapper around NLog's Global logger, and per-request
 * Exchange service objects. SetupContext must run before any of these types is resolved.
 * CreateExchangeService itself resolves SiteConfiguration, so that registration is what the
 * Exchange service factory depends on.
 */
using System;
using System.Configuration;
using ExchangeCloudConnector.Helpers;
using Microsoft.Exchange.WebServices.Data;
using StructureMap;
using StructureMap.Configuration.DSL;
using StructureMap.Configuration.DSL.Expressions;

namespace ExchangeCloudConnector.Config
{
    public static class InjectionContextConfigurator
    {
        public static void SetupContext(bool test = false)
        {


            ObjectFactory.Configure(c =>
                {
                    c.For<SiteConfiguration>()
                     .Use(x => ConfigurationManager.GetSection("siteConfiguration") as SiteConfiguration);
                });

            ObjectFactory.Configure(c =>
                {
                    c.For<LoggerWrapper>().Use(x => new LoggerWrapper(NLog.LogManager.GetLogger("Global")));
                });

            ObjectFactory.Configure(c =>
                {
                    // With test false, the ExchangeService is scoped to the HTTP context, which
                    // requires a live web request. With test true, hybrid scoping is used, which
                    // falls back to thread-local storage outside a request.
                    HttpScoping(c.For<ExchangeService>(), test)
                        .Use(CreateExchangeService);
                });

            ObjectFactory.Configure(c =>
                {
                    // The wrapper always gets hybrid scoping, because true is passed here whatever
                    // the test flag is.
                    HttpScoping(c.For<IExchangeService>(), true)
                        .Use<ExchangeServiceWrapper>();
                });

        }

        private static CreatePluginFamilyExpression<T> HttpScoping<T>(CreatePluginFamilyExpression<T> createPluginFamilyExpression, bool test)
        {
            if (test)
                return createPluginFamilyExpression.HybridHttpOrThreadLocalScoped();

            return createPluginFamilyExpression.HttpContextScoped();
        }

        /// <summary>
        /// A missing exchangeVersion setting, or one that names no ExchangeVersion member, falls
        /// back to Exchange2007_SP1. Credentials come from the configured user name and the
        /// Password getter's decrypted value.
        /// </summary>
        public static ExchangeService CreateExchangeService()
        {
            var config = ObjectFactory.GetInstance<SiteConfiguration>();
            ExchangeVersion version;
            if (!Enum.TryParse(config.ExchangeVersion, out version))
                version = ExchangeVersion.Exchange2007_SP1;
            
            var service = new ExchangeService(version);
            service.Credentials = new WebCredentials(config.UserName, config.Password);

            return service;
        }



    }
}
