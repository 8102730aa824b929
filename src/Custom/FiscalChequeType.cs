namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	/// <summary>Состояние фискального чека</summary>
	public enum FiscalChequeType
	{
		/// <summary>Фискальный чек не открыт</summary>
		Closed = 0,

		/// <summary>Фискальный чек открыт</summary>
		Opened = 1
	}
}
