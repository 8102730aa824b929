namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	/// <summary>Типы документов в ККТ</summary>
	public enum EnumFiscalTypes
	{
		/// <summary>Продажа (Приход)</summary>
		Sale,

		/// <summary>Возврат продажи</summary>
		SaleReturn,

		/// <summary>Покупка (Расход)</summary>
		Purchase,

		/// <summary>Возврат покупки</summary>
		PurchaseReturn
	}
}
