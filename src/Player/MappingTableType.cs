namespace DAction360D.Player
{
	/// <summary>
	/// Seven mapping table kinds numbered 0 to 6 in declared order, starting at Original.
	/// </summary>
	public enum MappingTableType
	{
		Original,
		TwinCut,
		Panorama,
		AngleCut,
		CircleIn,
		BypassFront,
		BypassRear
	}
}
