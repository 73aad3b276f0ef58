/*
 * Folder kinds NORMAL, EVENT and PARKING, numbered 0 to 2, with NONE at -1.
 */
namespace DAction360D.Common
{
    public enum FolderType
    {
        NONE = -1,
        NORMAL,
        EVENT,
        PARKING
    }
}
