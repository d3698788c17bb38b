// Stand-in for the Furion framework (not served here): only the members this library calls.
using Furion;
using Furion.DependencyInjection;

namespace Furion.DependencyInjection
{
    /// <summary>Marks a class (or an interface it implements) for transient registration by AddInject.</summary>
    public interface ITransient { }

    /// <summary>Marks a class (or an interface it implements) for singleton registration by AddInject.</summary>
    public interface ISingleton { }

    /// <summary>Marker kept for compatibility; AddInject never registers it as a service type.</summary>
    public interface IPrivateDependency { }
}

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>Registers the application's marked classes.</summary>
    public static class InjectServiceCollectionExtensions
    {
        private static readonly HashSet<Type> NotServiceTypes = new()
        {
            typeof(ITransient), typeof(ISingleton), typeof(IPrivateDependency),
            typeof(IDisposable), typeof(IAsyncDisposable),
        };

        /// <summary>
        /// Adds IHttpContextAccessor, then registers every concrete, non-generic class of
        /// <see cref="App.EffectiveTypes"/> that implements ITransient or ISingleton
        /// (directly or through an interface) against each of its other interfaces, or against
        /// itself when it has none, with the marker's lifetime. Records the collection for App.
        /// </summary>
        public static IServiceCollection AddInject(this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);
            services.AddHttpContextAccessor();

            foreach (var type in App.EffectiveTypes)
            {
                if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition) continue;

                ServiceLifetime lifetime;
                if (typeof(ISingleton).IsAssignableFrom(type)) lifetime = ServiceLifetime.Singleton;
                else if (typeof(ITransient).IsAssignableFrom(type)) lifetime = ServiceLifetime.Transient;
                else continue;

                var serviceTypes = type.GetInterfaces().Where(i => !NotServiceTypes.Contains(i)).ToList();
                if (serviceTypes.Count == 0) serviceTypes.Add(type);

                foreach (var serviceType in serviceTypes)
                {
                    var already = services.Any(d => d.ServiceType == serviceType && d.ImplementationType == type);
                    if (!already) services.Add(new ServiceDescriptor(serviceType, type, lifetime));
                }
            }

            App.RecordServices(services);
            return services;
        }
    }
}
