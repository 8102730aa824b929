namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	/// <summary>Уровни диагностики (значение DebugMode)</summary>
	public enum DebuggerLevel
	{
		Level_1 = 1,
		Level_2 = 2,
		Level_3 = 3
	}
}
