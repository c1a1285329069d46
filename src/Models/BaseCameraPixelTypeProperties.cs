/*
 * Holds a read-only nullable pixel type, either copied from another source at construction or left
 * null.
 */
using GALMEZA.Vision.Camera.Interfaces;

namespace GALMEZA.Vision.Camera.Models
{
    public class BaseCameraPixelTypeProperties : ICameraPixelTypeProperties
    {
        public int? PixelType { get; }

        public BaseCameraPixelTypeProperties() 
        {
            PixelType = null;
        }

        public BaseCameraPixelTypeProperties(ICameraPixelTypeProperties camCtrl) 
        {
            // A null source keeps PixelType null.
            if(camCtrl is null)
                return;

            this.PixelType = camCtrl.PixelType;
        }
    }
}
