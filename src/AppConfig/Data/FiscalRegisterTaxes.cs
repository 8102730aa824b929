/*
 * Builds a static list of FiscalRegisterTaxItem values from the tax elements of the
 * CashRegisterConfigurationSection the first time FiscalRegisterTaxes is used. It passes id,
 * taxable flag, calculated flag, percent and name in that order. Callers enumerate the list and
 * may add or remove items afterwards, and an absent section gives an empty list.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Device.Results;

namespace Brarovo.Front.Api.PrinterCustom.AppConfig.Data
{
	public static class FiscalRegisterTaxes
	{
		private static readonly List<FiscalRegisterTaxItem> _fiscalRegisterTaxesList;

		public static IEnumerable<FiscalRegisterTaxItem> FiscalRegisterTaxesList
		{
			get
			{
				foreach (var fiscalRegisterTax in _fiscalRegisterTaxesList)
				{
					yield return fiscalRegisterTax;
				}
			}
		}

		static FiscalRegisterTaxes()
		{
			_fiscalRegisterTaxesList = new List<FiscalRegisterTaxItem>();

			if (!(System.Configuration.ConfigurationManager.GetSection("CashRegisterConfigurationSection") is CashRegisterConfigurationSection urlList))
				return;

			foreach (FiscalRegisterTaxElement tax in urlList.FiscalRegisterTaxes)
			{
				AddFiscalRegisterTax(new FiscalRegisterTaxItem(tax.TaxId, tax.IsTaxable, tax.IsCalculated, tax.TaxPercent, tax.TaxName));
			}
		}

		public static void AddFiscalRegisterTax(FiscalRegisterTaxItem fiscalRegisterTax)
		{
			// Null items are ignored; whether a non-null item counts as already present depends on
			// how FiscalRegisterTaxItem defines equality.
			if (fiscalRegisterTax == null)
				return;

			if (!_fiscalRegisterTaxesList.Contains(fiscalRegisterTax))
				_fiscalRegisterTaxesList.Add(fiscalRegisterTax);
		}

		public static void RemoveFiscalRegisterTax(FiscalRegisterTaxItem fiscalRegisterTax)
		{
			if (_fiscalRegisterTaxesList == null)
				return;

			if (_fiscalRegisterTaxesList.Contains(fiscalRegisterTax))
				_fiscalRegisterTaxesList.Remove(fiscalRegisterTax);
		}
	}
}
