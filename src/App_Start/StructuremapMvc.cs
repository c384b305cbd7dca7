/*
 * Start gives MVC a dependency resolver wrapped around the container that IoC.Initialize returns.
 */
using System.Web.Mvc;

namespace ExchangeCloudConnector.App_Start
{
    public static class StructuremapMvc
    {
        public static void Start() {
            DependencyResolver.SetResolver(new SmDependencyResolver(IoC.Initialize()));
        }
    }
}
