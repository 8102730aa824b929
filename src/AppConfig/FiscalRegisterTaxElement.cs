/*
 * Configuration element for one tax entry with five required attributes: id, taxable and
 * calculated flags, percent and name. The configuration system converts the flags to bool and the
 * percent to decimal.
 */
using System.Configuration;

namespace Brarovo.Front.Api.PrinterCustom.AppConfig
{
	public class FiscalRegisterTaxElement : ConfigurationElement
	{
		[ConfigurationProperty("taxId", IsRequired = true)]
		public string TaxId
		{
			get => (string)this["taxId"];
			set => this["taxId"] = value;
		}

		[ConfigurationProperty("isTaxable", IsRequired = true)]
		public bool IsTaxable
		{
			get => (bool)this["isTaxable"];
			set => this["isTaxable"] = value;
		}

		[ConfigurationProperty("isCalculated", IsRequired = true)]
		public bool IsCalculated
		{
			get => (bool)this["isCalculated"];
			set => this["isCalculated"] = value;
		}

		/// <summary>
		/// A value that cannot be parsed as a decimal makes loading the section fail with a
		/// configuration error.
		/// </summary>
		[ConfigurationProperty("taxPercent", IsRequired = true)]
		public decimal TaxPercent
		{
			get => (decimal)this["taxPercent"];
			set => this["taxPercent"] = value;
		}

		[ConfigurationProperty("taxName", IsRequired = true)]
		public string TaxName
		{
			get => (string)this["taxName"];
			set => this["taxName"] = value;
		}
	}
}
