/*
 * Creates the simulated Hikvision camera drivers and reports which cameras are available, with the
 * shared logger handed to each camera.
 */
using System.Collections.Generic;
using Plugin.Vision.Camera.Hikvision.Drivers;
using SDM.Core.Abstractions;
using SDM.Plugin.SDK.Registration;
using SDM.Vision.Abstractions;


namespace Plugin.Vision.Camera.Hikvision.Services
{
    [Named<ICameraFactory>("Hikvision")]
    [Singleton<ICameraFactory>]
    public class HikvisionCameraFactory : ICameraFactory
    {
        private readonly ILogService _logger;

        public string CameraType => "Hikvision";

        public HikvisionCameraFactory(ILogService logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The name argument is ignored, and the connection string becomes the camera's serial
        /// number.
        /// </summary>
        public ICamera CreateCamera(string id, string connectionString, string name)
        {
            return new HikvisionCamera(_logger, id, connectionString);
        }

        /// <summary>
        /// Logs a warning and always returns an empty list, so discovery never finds a camera;
        /// cameras can only come from CreateCamera.
        /// </summary>
        public IReadOnlyList<CameraEnumInfo> EnumerateCameras()
        {
            _logger.Warn("海康SDK未安装，无法枚举相机");
            return new List<CameraEnumInfo>();
        }
    }
}
