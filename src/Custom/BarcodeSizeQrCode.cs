/*
 * Five sizes in ascending order, Tiny through ExtraLarge, valued 0 to 4.
 */
namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	/// <summary>Размер QR-кода</summary>
	public enum BarcodeSizeQrCode
	{
		Tiny,
		Small,
		Normal,
		Large,
		ExtraLarge
	}
}
