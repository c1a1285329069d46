/*
 * Kinds of camera connection, with NotDefined as the zero default.
 */
namespace GALMEZA.Vision.Camera
{
    public enum BaseDeviceType
    {
        NotDefined = 0,
        USB = 1,
        GigE = 2
    }
}
