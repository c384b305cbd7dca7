// Stand-in for the StructureMap 2.x container API: the registration DSL and assembly scanning.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using StructureMap.Configuration.DSL;
using StructureMap.Configuration.DSL.Expressions;

namespace StructureMap.Configuration.DSL
{
    public class Registry
    {
        internal readonly Container Container;
        private readonly List<AssemblyScanner> scanners = new List<AssemblyScanner>();

        internal Registry(Container container)
        {
            Container = container;
        }

        public CreatePluginFamilyExpression<T> For<T>()
        {
            return new CreatePluginFamilyExpression<T>(Container, Container.Family(typeof(T)));
        }

        public void Scan(Action<AssemblyScanner> action)
        {
            var scanner = new AssemblyScanner();
            action(scanner);
            scanners.Add(scanner);
        }

        internal void ApplyScans()
        {
            scanners.ForEach(s => s.Apply(Container));
        }
    }
}

namespace StructureMap.Configuration.DSL.Expressions
{
    public class CreatePluginFamilyExpression<T>
    {
        private readonly Container container;
        private readonly InstanceFamily family;

        internal CreatePluginFamilyExpression(Container container, InstanceFamily family)
        {
            this.container = container;
            this.family = family;
        }

        /// <summary>One instance per web request.</summary>
        public CreatePluginFamilyExpression<T> HttpContextScoped()
        {
            family.Scope = Scope.HttpContext;
            return this;
        }

        /// <summary>One instance per web request, else one per thread.</summary>
        public CreatePluginFamilyExpression<T> HybridHttpOrThreadLocalScoped()
        {
            family.Scope = Scope.Hybrid;
            return this;
        }

        public void Use(Func<IContext, T> factory)
        {
            family.Factory = c => factory(c);
        }

        public void Use(Func<T> factory)
        {
            family.Factory = c => factory();
        }

        public void Use<TConcrete>() where TConcrete : T
        {
            family.Factory = c => container.Build(typeof(TConcrete));
        }
    }
}

namespace StructureMap
{
    public class ConfigurationExpression : Registry
    {
        internal ConfigurationExpression(Container container) : base(container) { }
    }

    public class AssemblyScanner
    {
        private readonly List<Assembly> assemblies = new List<Assembly>();
        private bool defaultConventions;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TheCallingAssembly()
        {
            assemblies.Add(Assembly.GetCallingAssembly());
        }

        /// <summary>Each interface IName is served by the class Name of the same namespace.</summary>
        public void WithDefaultConventions()
        {
            defaultConventions = true;
        }

        internal void Apply(Container container)
        {
            if (!defaultConventions)
                return;
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
            {
                var plugin = type.GetInterfaces().FirstOrDefault(i => i.Name == "I" + type.Name && i.Namespace == type.Namespace);
                if (plugin != null && !type.ContainsGenericParameters)
                    container.Family(plugin).Factory = c => container.Build(type);
            }
        }
    }
}
