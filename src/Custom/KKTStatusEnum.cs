namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	/// <summary>Состояние смены в ККТ</summary>
	public enum KKTStatusEnum
	{
		/// <summary>Смена закрыта</summary>
		ShiftClosed = 0,

		/// <summary>Смена открыта</summary>
		ShiftOpened = 1
	}
}
