/*
 * Registers the camera factory with the Prism container when the module loads. It builds a
 * separate ServiceCollection that holds the factory as a singleton, exposed as ICameraFactory both
 * plainly and under the key "Hikvision", then copies those registrations into the container.
 */
using Plugin.Vision.Camera.Hikvision.Services;
using Microsoft.Extensions.DependencyInjection;
using Prism.Modularity;
using Prism.Ioc;
using SDM.Plugin.SDK;
using SDM.Plugin.SDK.Registration;
using SDM.Vision.Abstractions;
using SDM.Core.Abstractions;

namespace Plugin.Vision.Camera.Hikvision
{
    [AutoRegister]
    public class HikvisionCameraModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var services = new ServiceCollection();
            services.AddSingleton<HikvisionCameraFactory>();
            services.AddSingletonAlias<ICameraFactory, HikvisionCameraFactory>();
            services.AddKeyedSingletonAlias<ICameraFactory, HikvisionCameraFactory>("Hikvision");

            ((IContainerExtension)containerRegistry).Populate(services);
        }

        public void OnInitialized(IContainerProvider containerProvider) { }
    }
}
