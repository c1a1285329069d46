// Stand-in for a camera device and its driver: no camera can be had here. It makes frames from its
// settings, and Attach/Detach say which devices are plugged in. Not a defect of the library.
using GALMEZA.Vision.Camera.Interfaces;
using GALMEZA.Vision.Camera.Models;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;

namespace GALMEZA.Vision.Camera.Mock
{
    public class MockCamera : BaseCameraProperties, IBaseCamera
    {
        private const int FrameInterval = 30;
        private static readonly ConcurrentDictionary<string, bool> AttachedDevices = new();

        private string _deviceSerialNumber;
        private int _connectionTimeout;
        private bool _connectionLost;
        private volatile bool _grabbing;
        private Thread _liveThread;

        public event OnCameraConnected OnConnected;
        public event OnCameraDisconnected OnDisconnected;
        public event OnImageGrabbedEvent OnImageGrabbed;
        public event OnImageGrabErrorEvent OnImageGrabError;
        public event OnCameraConnectionLost OnConnectionLost;

        public string Name { get; set; }
        public string DeviceType { get; set; }
        public string SerialNumber { get; }
        public bool IsConnected { get; private set; }
        public bool IsGrabbing => _grabbing;

        public MockCamera(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public static void Attach(string serialNumber) => AttachedDevices[serialNumber] = true;

        public static void Detach(string serialNumber) => AttachedDevices.TryRemove(serialNumber, out _);

        public void Connect(string serialNumber, int connectionTimeout)
        {
            _deviceSerialNumber = serialNumber;
            _connectionTimeout = connectionTimeout;
            if (!AttachedDevices.ContainsKey(serialNumber))
                throw new InvalidOperationException($"No camera device {serialNumber} is attached");

            _connectionLost = false;
            IsConnected = true;
            OnConnected?.Invoke(SerialNumber);
        }

        public void Disconnect()
        {
            StopLiveCapture();
            _connectionLost = false;
            IsConnected = false;
            OnDisconnected?.Invoke(SerialNumber);
        }

        public void ConfigureCamera(ICameraProperties cameraProps)
        {
            ApplyPresetSettings(cameraProps);
            ApplySingleCameraProperties(cameraProps);
        }

        public void SetOrientation(bool flipX, bool flipY)
        {
            FlipX = flipX;
            FlipY = flipY;
        }

        public Bitmap Capture(int timeout) => Grab();

        public void StartLiveCapture()
        {
            if (_grabbing)
                return;

            _grabbing = true;
            _liveThread = new Thread(() =>
            {
                while (_grabbing)
                {
                    try
                    {
                        OnImageGrabbed?.Invoke(SerialNumber, Grab());
                    }
                    catch (Exception exception)
                    {
                        _grabbing = false;
                        OnImageGrabError?.Invoke(SerialNumber, exception.Message);
                    }
                    Thread.Sleep(FrameInterval);
                }
            }) { IsBackground = true };
            _liveThread.Start();
        }

        public void StopLiveCapture()
        {
            _grabbing = false;
            if (_liveThread is not null && _liveThread != Thread.CurrentThread)
                _liveThread.Join();
        }

        public bool NeedsReconnection() => !IsConnected && _connectionLost;

        public bool AttemptReconnection()
        {
            try
            {
                Connect(_deviceSerialNumber, _connectionTimeout);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// A frame of Width x Height (640 x 480 where null) in PixelType (Format24bppRgb where null):
        /// dark at the top left, bright at the bottom right, mirrored by FlipX and FlipY.
        /// </summary>
        private Bitmap Grab()
        {
            if (!IsConnected)
                throw new InvalidOperationException($"Camera {SerialNumber} is not connected");
            if (!AttachedDevices.ContainsKey(_deviceSerialNumber))
            {
                IsConnected = false;
                _connectionLost = true;
                OnConnectionLost?.Invoke(SerialNumber);
                throw new InvalidOperationException($"Camera device {_deviceSerialNumber} is gone");
            }

            var format = PixelType is int pixelType ? (PixelFormat)pixelType : PixelFormat.Format24bppRgb;
            var frame = new Bitmap(Width ?? 640, Height ?? 480, format);
            if ((format & PixelFormat.Indexed) == 0)
            {
                var area = new Rectangle(0, 0, frame.Width, frame.Height);
                using var graphics = Graphics.FromImage(frame);
                using var brush = new LinearGradientBrush(area, Color.Black, Color.White, LinearGradientMode.ForwardDiagonal);
                graphics.FillRectangle(brush, area);
            }
            if (FlipX)
                frame.RotateFlip(RotateFlipType.RotateNoneFlipX);
            if (FlipY)
                frame.RotateFlip(RotateFlipType.RotateNoneFlipY);
            return frame;
        }
    }
}
