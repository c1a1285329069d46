using GALMEZA.Vision.Camera.Interfaces;
using GALMEZA.Vision.Camera.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace GALMEZA.Vision.Camera
{
    /// <summary>
    /// Every event passes the serial number, so one handler attached to several cameras can tell
    /// which camera raised it.
    /// </summary>
    public delegate void OnCameraConnected(string serialNumber);
    public delegate void OnCameraConnectionLost(string serialNumber);
    public delegate void OnCameraDisconnected(string serialNumber);
    /// <summary>
    /// details carries the failure as text rather than as an exception object.
    /// </summary>
    public delegate void OnImageGrabErrorEvent(string serialNumber, string details);
    /// <summary>
    /// Carries one bitmap from one camera, whereas BitmapCollectionUpdatedEvent delivers several at
    /// once.
    /// </summary>
    public delegate void OnImageGrabbedEvent(string serialNumber, Bitmap bitmap);
    /// <summary>
    /// Each image arrives paired with its camera's serial number through RetrievedBitmapSet, so
    /// images from several cameras can be told apart.
    /// </summary>
    public delegate void BitmapCollectionUpdatedEvent(IEnumerable<RetrievedBitmapSet> bitmapSet);
}

namespace GALMEZA.Vision.Camera.Interfaces
{
    /// <summary>
    /// Base interface for incorporating camera into the service - e.g. USB/GigE/Mock, etc.
    /// </summary>
    public interface ICameraService : IDisposable
    {
        /// <summary>
        /// These mirror the events of IBaseCamera. The exception is single-image grabs, which reach
        /// service handlers only through OnBitmapCollectionUpdated.
        /// </summary>
        public event OnCameraConnected OnConnected;
        public event OnCameraDisconnected OnDisconnected;
        /// <summary>
        /// Reported apart from OnDisconnected, so a handler can tell a lost active connection from
        /// a requested Disconnect.
        /// </summary>
        public event OnCameraConnectionLost OnConnectionLost;
        public event OnImageGrabErrorEvent OnImageGrabError;
        public event BitmapCollectionUpdatedEvent OnBitmapCollectionUpdated;

        /// <summary>
        /// Collection of registered cameras in the camera service
        /// </summary>
        ObservableCollection<IBaseCamera> CameraCollection { get; set; }

        /// <summary>
        /// Call to register a camera into the service. 
        /// <para>Note: Cameras must be registered into the service before attemtping to perform an operation.</para>
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera to register</param>
        /// <param name="openDevice">True: Open the camera device on registration</param>
        void RegisterCamera(string serialNumber, bool openDevice);

        /// <summary>
        /// Call to deregister a camera from the service. This will also dispose of underlying camera objects/assemblies.
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera to deregister</param>
        void DeregisterCamera(string serialNumber);

        /// <summary>
        /// Call to deregister all cameras in the camera service. This will also dispose of underlying camera objects/assemblies
        /// </summary>
        void DeregisterAllCameras();

        /// <summary>
        /// Check if a camera is registered in the service
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera registered</param>
        /// <returns>True if the camera is registered in the service, false if not</returns>
        bool IsCameraRegistered(string serialNumber);

        /// <summary>
        /// Check if the camera is open for operating
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera opened</param>
        /// <param name="returnHandling">Specifies exception handling. When 'Return', functions will return expected value. When 'ThrowException', will throw an exception on fail.</param>
        /// <returns>True if the camera is open and can be operated on</returns>
        bool IsCameraOpen(string serialNumber, ReturnHandling returnHandling);

        /// <summary>
        /// Check if the camera is grabbing live/continuous images
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera grabbing continuous images</param>
        /// <param name="returnHandling">Specifies exception handling. When 'Return', functions will return expected value. When 'ThrowException', will throw an exception on fail.</param>
        /// <returns>True when camera is actively grabbing images on a continuous operation</returns>
        bool IsCameraGrabbing(string serialNumber, ReturnHandling returnHandling);

        /// <summary>
        /// Call to open a camera device
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera to open</param>
        void OpenCamera(string serialNumber);

        /// <summary>
        /// Call to close a camera device
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera to close</param>
        void CloseCamera(string serialNumber);

        /// <summary>
        /// Call to configure the camera, Note: For BaseCameraProperties, only set the settable properties. For valued perperties such as AOI and x/y offsets, you can run ConfigureCamera() twice. Once to set them to MIN, then to the required AOI
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera to configure</param>
        /// <param name="cameraProperties">The customer defined camera config properties</param>
        void ConfigureCamera(string serialNumber, ICameraProperties cameraProperties);

