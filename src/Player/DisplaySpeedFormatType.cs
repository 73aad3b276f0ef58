namespace DAction360D.Player
{
    /// <summary>
    /// Speed display formats; Unknown is 0, so a default-initialized value reads as Unknown.
    /// </summary>
    public enum DisplaySpeedFormatType
    {
        Unknown,
        DisplaySpeedFormatKph,
        DisplaySpeedFormatMph
    }
}
