namespace Cash
{
	/// <summary>
	/// Localization keys of the cash shop's own texts: the two external payment cells'
	/// descriptions and the sold-out mark.
	/// </summary>
	public static class StringID
	{
		public const uint Item1_Description = 0xA02964DA;
		public const uint Item2_Description = 0x1DE30814;
		public const uint SoldOut = 0xE09399A8;
	}
}
