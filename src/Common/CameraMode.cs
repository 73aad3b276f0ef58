/*
 * Camera modes DRIVE (0) and PARKING (1), with NONE at -1 for no mode.
 */
namespace DAction360D.Common
{
    public enum CameraMode
    {
        NONE = -1,
        DRIVE,
        PARKING
    }
}
