/*
 * Root folders DESKTOP (0) and MYCOMPUTER (1), with NONE at -1.
 */
namespace DAction360D.Common
{
    public enum DisplayRootFolder
    {
        NONE = -1,
        DESKTOP,
        MYCOMPUTER
    }
}