        /// <param name="serialNumber">The serial number of the camera to reconfigure the single events</param>
        /// <param name="cameraProperties">The customer defined camera single event properties</param>
        void ReConfigureCamera(string serialNumber, ICameraSingleProperties cameraProperties);

        /// <summary>
        /// Call to capture a camera image
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera to capture</param>
        /// <param name="captureTimeout">Set the camera timeout</param>
        /// <returns>Returns a Bitmap image from the camera as a System.Drawing.Bitmap</returns>
        Bitmap Capture(string serialNumber, int captureTimeout);

        /// <summary>
        /// Call to capture images from multiple cameras
        /// </summary>
        /// <param name="serialNumbers">An enumerable collection containing the serial numbers of the cameras to capture</param>
        /// <param name="captureTimeout">The capture timeout</param>
        /// <returns>A collection of the captured Bitmap images</returns>
        List<Bitmap> Capture(IEnumerable<string> serialNumbers, int captureTimeout);

        /// <summary>
        /// Call to start live capture on cameras
        /// </summary>
        /// <param name="serialNumbers">An enumerable collection containing the serial numbers of the cameras to live capture</param>
        void StartLiveCapture(IEnumerable<string> serialNumbers);

        /// <summary>
        /// Call to stop live capture on cameras
        /// </summary>
        /// <param name="serialNumbers">An enumerable collection containing the serial numbers of cameras to stop live capture</param>
        void StopLiveCapture(IEnumerable<string> serialNumbers);

        /// <summary>
        /// Call to flip an image
        /// </summary>
        /// <param name="serialNumber">The serial number of the camera</param>
        /// <param name="flipX">True: Flip image horizontally</param>
        /// <param name="flipY">True: Flip image vertically</param>
        void SetCameraOrientation(string serialNumber, bool flipX, bool flipY);
        /// <summary>
        /// Takes no serial numbers, unlike the Capture overloads. It returns bitmaps without their
        /// serial numbers, so a caller needing that pairing has to capture per camera.
        /// </summary>
        List<Bitmap> CaptureAllCameras(int captureTimeout);
        /// <summary>
        /// Keys are int, the same type as ICameraPixelTypeProperties.PixelType, so a key can be
        /// assigned there as it is. The values are text for display.
        /// </summary>
        Dictionary<int, string> GetAvailablePixelTypes();
    }
}

namespace GALMEZA.Vision.Camera
{
    /// <summary>
    /// The camera service over the cameras that the caller's factory makes from a serial number
    /// (USB, GigE, Mock, ...). Cameras are found by their SerialNumber in CameraCollection.
    /// </summary>
    public class CameraService : ICameraService
    {
        /// <summary>
        /// The connection timeout in seconds that OpenCamera hands to IBaseCamera.Connect.
        /// </summary>
        public const int ConnectionTimeout = 5;

        private readonly Func<string, IBaseCamera> _cameraFactory;

        public event OnCameraConnected OnConnected;
        public event OnCameraDisconnected OnDisconnected;
        public event OnCameraConnectionLost OnConnectionLost;
        public event OnImageGrabErrorEvent OnImageGrabError;
        public event BitmapCollectionUpdatedEvent OnBitmapCollectionUpdated;

        public ObservableCollection<IBaseCamera> CameraCollection { get; set; } = new ObservableCollection<IBaseCamera>();

        public CameraService(Func<string, IBaseCamera> cameraFactory)
        {
            _cameraFactory = cameraFactory;
        }

        public void RegisterCamera(string serialNumber, bool openDevice)
        {
            if (!IsCameraRegistered(serialNumber))
            {
                var camera = _cameraFactory(serialNumber);
                camera.OnConnected += RaiseConnected;
                camera.OnDisconnected += RaiseDisconnected;
                camera.OnConnectionLost += RaiseConnectionLost;
                camera.OnImageGrabError += RaiseImageGrabError;
                camera.OnImageGrabbed += RaiseImageGrabbed;
                CameraCollection.Add(camera);
            }

            if (openDevice)
                OpenCamera(serialNumber);
        }

        public void DeregisterCamera(string serialNumber)
        {
            var camera = FindCamera(serialNumber);
            if (camera is null)
                return;

            camera.StopLiveCapture();
            camera.Disconnect();
            camera.OnConnected -= RaiseConnected;
            camera.OnDisconnected -= RaiseDisconnected;
            camera.OnConnectionLost -= RaiseConnectionLost;
            camera.OnImageGrabError -= RaiseImageGrabError;
            camera.OnImageGrabbed -= RaiseImageGrabbed;
            CameraCollection.Remove(camera);
        }

