/*
 * Pairs a grabbed bitmap with the serial number of its camera.
 */
using System.Drawing;

namespace GALMEZA.Vision.Camera
{
    public record RetrievedBitmapSet(string SerialNumber, Bitmap Bitmap);
}
