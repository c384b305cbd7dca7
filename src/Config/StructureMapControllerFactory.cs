/*
 * Lets MVC create controllers through the StructureMap ObjectFactory, so their constructor
 * dependencies are injected; a null controller type yields null.
 */
using System;
using System.Web.Mvc;
using System.Web.Routing;
using StructureMap;

namespace ExchangeCloudConnector.Config
{
    public class StructureMapControllerFactory : DefaultControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            if (controllerType == null)
                return null;
            try
            {
                // The as Controller cast yields null for a resolved type that implements
                // IController without deriving from Controller.
                return ObjectFactory.GetInstance(controllerType) as Controller;
            }
            catch (StructureMapException)
            {
                throw;
            }
        }
    }
}
