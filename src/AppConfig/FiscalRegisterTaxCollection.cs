/*
 * Configuration collection of FiscalRegisterTaxElement entries, each identified within the
 * collection by its taxId attribute string.
 */
using System.Configuration;

namespace Brarovo.Front.Api.PrinterCustom.AppConfig
{
	public class FiscalRegisterTaxCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new FiscalRegisterTaxElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((FiscalRegisterTaxElement)element).TaxId;
		}
	}
}
