/*
 * Holds read-only horizontal and vertical flip flags, either copied once from another flip source
 * or left false.
 */
using GALMEZA.Vision.Camera.Interfaces;

namespace GALMEZA.Vision.Camera.Models
{
    public class BaseCameraFlipProperties : ICameraFlipProperties
    {
        public bool FlipX { get; }
        public bool FlipY { get; }

        public BaseCameraFlipProperties() 
        {
            FlipX = false;
            FlipY = false;
        }

        public BaseCameraFlipProperties(ICameraFlipProperties camCtrl) 
        {
            // A null source leaves both flags at false.
            if (camCtrl is null)
                return;

            FlipX = camCtrl.FlipX;
            FlipY = camCtrl.FlipY;
        }
    }
}
