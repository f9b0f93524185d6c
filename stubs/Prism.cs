// Stand-in for Prism, not served here: the types the plugin uses, with a container on Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }
}

namespace Prism.Ioc
{
    /// <summary>
    /// Empty in this stub, unlike Prism's IContainerRegistry, which declares the Register methods;
    /// here registrations arrive only through Populate.
    /// </summary>
    public interface IContainerRegistry { }

    public interface IContainerProvider
    {
        object Resolve(Type type, string name = null);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        void Populate(IServiceCollection services);
    }

    public class ContainerExtension : IContainerExtension
    {
        private readonly IServiceCollection _services = new ServiceCollection();
        private ServiceProvider _provider;

        public void Populate(IServiceCollection services)
        {
            foreach (var descriptor in services) _services.Add(descriptor);
        }

        public object Resolve(Type type, string name = null)
        {
            _provider ??= _services.BuildServiceProvider();
            return name == null ? _provider.GetRequiredService(type) : _provider.GetRequiredKeyedService(type, name);
        }
    }
}
