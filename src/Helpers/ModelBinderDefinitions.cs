/*
 * Registers the custom MVC model binders for the four booking request types. Three binders come
 * from the StructureMap container and GetBookingsBinder is created directly.
 */
using System.Web.Mvc;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Factories;
using ExchangeCloudConnector.Models;
using StructureMap;

namespace ExchangeCloudConnector.Helpers
{
    [PluginFamily(IsSingleton = true)]
    public class ModelBinderDefinitions
    {
        /// <summary>
        /// Guards against a second registration, since adding a binder for a type that is already
        /// registered throws. Because the class is a container singleton, one flag covers every
        /// caller.
        /// </summary>
        private bool configured;

        public void DefineBindings()
        {
            if (!configured)
            {
                ModelBinders.Binders.Add(typeof(GetBookingsRequest), new GetBookingsBinder());
                ModelBinders.Binders.Add(typeof(AddBookingRequest), ObjectFactory.GetInstance<AddBookingBinder>());
                ModelBinders.Binders.Add(typeof(EditBookingRequest), ObjectFactory.GetInstance<EditBookingBinder>());
                ModelBinders.Binders.Add(typeof (DeleteBookingRequest), ObjectFactory.GetInstance<DeleteBookingBinder>());
                configured = true;
            }
        }
    }
}
