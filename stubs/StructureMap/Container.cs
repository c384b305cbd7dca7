// Stand-in for the StructureMap 2.x container API: registrations, scopes and auto-wiring.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;

namespace StructureMap
{
    public interface IContainer
    {
        T GetInstance<T>();
        object GetInstance(Type pluginType);
        object TryGetInstance(Type pluginType);
        IList GetAllInstances(Type pluginType);
    }

    internal enum Scope { PerRequest, Singleton, HttpContext, Hybrid }

    /// <summary>One plugin type's default instance: how it is built and how long it lives.</summary>
    internal class InstanceFamily
    {
        [ThreadStatic] private static Dictionary<InstanceFamily, object> threadInstances;
        private readonly object singletonLock = new object();
        private object singleton;

        public Scope Scope;
        public Func<IContext, object> Factory;

        public object Get(IContext context)
        {
            switch (Scope)
            {
                case Scope.Singleton:
                    lock (singletonLock)
                        return singleton ?? (singleton = Factory(context));
                case Scope.HttpContext:
                    if (HttpContext.Current == null)
                        throw new StructureMapException("An HttpContext-scoped instance was asked for outside a web request");
                    return FromHttpContext(context);
                case Scope.Hybrid:
                    if (HttpContext.Current != null)
                        return FromHttpContext(context);
                    if (threadInstances == null)
                        threadInstances = new Dictionary<InstanceFamily, object>();
                    object instance;
                    if (!threadInstances.TryGetValue(this, out instance))
                        threadInstances[this] = instance = Factory(context);
                    return instance;
                default:
                    return Factory(context);
            }
        }

        private object FromHttpContext(IContext context)
        {
            var items = HttpContext.Current.Items;
            return items[this] ?? (items[this] = Factory(context));
        }
    }

    public class Container : IContainer, IContext
    {
        private readonly Dictionary<Type, InstanceFamily> families = new Dictionary<Type, InstanceFamily>();

        public void Configure(Action<ConfigurationExpression> action)
        {
            var expression = new ConfigurationExpression(this);
            action(expression);
            expression.ApplyScans();
        }

        internal InstanceFamily Family(Type pluginType)
        {
            lock (families)
            {
                InstanceFamily family;
                if (!families.TryGetValue(pluginType, out family))
                    families[pluginType] = family = new InstanceFamily { Factory = c => Build(pluginType) };
                return family;
            }
        }

        private InstanceFamily FindFamily(Type pluginType)
        {
            lock (families)
            {
                InstanceFamily family;
                return families.TryGetValue(pluginType, out family) ? family : null;
            }
        }

        public T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        /// <summary>
        /// The registered default; else an unregistered concrete class built through its greediest
        /// public constructor (once, for a [PluginFamily(IsSingleton = true)] class).
        /// </summary>
        public object GetInstance(Type pluginType)
        {
            if (pluginType == typeof(IContainer) || pluginType == typeof(IContext))
                return this;

            var family = FindFamily(pluginType);
            if (family != null)
                return family.Get(this);

            if (pluginType.IsAbstract || pluginType.IsInterface)
                throw new StructureMapException("No default instance is registered for " + pluginType.FullName);

            var attribute = (PluginFamilyAttribute)Attribute.GetCustomAttribute(pluginType, typeof(PluginFamilyAttribute));
            if (attribute != null && attribute.IsSingleton)
            {
                family = Family(pluginType);
                family.Scope = Scope.Singleton;
                return family.Get(this);
            }

            return Build(pluginType);
        }

        public object TryGetInstance(Type pluginType)
        {
            return pluginType == typeof(IContainer) || FindFamily(pluginType) != null ? GetInstance(pluginType) : null;
        }

        /// <summary>
        /// At most the default instance comes back, whereas StructureMap returns every instance
        /// registered for the plugin type.
        /// </summary>
        public IList GetAllInstances(Type pluginType)
        {
            var family = FindFamily(pluginType);
            return family == null ? new ArrayList() : new ArrayList { family.Get(this) };
        }

        internal object Build(Type concreteType)
        {
            var constructor = concreteType.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new StructureMapException("No public constructor on " + concreteType.FullName);

            var arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                throw new StructureMapException("Unable to build " + concreteType.FullName, e.InnerException);
            }
        }
    }
}
