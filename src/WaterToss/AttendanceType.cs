namespace WaterToss
{
	/// <summary>
	/// Reward kind of one attendance day. Saved as its number, so the order must stay.
	/// </summary>
	public enum AttendanceType
	{
		Base,
		Mileage,
		Gem,
		Magnet,
		Vortex,
		Clock,
		Gold,
		BlueStaff,
	}
}
