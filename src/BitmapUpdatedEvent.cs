/*
 * Defines a callback signature that hands over a bitmap tagged with a serial-number string.
 */
using System.Drawing;

namespace GALMEZA.Vision.Camera
{
    public delegate void BitmapUpdatedEvent(string serialNumber, Bitmap bitmap);
}
