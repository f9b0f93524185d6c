// Plays the SDM host: loads the plugin's modules into the stand-in container and runs one camera.
using Microsoft.Extensions.DependencyInjection;
using Plugin.Vision.Camera.Hikvision;
using Prism.Ioc;
using Prism.Modularity;
using SDM.Core.Abstractions;
using SDM.Plugin.SDK.Registration;
using SDM.Vision.Abstractions;

// Both a camera id and a serial number are required; with fewer arguments the usage text is
// printed and the process exits with code 1.
if (args.Length < 2)
{
    Console.WriteLine("usage: dotnet run --project example -- <camera id> <serial no>");
    return 1;
}

var container = new ContainerExtension();
// ConsoleLog is registered as the ILogService before any module runs, so the plugin's warnings
// print to the console.
container.Populate(new ServiceCollection().AddSingleton<ILogService, ConsoleLog>());
// Each type in the plugin assembly that carries AutoRegisterAttribute and implements IModule is
// created with its parameterless constructor, then registered and initialized in turn.
foreach (var type in typeof(HikvisionCameraModule).Assembly.GetTypes().Where(t => Attribute.IsDefined(t, typeof(AutoRegisterAttribute)) && typeof(IModule).IsAssignableFrom(t)))
{
    var module = (IModule)Activator.CreateInstance(type);
    module.RegisterTypes(container);
    module.OnInitialized(container);
}

var factory = (ICameraFactory)container.Resolve(typeof(ICameraFactory), "Hikvision");
Console.WriteLine($"{factory.CameraType}: {factory.EnumerateCameras().Count} camera(s) found");
// args[0] serves as both the camera id and its name, and the serial number is passed as the
// connection string.
var camera = factory.CreateCamera(args[0], args[1], args[0]);
await camera.ConnectAsync();
var image = await camera.CaptureAsync();
Console.WriteLine($"{camera.Id} {camera.SerialNo}: frame {image.FrameNumber}, {image.Width}x{image.Height}, mean {image.Data.Average(b => b):F1}");
await camera.DisconnectAsync();
return 0;

class ConsoleLog : ILogService
{
    public void Warn(string message) => Console.WriteLine("warning: " + message);
}
