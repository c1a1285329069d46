// Captures frames from mock camera devices (stubs/) through CameraService: see the README.
using GALMEZA.Vision.Camera;
using GALMEZA.Vision.Camera.Mock;
using System.Collections.Concurrent;
using System.Drawing.Imaging;

// Needs an output folder and at least one serial number, and exits with code 1 otherwise.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <output folder> <serial number>...");
    return 1;
}

// CreateDirectory also succeeds when the folder already exists, and FullName gives the absolute
// path that is printed for each frame.
var folder = Directory.CreateDirectory(args[0]).FullName;
var serialNumbers = args[1..];
// MockCamera.Connect throws for a serial that is not attached, so each device is attached before
// any camera is registered and opened.
foreach (var serialNumber in serialNumbers)
    MockCamera.Attach(serialNumber);

using var service = new CameraService(serialNumber => new MockCamera(serialNumber));
service.OnConnected += serialNumber => Console.WriteLine($"{serialNumber}: connected");
service.OnDisconnected += serialNumber => Console.WriteLine($"{serialNumber}: disconnected");
service.OnConnectionLost += serialNumber => Console.WriteLine($"{serialNumber}: connection lost");
service.OnImageGrabError += (serialNumber, details) => Console.WriteLine($"{serialNumber}: grab error: {details}");

foreach (var serialNumber in serialNumbers)
    service.RegisterCamera(serialNumber, openDevice: true);

// CaptureAllCameras returns no serial numbers, so the frames are captured by serial.
var frames = service.Capture(serialNumbers, captureTimeout: 5);
// frames[i] is paired with serialNumbers[i], so this relies on Capture returning one frame per
// serial in the order given.
for (var i = 0; i < frames.Count; i++)
{
    var path = Path.Combine(folder, serialNumbers[i] + ".png");
    frames[i].Save(path, ImageFormat.Png);
    Console.WriteLine($"{path}: {frames[i].Width}x{frames[i].Height} {frames[i].PixelFormat}");
}

var liveFrames = new ConcurrentDictionary<string, int>();
// AddOrUpdate starts a serial at 1 and adds 1 for every later set, so each count is the number of
// sets received for that serial.
service.OnBitmapCollectionUpdated += bitmapSets =>
{
    foreach (var bitmapSet in bitmapSets)
        liveFrames.AddOrUpdate(bitmapSet.SerialNumber, 1, (_, count) => count + 1);
};
service.StartLiveCapture(serialNumbers);
// The mock sleeps 30 ms after each grab, so one second gives at most about 33 live frames per
// camera.
Thread.Sleep(1000);
service.StopLiveCapture(serialNumbers);
foreach (var serialNumber in serialNumbers)
    Console.WriteLine($"{serialNumber}: {liveFrames.GetValueOrDefault(serialNumber)} live frames");

service.DeregisterAllCameras();
return 0;
