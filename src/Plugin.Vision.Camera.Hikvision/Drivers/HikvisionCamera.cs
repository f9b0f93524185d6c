/*
 * Implements a camera driver that never talks to hardware: connecting always switches it into
 * simulation mode, and every single or continuous capture yields a random 8-bit grayscale frame.
 * ConnectCoreAsync fills in a default frame size when none is set, and the capture paths read that
 * size. Captures go through CreateSimulatorImage and BuildImage, which also read the frame counter
 * held in the CameraBase state. Each frame is raised through RaiseImageCaptured before it is
 * returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SDM.Core.Abstractions;
using SDM.Plugin.SDK.Diagnostics;
using SDM.Vision.Models;
using SDM.Vision.Abstractions;

namespace Plugin.Vision.Camera.Hikvision.Drivers
{
    public class HikvisionCamera : CameraBase, ISimulationAware
    {
        /// <summary>
        /// Only ConnectCoreAsync sets this, and nothing resets it, so it stays true after a
        /// disconnect.
        /// </summary>
        private bool _isSimulated;

        public override string Id { get; }

        public override string SerialNo { get; }

        public bool IsSimulated => _isSimulated;

        /// <summary>
        /// Null until the first connect, then a fixed explanation that the connection fell back to
        /// simulated images.
        /// </summary>
        public string SimulationReason => _isSimulated
            ? "Hikvision SDK 未编译进当前产物，连接已降级为仿真图像"
            : null;

        /// <summary>
        /// The serial number is stored as given; the factory passes the connection string here.
        /// </summary>
        public HikvisionCamera(ILogService logger, string id, string serialNo)
            : base(logger)
        {
            Id = id;
            SerialNo = serialNo;
        }

        /// <summary>
        /// Always reports success, so callers cannot tell a simulated connection from a real one
        /// except through IsSimulated.
        /// </summary>
        protected override Task<bool> ConnectCoreAsync(CancellationToken ct)
        {
            _isSimulated = true;
            // If either dimension is non-positive, both are replaced, so a width of 640 with a
            // height of 0 becomes 1280×1024 and the 640 is lost.
            if (WidthCore <= 0 || HeightCore <= 0)
            {
                WidthCore = 1280;
                HeightCore = 1024;
            }

            Logger.Warn("海康SDK未编译进当前产物，相机连接降级为仿真模式: " + Id);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Nothing is held open, so there is nothing to release, and the simulation flag is left
        /// set.
        /// </summary>
        protected override Task DisconnectCoreAsync(CancellationToken ct = default)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The event fires before the return, so subscribers and the caller get the same image
        /// instance.
        /// </summary>
        protected override Task<CapturedImage> CaptureCoreAsync(CancellationToken ct)
        {
            var image = CreateSimulatorImage();
            RaiseImageCaptured(image);
            return Task.FromResult(image);
        }

        /// <summary>
        /// Returns at once, while frames are produced in the background until the token is
        /// cancelled or IsContinuousCore turns false, about one every 100 ms plus generation time.
        /// </summary>
        protected override Task StartContinuousCoreAsync(CancellationToken ct)
        {
            _ = Task.Run(async () =>
            {
                while (!ct.IsCancellationRequested && IsContinuousCore)
                {
                    var image = CreateSimulatorImage();
                    RaiseImageCaptured(image);
                    try
                    {
                        await Task.Delay(100, ct).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation during the wait ends the loop quietly instead of faulting
                        // the background task.
                        break;
                    }
                }
            }, ct);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing itself; the background loop only ends once it sees cancellation or
        /// IsContinuousCore false on its next check.
        /// </summary>
        protected override Task StopContinuousCoreAsync(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// These setters add nothing and only pass through to the base implementation.
        /// </summary>
        public override void SetExposure(double exposureUs)
        {
            base.SetExposure(exposureUs);
        }

        public override void SetGain(double gain)
        {
            base.SetGain(gain);
        }

        public override bool SetFrameRate(double frameRate)
        {
            return base.SetFrameRate(frameRate);
        }

        public override bool SetImageRoi(CameraRoi roi)
        {
            return base.SetImageRoi(roi);
        }

        public override bool SetTriggerMode(CameraTriggerSettings settings)
        {
            return base.SetTriggerMode(settings);
        }

        /// <summary>
        /// The maximum size is the current size, and every other limit is a fixed constant rather
        /// than a value read from a device.
        /// </summary>
        public override CameraParams GetParams()
        {
            return new CameraParams
            {
                Width = WidthCore,
                Height = HeightCore,
                OffsetX = OffsetXCore,
                OffsetY = OffsetYCore,
                WidthMax = WidthCore,
                HeightMax = HeightCore,
                WidthMin = 1,
                HeightMin = 1,
                ExposureUs = ExposureUsCore,
                ExposureMinUs = 100,
                ExposureMaxUs = 1000000,
                ExposureIncrementUs = 1,
                ExposureDecimalPlaces = 0,
                Gain = GainCore,
                GainMin = 0,
                GainMax = 24,
                GainIncrement = 0.01,
                GainDecimalPlaces = 2,
                FrameRate = FrameRateCore,
                FrameRateMin = 1,
                FrameRateMax = 120,
                FrameRateIncrement = 0.1,
                FrameRateDecimalPlaces = 1,
                RoiIncrement = 1,
                TriggerMode = TriggerSettingsCore.Mode,
                TriggerSource = TriggerSettingsCore.Source,
                TriggerActivation = TriggerSettingsCore.Activation,
                SupportsRoi = true,
                SupportsFeaturePersistence = true,
                SupportsLineOutput = true,
            };
        }

        /// <summary>
        /// Interlocked keeps frame numbers unique and increasing when the continuous loop and a
        /// single capture run at the same time; the timestamp is local time.
        /// </summary>
        private CapturedImage BuildImage(byte[] data) => new CapturedImage
        {
            Data = data,
            Width = WidthCore,
            Height = HeightCore,
            Channels = 1,
            BitsPerPixel = 8,
            CameraId = Id,
            FrameNumber = Interlocked.Increment(ref FrameNumberCore),
            Timestamp = DateTime.Now
        };

        private CapturedImage CreateSimulatorImage()
        {
            // One byte per pixel, so a 1280×1024 frame allocates 1,310,720 bytes.
            var buffer = new byte[WidthCore * HeightCore];
            var rand = new Random();
            for (int i = 0; i < buffer.Length; i++)
            {
                // The upper bound of Next is exclusive, so pixels range from 60 to 159.
                buffer[i] = (byte)rand.Next(60, 160);
            }
            return BuildImage(buffer);
        }
    }
}
