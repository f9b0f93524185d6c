using Microsoft.Extensions.DependencyInjection;
using Plugin.Vision.Camera.Hikvision.Services;
using Prism.Ioc;
using SDM.Core.Abstractions;
using SDM.Plugin.SDK.Diagnostics;
using SDM.Vision.Abstractions;
using SDM.Vision.Models;
using Xunit;

namespace Plugin.Vision.Camera.Hikvision.Tests
{
    public class HikvisionCameraTests : ILogService
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so this list starts empty in
        /// every test, and Assert.Single can count only that test's warnings.
        /// </summary>
        private readonly List<string> _warnings = new();

        void ILogService.Warn(string message) => _warnings.Add(message);

        private IContainerExtension Host()
        {
            var container = new ContainerExtension();
            container.Populate(new ServiceCollection().AddSingleton<ILogService>(this));
            // Only RegisterTypes is called here, not OnInitialized as in Program.cs, so these
            // tests cover registration alone.
            new HikvisionCameraModule().RegisterTypes(container);
            return container;
        }

        /// <summary>
        /// Resolving without a name returns the plain, unkeyed registration.
        /// </summary>
        private ICameraFactory Factory() => (ICameraFactory)Host().Resolve(typeof(ICameraFactory));

        private ICamera Camera() => Factory().CreateCamera("cam1", "SN1", "Camera 1");

        [Fact]
        public void ModuleRegistersOneFactoryPlainAndByName()
        {
            var host = Host();
            var factory = (ICameraFactory)host.Resolve(typeof(ICameraFactory));
            Assert.IsType<HikvisionCameraFactory>(factory);
            // Assert.Same requires the keyed and the plain lookups to return one and the same
            // factory instance, not two singletons.
            Assert.Same(factory, host.Resolve(typeof(ICameraFactory), "Hikvision"));
            Assert.Equal("Hikvision", factory.CameraType);
        }

        [Fact]
        public void EnumerateFindsNoneAndWarns()
        {
            Assert.Empty(Factory().EnumerateCameras());
            // A single call to EnumerateCameras must log exactly one warning.
            Assert.Single(_warnings);
        }

        [Fact]
        public async Task ConnectsInSimulationAndCapturesMono8Frames()
        {
            var camera = Camera();
            // The cast throws if the camera does not implement ISimulationAware, which fails the
            // test.
            var simulation = (ISimulationAware)camera;
            var raised = new List<CapturedImage>();
            camera.ImageCaptured += (_, image) => raised.Add(image);
            // SimulationReason must be null before connecting and set once ConnectAsync succeeds
            // in simulation, which still returns true.
            Assert.Null(simulation.SimulationReason);
            Assert.True(await camera.ConnectAsync());
            Assert.True(simulation.IsSimulated);
            Assert.NotNull(simulation.SimulationReason);
            var first = await camera.CaptureAsync();
            var second = await camera.CaptureAsync();
            // With no settings made, a simulated frame is 1280×1024 with 1 channel at 8 bits per
            // pixel.
            Assert.Equal((1280, 1024, 1, 8), (first.Width, first.Height, first.Channels, first.BitsPerPixel));
            // Each single capture raises the frame number by one and also raises ImageCaptured, so
            // the event list holds exactly those two images in order.
            Assert.Equal(first.FrameNumber + 1, second.FrameNumber);
            Assert.Equal(new[] { first, second }, raised);
            await camera.DisconnectAsync();
        }

        [Fact]
        public async Task SettingsMadeBeforeConnectShowInParams()
        {
            var camera = Camera();
            // Values set before ConnectAsync must survive the connect and show in GetParams. The
            // ROI also sets the captured size, so the frame comes out at 640×480.
            camera.SetExposure(5000);
            camera.SetGain(2.5);
            Assert.True(camera.SetFrameRate(30));
            Assert.True(camera.SetImageRoi(new CameraRoi { OffsetX = 8, OffsetY = 4, Width = 640, Height = 480 }));
            Assert.True(camera.SetTriggerMode(new CameraTriggerSettings { Mode = "On", Source = "Line1", Activation = "Rising" }));
            await camera.ConnectAsync();
            var p = camera.GetParams();
            Assert.Equal((5000d, 2.5, 30d), (p.ExposureUs, p.Gain, p.FrameRate));
            Assert.Equal((8, 4, 640, 480), (p.OffsetX, p.OffsetY, p.Width, p.Height));
            Assert.Equal(("On", "Line1", "Rising"), (p.TriggerMode, p.TriggerSource, p.TriggerActivation));
            var image = await camera.CaptureAsync();
            Assert.Equal((640, 480), (image.Width, image.Height));
        }

        [Fact]
        public async Task StreamsFramesUntilStopped()
        {
            var camera = Camera();
            var frames = 0;
            camera.ImageCaptured += (_, _) => frames++;
            await camera.ConnectAsync();
            await camera.StartContinuousAsync();
            // Polls every 100 ms, at most 300 times (about 30 s), until three frames have arrived.
            // If the wait times out, the later check stopped >= 3 fails.
            for (var i = 0; i < 300 && frames < 3; i++) await Task.Delay(100);
            await camera.StopContinuousAsync();
            // Waiting one second lets any frame already in flight arrive. A second wait then
            // checks that no more frames come once streaming has stopped.
            await Task.Delay(1000);
            var stopped = frames;
            Assert.True(stopped >= 3);
            await Task.Delay(1000);
            Assert.Equal(stopped, frames);
        }
    }
}
