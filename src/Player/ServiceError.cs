namespace DAction360D.Player
{
    /// <summary>
    /// Service error codes: NoError is 0, and the two failures are negative, -2 and -3.
    /// </summary>
    public enum ServiceError
    {
        NoError = 0,
		MediaFoundationError = -2,
        CodecError = -3
    }
}
