namespace DAction360D.Player
{
	/// <summary>
	/// Resume codes: None (0), or the playlist's end reached forward (1) or in reverse (2).
	/// </summary>
	public enum ResumeCode
	{
		None,
		EndOfPlaylist,
		EndOfPlaylistReverse
	}
}
