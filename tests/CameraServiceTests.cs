/*
 * Tests CameraService end to end against MockCamera devices. xUnit creates a new instance for each
 * test, so each test gets its own service, which Dispose releases afterwards. MockCamera keeps
 * attached devices in a static dictionary, so every test uses fresh GUID-based serials and no two
 * tests share a device. Frames are checked by size, pixel format and brightness at their edges.
 * Events raised from the mock's live thread are awaited with SpinWait.SpinUntil, limited to 5
 * seconds.
 */
using GALMEZA.Vision.Camera.Mock;
using GALMEZA.Vision.Camera.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using Xunit;

namespace GALMEZA.Vision.Camera.Tests
{
    public class CameraServiceTests : IDisposable
    {
        private readonly CameraService _service = new(serialNumber => new MockCamera(serialNumber));

        public void Dispose() => _service.Dispose();

        private static string AttachedSerial()
        {
            // The "N" format gives 32 hex digits without hyphens, so each serial is new and never
            // matches an entry left in the static device list by another test.
            var serialNumber = "CAM-" + Guid.NewGuid().ToString("N");
            MockCamera.Attach(serialNumber);
            return serialNumber;
        }

        private string OpenedCamera()
        {
            var serialNumber = AttachedSerial();
            _service.RegisterCamera(serialNumber, openDevice: true);
            return serialNumber;
        }

        /// <summary>
        /// Samples 10 pixels in from the left and right edges at mid-height and from the top and
        /// bottom at mid-width. An unflipped mock frame runs from black at the top left to white at
        /// the bottom right, so it gives (true, true), and FlipX turns the first value to false.
        /// </summary>
        private static (bool LeftDarker, bool TopDarker) Orientation(Bitmap frame) =>
            (frame.GetPixel(10, frame.Height / 2).GetBrightness() < frame.GetPixel(frame.Width - 10, frame.Height / 2).GetBrightness(),
             frame.GetPixel(frame.Width / 2, 10).GetBrightness() < frame.GetPixel(frame.Width / 2, frame.Height - 10).GetBrightness());

        [Fact]
        public void RegisterAddsACameraOnceAndDeregisterRemovesIt()
        {
            var first = AttachedSerial();
            _service.RegisterCamera(first, openDevice: false);
            // Registering the same serial a second time is expected to add no duplicate.
            _service.RegisterCamera(first, openDevice: false);
            var second = OpenedCamera();

            // CameraCollection is expected to keep registration order.
            Assert.Equal(new[] { first, second }, _service.CameraCollection.Select(camera => camera.SerialNumber));
            Assert.False(_service.IsCameraOpen(first, ReturnHandling.Return));
            Assert.True(_service.IsCameraOpen(second, ReturnHandling.Return));
            _service.DeregisterCamera(first);
            Assert.False(_service.IsCameraRegistered(first));
            Assert.True(_service.IsCameraRegistered(second));
            _service.DeregisterAllCameras();
            Assert.Empty(_service.CameraCollection);
        }

        [Fact]
        public void OpenAndCloseRaiseTheEventsAndIsCameraOpenAnswersBothWays()
        {
            var serialNumber = AttachedSerial();
            var events = new List<string>();
            _service.OnConnected += connected => events.Add("connected " + connected);
            _service.OnDisconnected += disconnected => events.Add("disconnected " + disconnected);
            _service.RegisterCamera(serialNumber, openDevice: false);

            _service.OpenCamera(serialNumber);
            Assert.True(_service.IsCameraOpen(serialNumber, ReturnHandling.ThrowException));
            _service.CloseCamera(serialNumber);

            Assert.Equal(new[] { "connected " + serialNumber, "disconnected " + serialNumber }, events);
            Assert.False(_service.IsCameraOpen(serialNumber, ReturnHandling.Return));
            // For a closed camera, ReturnHandling.Return gives false while ThrowException throws.
            Assert.Throws<InvalidOperationException>(() => _service.IsCameraOpen(serialNumber, ReturnHandling.ThrowException));
        }

        [Fact]
        public void CaptureReturnsAFrameOfTheConfiguredSizeAndPixelType()
        {
            var serialNumber = OpenedCamera();
            // PixelType holds a PixelFormat cast to int, which MockCamera casts back when it
            // creates the frame.
            _service.ConfigureCamera(serialNumber, new BaseCameraProperties { Width = 64, Height = 48, PixelType = (int)PixelFormat.Format32bppArgb });

            using var frame = _service.Capture(serialNumber, 1);
            Assert.Equal((64, 48, PixelFormat.Format32bppArgb), (frame.Width, frame.Height, frame.PixelFormat));
        }

        [Fact]
        public void ReConfigureChangesPixelTypeFlipsAndAOIButKeepsTheExposure()
        {
            var serialNumber = OpenedCamera();
            _service.ConfigureCamera(serialNumber, new BaseCameraProperties { Exposure = 1234 });

            // ReConfigure is expected to take the pixel type, flips, size and offsets but not
            // Exposure. OffsetY stays null, so a property that is not set takes no default.
            _service.ReConfigureCamera(serialNumber, new BaseCameraProperties { Exposure = 1, PixelType = 42, FlipX = true, Width = 32, Height = 16, OffsetX = 2 });

            var camera = _service.CameraCollection.Single();
            Assert.Equal(1234, camera.Exposure);
            Assert.Equal((42, true, false, 32, 16, 2, null), (camera.PixelType, camera.FlipX, camera.FlipY, camera.Width, camera.Height, camera.OffsetX, camera.OffsetY));
        }

