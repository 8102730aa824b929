namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	/// <summary>Типы открытого документа в ККТ</summary>
	public enum EnumReceiptTypes
	{
		/// <summary>Открыт фискальный чек продажи</summary>
		Sale = FiscalChequeType.Opened
	}
}
