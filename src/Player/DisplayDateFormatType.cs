/*
 * Date display formats; Unknown is 0, so a default-initialized value reads as Unknown.
 */
namespace DAction360D.Player
{
	public enum DisplayDateFormatType
	{
		Unknown,
		DisplayDateFormatYmd,
		DisplayDateFormatMdy
	}
}
