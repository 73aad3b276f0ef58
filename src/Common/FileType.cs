/*
 * Common-layer file kinds: MOVIE is 0 and NONE is -1.
 */
namespace DAction360D.Common
{
    public enum FileType
    {
        NONE = -1,
        MOVIE
    }
}
