namespace DAction360D.Player
{
    /// <summary>
    /// Status codes of the native equirectangular export, numbered like its recording codes.
    /// </summary>
    public enum V360TaskStatus
    {
        V360STATUS_DONE = 0,
        V360STATUS_ERROR = 1
    }
}
