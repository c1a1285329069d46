using System.Drawing;

namespace GALMEZA.Vision.Camera.Interfaces
{
    /// <summary>
    /// Interface for a base Camera <para/>
    /// A camera is registered in software from a camera serial number. It is required to register a camera before connecting. <para/>
    /// The registered camera can then connect to any available camera with the matching serial number from the user input...<para/>
    /// ...during the connection process, the camera will be updated with its the Camera controls upon connection.
    /// </summary>
    public interface IBaseCamera : ICameraPresetProperties, ICameraAOIProperties, ICameraFlipProperties, ICameraPixelTypeProperties
    {
        /// <summary>
        /// Action handler to carry out when camera is connected
        /// </summary>
        public event OnCameraConnected OnConnected;
        /// <summary>
        /// Action handler to carry out when camera is disconnected
        /// </summary>
        public event OnCameraDisconnected OnDisconnected;
        /// <summary>
        /// Action handler to carry out when camera grabs an image and has been processed
        /// </summary>
        public event OnImageGrabbedEvent OnImageGrabbed;
        /// <summary>
        /// Action handler to carry out when camera's grab process encounters an error
        /// </summary>
        public event OnImageGrabErrorEvent OnImageGrabError;
        /// <summary>
        /// Action handler to carry out when camera has a connection event with the external application occurs leading to the loss of the active connection
        /// </summary>
        public event OnCameraConnectionLost OnConnectionLost;
        public string Name { get; set; }
        public string DeviceType { get; set; }
        /// <summary>
        /// Get-only. This is the same serial number every event of this camera passes to its
        /// handlers.
        /// </summary>
        public string SerialNumber { get; }
        public bool IsConnected { get; }
        public bool IsGrabbing { get; }

        /// <summary>
        /// Connect to the camera device with a provided serial number input string. Matching Camera should apply updated camera settable parameter from user if provided.
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera on the network</param>
        /// <param name="connectionTimeout">The network connection timeout in seconds</param>
        public void Connect(string serialNumber, int connectionTimeout);

        /// <summary>
        /// Disconnect from the device from the camera service
        /// </summary>
        public void Disconnect();

        /// <summary>
        /// Configure the BaseCameraProperties for the device
        /// </summary>
        public void ConfigureCamera(ICameraProperties cameraProps);

        /// <summary>
        /// Set the image orientation on the camera device
        /// </summary>
        /// <param name="flipX">True: flips the image horizontally</param>
        /// <param name="flipY">True: flips the image vertically</param>
        public void SetOrientation(bool flipX, bool flipY);

        /// <summary>
        /// Capture the current latest image from the camera
        /// </summary>
        /// <param name="timeout">Timeout in seconds</param>
        /// <returns>Returns a Bitmap image from the camera as a System.Drawing.Bitmap</returns>
        public Bitmap Capture(int timeout);

        /// <summary>
        /// Start live capture of the camera
        /// </summary>
        public void StartLiveCapture();

        /// <summary>
        /// Stop live capture of the camera
        /// </summary>
        public void StopLiveCapture();

        /// <summary>
        /// Evaluate if the camera should re-attempt connection when in a disconnected state
        /// </summary>
        public bool NeedsReconnection();

        /// <summary>
        /// Call to re-attempt a camera connection with the same serial provided from the Connect() call
        /// </summary>
        /// <returns>True: successful connection. False: unsuccessful connection, encountered an error during connection process</returns>
        public bool AttemptReconnection();
    }

    /// <summary>
    /// Values are nullable, and BaseCameraProperties copies a null as it is rather than keeping an
    /// earlier value.
    /// </summary>
    public interface ICameraAOIProperties
    {
        public int? Width { get; }
        public int? Height { get; }
        public int? OffsetX { get; }
        public int? OffsetY { get; }
    }

    /// <summary>
    /// Both flags default to false in every implementing model shown.
    /// </summary>
    public interface ICameraFlipProperties
    {
        public bool FlipX { get; }
        public bool FlipY { get; }
    }

    public interface ICameraPixelTypeProperties
    {
        /// <summary>
        /// Nullable int, the same key type as the map returned by
        /// ICameraService.GetAvailablePixelTypes.
        /// </summary>
        public int? PixelType { get; }
    }

    /// <summary>
    /// A read-only view. BaseCameraPresetProperties and BaseCameraProperties both implement it and
    /// can be built from it.
    /// </summary>
    public interface ICameraPresetProperties
    {
        public double Exposure { get; }
        public double Gain { get; }
        public double GainRed { get; }
        public double GainGreen { get; }
        public double GainBlue { get; }
        public double Gamma { get; }
        public int BinningX { get; }
        public int BinningY { get; }
        public BalanceWhiteAuto BalanceWhiteAuto { get; }
    }

    /// <summary>
    /// The settings that ReConfigureCamera changes: pixel type, flips and AOI.
    /// </summary>
    public interface ICameraSingleProperties : ICameraPixelTypeProperties, ICameraFlipProperties, ICameraAOIProperties
    {
    }

    /// <summary>
    /// Every camera setting: the preset group and the single properties.
    /// </summary>
    public interface ICameraProperties : ICameraPresetProperties, ICameraSingleProperties
    {
    }
}

namespace GALMEZA.Vision.Camera
{
    /// <summary>
    /// Off is 0, so an unset field of this type means white balance is off.
    /// </summary>
    public enum BalanceWhiteAuto
    {
        Off = 0,
        Once = 1,
        Continuous = 2,
        Unknown = 3,
    }

    /// <summary>
    /// Return is 0, so an unset value means failures are reported by return value instead of an
    /// exception.
    /// </summary>
    public enum ReturnHandling
    {
        Return = 0,
        ThrowException = 1,
    }
}
