/*
 * Recording kinds GENERAL, CRASH, MANUAL and PARKING, numbered 0 to 3, with NONE at -1.
 */
namespace DAction360D.Common
{
    public enum RecType
    {
        NONE = -1,
        GENERAL,
        CRASH,
        MANUAL,
        PARKING
    }
}
