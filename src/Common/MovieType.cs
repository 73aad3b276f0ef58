/*
 * Movie channels Front, Cabin and Rear, numbered 0 to 2, with no NONE value.
 */
namespace DAction360D.Common
{
    public enum MovieType
    {
        Front,
        Cabin,
        Rear
    }
}
