/*
 * Sets up StructureMap and adapts it to MVC's dependency resolver. Initialize registers types from
 * the calling assembly by the default naming conventions and returns the global container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using ExchangeCloudConnector.Helpers;
using NLog;
using StructureMap;

namespace ExchangeCloudConnector
{
    public static class IoC
    {
        public static IContainer Initialize()
        {
            ObjectFactory.Initialize(x => x.Scan(scan =>
            {
                scan.TheCallingAssembly();
                scan.WithDefaultConventions();
            }));

            return ObjectFactory.Container;
        }
    }

    public class SmDependencyResolver : IDependencyResolver
    {
        private readonly IContainer _container;

        public SmDependencyResolver(IContainer container)
        {
            _container = container;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                return null;
            }

            try
            {
                // Abstract types and interfaces go through TryGetInstance, which gives null when
                // nothing is registered, while concrete types are built by GetInstance. Any
                // exception also becomes null, which lets MVC fall back to its own default for
                // that service.
                return serviceType.IsAbstract || serviceType.IsInterface
                           ? _container.TryGetInstance(serviceType)
                           : _container.GetInstance(serviceType);
            }
            catch
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return _container.GetAllInstances(serviceType).Cast<object>();
        }
    }
}
