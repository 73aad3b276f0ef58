namespace DAction360D.Player
{
	/// <summary>
	/// Player-side file kind, separate from the Common FileType; Movie is zero.
	/// </summary>
	public enum FileType
	{
		Movie,
		Photo,
		Unknown,
		EIS,
		// A loaded movie (FileData.FileType 0) is a Normal file.
		Normal = Movie
	}
}
