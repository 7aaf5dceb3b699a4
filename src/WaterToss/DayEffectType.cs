namespace WaterToss
{
	/// <summary>
	/// The effect of the day that the server announces; only one is active at a time.
	/// </summary>
	public enum DayEffectType
	{
		None,
		ThreeStarTimeReduced,
		PinballStageOpen,
		GoldIncreased,
		CollectionDroprateIncreased,
	}
}
