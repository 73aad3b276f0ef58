namespace DAction360D.Player
{
    /// <summary>
    /// Two flags giving whether 4K and FHD encoding are available; both default to false.
    /// </summary>
    public struct EncoderCapability
    {
        public bool canEncode4K;
        public bool canEncodeFHD;
    }
}
