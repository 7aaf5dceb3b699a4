namespace WaterToss
{
	/// <summary>
	/// Kinds of buff a costume or a completed collection set grants. The table names them by these
	/// member names (Enum.Parse), and None marks an empty effect slot.
	/// </summary>
	public enum BuffEffectType
	{
		None,
		StageTimeLimit,
		MagnetDuration,
		VortexDuration,
		ClockDuration,
		GoldDoubleProbability,
		AirplaneSpeed,
		BonusGameMultiplier,
		StageRetryTimeBonus,
		BonusGameGold,
		CollectionDropProbability,
	}
}
