// Stand-in for the StructureMap 2.x container API: the static ObjectFactory over one container.
using System;

namespace StructureMap
{
    public static class ObjectFactory
    {
        private static Container container = new Container();

        public static IContainer Container
        {
            get { return container; }
        }

        /// <summary>Starts afresh: every earlier registration and singleton is dropped.</summary>
        public static void Initialize(Action<ConfigurationExpression> action)
        {
            container = new Container();
            container.Configure(action);
        }

        public static void Configure(Action<ConfigurationExpression> action)
        {
            container.Configure(action);
        }

        public static T GetInstance<T>()
        {
            return container.GetInstance<T>();
        }

        public static object GetInstance(Type pluginType)
        {
            return container.GetInstance(pluginType);
        }
    }

    public class StructureMapException : Exception
    {
        public StructureMapException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>Marks a class that the container builds once ([PluginFamily(IsSingleton = true)]).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class PluginFamilyAttribute : Attribute
    {
        public bool IsSingleton { get; set; }
    }

    /// <summary>What a registration's factory is handed; the connector calls nothing on it.</summary>
    public interface IContext
    {
    }
}
