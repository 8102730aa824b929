namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	/// <summary>
	/// Enum whether braratro should take into account a rounding discrepance or not
	/// </summary>
	public enum EnumRoundDifference
	{
		/// <summary>
		/// cumulative sum by braratro is larger than by Custom
		/// </summary>
		BraratroLargerThanCustom,

		/// <summary>
		/// cumulative sum by braratro is less than by Custom
		/// </summary>
		BraratroLessThanCustom,

		/// <summary>
		/// cumulative sum by braratro is equal to Custom
		/// </summary>
		BraratroEqualCustom,

		/// <summary>
		/// unknown
		/// </summary>
		Unknown
	}
}
