namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	/// <summary>Коды ответа принтера и состояния смены</summary>
	public enum StatusPrinter
	{
		/// <summary>Команда выполнена</summary>
		Success = 0,

		/// <summary>Смена открыта</summary>
		ShiftOpen = 1,

		/// <summary>Смена открыта более 24 часов</summary>
		ShiftOpenMore24Hours = 2
	}
}