        [Fact]
        public void CapturingSeveralCamerasKeepsTheOrderOfTheSerials()
        {
            var first = OpenedCamera();
            var second = OpenedCamera();
            _service.ConfigureCamera(first, new BaseCameraProperties { Width = 10, Height = 10 });
            _service.ConfigureCamera(second, new BaseCameraProperties { Width = 20, Height = 10 });

            // The list is given second first, so the widths come back 20 then 10, while
            // CaptureAllCameras follows registration order and gives 10 then 20.
            Assert.Equal(new[] { 20, 10 }, _service.Capture(new[] { second, first }, 1).Select(frame => frame.Width));
            Assert.Equal(new[] { 10, 20 }, _service.CaptureAllCameras(1).Select(frame => frame.Width));
        }

        [Fact]
        public void LiveCaptureDeliversBitmapSetsWithTheirSerialsUntilStopped()
        {
            var serialNumbers = new[] { OpenedCamera(), OpenedCamera() };
            var received = new ConcurrentQueue<string>();
            _service.OnBitmapCollectionUpdated += sets =>
            {
                // Only bitmaps of 640 pixels width count, which is the mock's width when no Width
                // is configured.
                foreach (var set in sets.Where(set => set.Bitmap.Width == 640))
                    received.Enqueue(set.SerialNumber);
            };

            _service.StartLiveCapture(serialNumbers);
            Assert.True(_service.IsCameraGrabbing(serialNumbers[0], ReturnHandling.ThrowException));
            // Waits up to 5 seconds until both serials have delivered at least one set.
            Assert.True(SpinWait.SpinUntil(() => serialNumbers.All(received.Contains), 5000));
            _service.StopLiveCapture(serialNumbers);

            Assert.False(_service.IsCameraGrabbing(serialNumbers[1], ReturnHandling.Return));
            // MockCamera.StopLiveCapture joins the grab thread, so the count should not grow
            // during the following 100 ms, which is more than three of the mock's 30 ms frame
            // intervals.
            var count = received.Count;
            Thread.Sleep(100);
            Assert.Equal(count, received.Count);
        }

        [Fact]
        public void SetCameraOrientationMirrorsTheFrame()
        {
            var serialNumber = OpenedCamera();
            using (var frame = _service.Capture(serialNumber, 1))
                Assert.Equal((true, true), Orientation(frame));

            // FlipX alone mirrors the frame left to right, so the left side becomes the brighter
            // one while the top stays darker.
            _service.SetCameraOrientation(serialNumber, flipX: true, flipY: false);
            using (var frame = _service.Capture(serialNumber, 1))
                Assert.Equal((false, true), Orientation(frame));

            // The new orientation replaces the earlier one: FlipX is false again and only the
            // vertical order flips.
            _service.SetCameraOrientation(serialNumber, flipX: false, flipY: true);
            using (var frame = _service.Capture(serialNumber, 1))
                Assert.Equal((true, false), Orientation(frame));
        }

        [Fact]
        public void APixelTypeKeySetAsPixelTypeGivesFramesInThatFormat()
        {
            var serialNumber = OpenedCamera();
            var pixelTypes = _service.GetAvailablePixelTypes();
            // Canonical is a PixelFormat flag rather than a frame format, so it is expected to be
            // missing from the list.
            Assert.DoesNotContain(nameof(PixelFormat.Canonical), pixelTypes.Values);

            // Format8bppIndexed is an indexed format, for which MockCamera skips the gradient
            // because GDI+ cannot draw on indexed bitmaps. The frame is still created in that
            // format.
            var key = pixelTypes.Single(pixelType => pixelType.Value == nameof(PixelFormat.Format8bppIndexed)).Key;
            _service.ReConfigureCamera(serialNumber, new BaseCameraProperties { PixelType = key });

            using var frame = _service.Capture(serialNumber, 1);
            Assert.Equal(pixelTypes[key], frame.PixelFormat.ToString());
        }

        [Fact]
        public void ALostConnectionIsReportedAndTheCameraReconnectsOnceTheDeviceIsBack()
        {
            var serialNumber = OpenedCamera();
            var reported = new ConcurrentQueue<string>();
            _service.OnConnectionLost += lost => reported.Enqueue("lost " + lost);
            _service.OnImageGrabError += (failed, details) => reported.Enqueue("error " + failed);
            _service.StartLiveCapture(new[] { serialNumber });

            // After the detach, the next grab in the live thread finds the device gone. It marks
            // the connection lost and raises OnConnectionLost, then throws. The live loop turns
            // the exception into OnImageGrabError and stops grabbing, so exactly two reports
            // arrive, in this order.
            MockCamera.Detach(serialNumber);
            Assert.True(SpinWait.SpinUntil(() => reported.Count == 2, 5000));
            Assert.Equal(new[] { "lost " + serialNumber, "error " + serialNumber }, reported);
            Assert.False(_service.IsCameraGrabbing(serialNumber, ReturnHandling.Return));
            // The lost camera is no longer connected, so a single capture throws.
            Assert.Throws<InvalidOperationException>(() => _service.Capture(serialNumber, 1));

            MockCamera.Attach(serialNumber);
            // The camera is expected to be open again without an explicit OpenCamera: after the
            // loss, MockCamera.NeedsReconnection is true, and AttemptReconnection now succeeds
            // because the serial is attached.
            Assert.True(_service.IsCameraOpen(serialNumber, ReturnHandling.Return));
        }

        [Fact]
        public void AnOperationOnAnUnregisteredSerialThrows()
        {
            // For an unknown serial, ReturnHandling.Return gives false, while opening and
            // capturing throw.
            Assert.False(_service.IsCameraOpen("CAM-UNREGISTERED", ReturnHandling.Return));
            Assert.Throws<InvalidOperationException>(() => _service.OpenCamera("CAM-UNREGISTERED"));
            Assert.Throws<InvalidOperationException>(() => _service.Capture("CAM-UNREGISTERED", 1));
        }
    }
}
