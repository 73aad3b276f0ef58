namespace DAction360D.Player
{
	/// <summary>
	/// Player states numbered 0 to 7 in declared order, from Closed to Closing; Closed is the
	/// default.
	/// </summary>
	public enum PlayerStatus
	{
		Closed,
		Ready,
		OpenPending,
		Opened,
		Started,
		Paused,
		Stopped,
		Closing
	}
}
