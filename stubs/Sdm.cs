// Stand-in for the SDM host's SDK (SDM.*): only the members the plugin calls.
using Microsoft.Extensions.DependencyInjection;
using SDM.Core.Abstractions;
using SDM.Vision.Models;

namespace SDM.Core.Abstractions
{
    public interface ILogService
    {
        void Warn(string message);
    }
}

namespace SDM.Plugin.SDK.Diagnostics
{
    public interface ISimulationAware
    {
        bool IsSimulated { get; }
        string SimulationReason { get; }
    }
}

namespace SDM.Plugin.SDK.Registration
{
    public class AutoRegisterAttribute : Attribute { }

    public class SingletonAttribute<TService> : Attribute { }

    public class NamedAttribute<TService> : Attribute
    {
        public NamedAttribute(string name) { }
    }

    public static class ServiceCollectionAliasExtensions
    {
        public static void AddSingletonAlias<TService, TImplementation>(this IServiceCollection services)
            => services.AddSingleton(typeof(TService), provider => provider.GetRequiredService<TImplementation>());

        public static void AddKeyedSingletonAlias<TService, TImplementation>(this IServiceCollection services, object key)
            => services.AddKeyedSingleton(typeof(TService), key, (provider, _) => provider.GetRequiredService<TImplementation>());
    }
}

namespace SDM.Vision.Models
{
    public class CapturedImage { public byte[] Data; public int Width, Height, Channels, BitsPerPixel; public string CameraId; public long FrameNumber; public DateTime Timestamp; }

    public class CameraParams { public int Width, Height, OffsetX, OffsetY, WidthMax, HeightMax, WidthMin, HeightMin, ExposureDecimalPlaces, GainDecimalPlaces, FrameRateDecimalPlaces, RoiIncrement; public double ExposureUs, ExposureMinUs, ExposureMaxUs, ExposureIncrementUs, Gain, GainMin, GainMax, GainIncrement, FrameRate, FrameRateMin, FrameRateMax, FrameRateIncrement; public string TriggerMode, TriggerSource, TriggerActivation; public bool SupportsRoi, SupportsFeaturePersistence, SupportsLineOutput; }

    public class CameraRoi { public int OffsetX, OffsetY, Width, Height; }

    public class CameraTriggerSettings { public string Mode, Source, Activation; }
}

namespace SDM.Vision.Abstractions
{
    public class CameraEnumInfo { }

    public interface ICameraFactory
    {
        string CameraType { get; }
        ICamera CreateCamera(string id, string connectionString, string name);
        IReadOnlyList<CameraEnumInfo> EnumerateCameras();
    }

    public interface ICamera
    {
        string Id { get; }
        string SerialNo { get; }
        event EventHandler<CapturedImage> ImageCaptured;
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<CapturedImage> CaptureAsync();
        Task StartContinuousAsync();
        Task StopContinuousAsync();
        void SetExposure(double exposureUs);
        void SetGain(double gain);
        bool SetFrameRate(double frameRate);
        bool SetImageRoi(CameraRoi roi);
        bool SetTriggerMode(CameraTriggerSettings settings);
        CameraParams GetParams();
    }

    public abstract class CameraBase : ICamera
    {
        protected readonly ILogService Logger;
        protected int OffsetXCore, OffsetYCore, WidthCore, HeightCore;
        protected double ExposureUsCore, GainCore, FrameRateCore;
        protected CameraTriggerSettings TriggerSettingsCore = new();
        protected bool IsContinuousCore;
        protected long FrameNumberCore;

        protected CameraBase(ILogService logger) => Logger = logger;

        public abstract string Id { get; }
        public abstract string SerialNo { get; }
        public event EventHandler<CapturedImage> ImageCaptured;

        protected abstract Task<bool> ConnectCoreAsync(CancellationToken ct);
        protected abstract Task DisconnectCoreAsync(CancellationToken ct = default);
        protected abstract Task<CapturedImage> CaptureCoreAsync(CancellationToken ct);
        protected abstract Task StartContinuousCoreAsync(CancellationToken ct);
        protected abstract Task StopContinuousCoreAsync(CancellationToken ct);
        public abstract CameraParams GetParams();

        public Task<bool> ConnectAsync() => ConnectCoreAsync(default);

        public async Task DisconnectAsync() { await StopContinuousAsync(); await DisconnectCoreAsync(); }

        public Task<CapturedImage> CaptureAsync() => CaptureCoreAsync(default);

        public Task StartContinuousAsync() { IsContinuousCore = true; return StartContinuousCoreAsync(default); }

        public Task StopContinuousAsync() { IsContinuousCore = false; return StopContinuousCoreAsync(default); }

        public virtual void SetExposure(double exposureUs) => ExposureUsCore = exposureUs;

        public virtual void SetGain(double gain) => GainCore = gain;

        public virtual bool SetFrameRate(double frameRate) { FrameRateCore = frameRate; return true; }

        public virtual bool SetImageRoi(CameraRoi roi) { (OffsetXCore, OffsetYCore, WidthCore, HeightCore) = (roi.OffsetX, roi.OffsetY, roi.Width, roi.Height); return true; }

        public virtual bool SetTriggerMode(CameraTriggerSettings settings) { TriggerSettingsCore = settings; return true; }

        protected void RaiseImageCaptured(CapturedImage image) => ImageCaptured?.Invoke(this, image);
    }
}