        public void DeregisterAllCameras()
        {
            foreach (var serialNumber in CameraCollection.Select(camera => camera.SerialNumber).ToList())
                DeregisterCamera(serialNumber);
        }

        public bool IsCameraRegistered(string serialNumber) => FindCamera(serialNumber) is not null;

        public bool IsCameraOpen(string serialNumber, ReturnHandling returnHandling)
        {
            var camera = FindCamera(serialNumber);
            if (camera is not null && !camera.IsConnected && camera.NeedsReconnection())
                camera.AttemptReconnection();

            return Answer(camera?.IsConnected == true, returnHandling, $"Camera {serialNumber} is not registered or not open");
        }

        public bool IsCameraGrabbing(string serialNumber, ReturnHandling returnHandling) =>
            Answer(FindCamera(serialNumber)?.IsGrabbing == true, returnHandling, $"Camera {serialNumber} is not registered or not grabbing");

        public void OpenCamera(string serialNumber) => RegisteredCamera(serialNumber).Connect(serialNumber, ConnectionTimeout);

        public void CloseCamera(string serialNumber) => RegisteredCamera(serialNumber).Disconnect();

        public void ConfigureCamera(string serialNumber, ICameraProperties cameraProperties) =>
            OpenedCamera(serialNumber).ConfigureCamera(cameraProperties);

        public void ReConfigureCamera(string serialNumber, ICameraSingleProperties cameraProperties)
        {
            var camera = OpenedCamera(serialNumber);
            camera.ConfigureCamera(new BaseCameraProperties(cameraProperties, camera));
        }

        public Bitmap Capture(string serialNumber, int captureTimeout) => OpenedCamera(serialNumber).Capture(captureTimeout);

        public List<Bitmap> Capture(IEnumerable<string> serialNumbers, int captureTimeout) =>
            serialNumbers.Select(serialNumber => Capture(serialNumber, captureTimeout)).ToList();

        public List<Bitmap> CaptureAllCameras(int captureTimeout) =>
            Capture(CameraCollection.Select(camera => camera.SerialNumber).ToList(), captureTimeout);

        public void StartLiveCapture(IEnumerable<string> serialNumbers)
        {
            foreach (var serialNumber in serialNumbers)
                OpenedCamera(serialNumber).StartLiveCapture();
        }

        public void StopLiveCapture(IEnumerable<string> serialNumbers)
        {
            foreach (var serialNumber in serialNumbers)
                OpenedCamera(serialNumber).StopLiveCapture();
        }

        public void SetCameraOrientation(string serialNumber, bool flipX, bool flipY) =>
            OpenedCamera(serialNumber).SetOrientation(flipX, flipY);

        /// <summary>
        /// The System.Drawing.Imaging.PixelFormat values named Format..., by value.
        /// </summary>
        public Dictionary<int, string> GetAvailablePixelTypes() =>
            Enum.GetValues<PixelFormat>().Where(format => format.ToString().StartsWith("Format"))
                .ToDictionary(format => (int)format, format => format.ToString());

        public void Dispose() => DeregisterAllCameras();

        private IBaseCamera FindCamera(string serialNumber) =>
            CameraCollection.FirstOrDefault(camera => camera.SerialNumber == serialNumber);

        private IBaseCamera RegisteredCamera(string serialNumber) =>
            FindCamera(serialNumber) ?? throw new InvalidOperationException($"Camera {serialNumber} is not registered");

        private IBaseCamera OpenedCamera(string serialNumber)
        {
            IsCameraOpen(serialNumber, ReturnHandling.ThrowException);
            return FindCamera(serialNumber);
        }

        private static bool Answer(bool answer, ReturnHandling returnHandling, string failure)
        {
            if (!answer && returnHandling == ReturnHandling.ThrowException)
                throw new InvalidOperationException(failure);
            return answer;
        }

        private void RaiseConnected(string serialNumber) => OnConnected?.Invoke(serialNumber);
        private void RaiseDisconnected(string serialNumber) => OnDisconnected?.Invoke(serialNumber);
        private void RaiseConnectionLost(string serialNumber) => OnConnectionLost?.Invoke(serialNumber);
        private void RaiseImageGrabError(string serialNumber, string details) => OnImageGrabError?.Invoke(serialNumber, details);
        private void RaiseImageGrabbed(string serialNumber, Bitmap bitmap) =>
            OnBitmapCollectionUpdated?.Invoke(new[] { new RetrievedBitmapSet(serialNumber, bitmap) });
    }
}
