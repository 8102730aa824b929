/*
 * Two states, window opened or window closed, with no other value.
 */
namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	public enum EnumConnectorWindowState
	{
		WindowOpened,
		WindowClosed
	}
}
