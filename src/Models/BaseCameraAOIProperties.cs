/*
 * Holds a camera area of interest, meaning width, height and X/Y offsets, as nullable values. Both
 * constructors leave every value null unless it is copied from a non-null source.
 */
using GALMEZA.Vision.Camera.Interfaces;

namespace GALMEZA.Vision.Camera.Models
{
    public class BaseCameraAOIProperties : ICameraAOIProperties
    {
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? OffsetX { get; set; }
        public int? OffsetY { get; set; }

        public BaseCameraAOIProperties() 
        {
            Width = null;
            Height = null;
            OffsetX = null;
            OffsetY = null;
        }

        public BaseCameraAOIProperties(ICameraAOIProperties camCtrl) 
        {
            // A null source gives the same all-null result as the parameterless constructor.
            if (camCtrl is null)
                return;

            Width = camCtrl.Width;
            Height = camCtrl.Height;
            OffsetX = camCtrl.OffsetX;
            OffsetY = camCtrl.OffsetY;
        }
    }
}
