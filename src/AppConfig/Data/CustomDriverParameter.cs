/*
 * Reads name/value driver parameters from the CashRegisterConfigurationSection into a static list
 * the first time CustomDriverParameters is used, and exposes that list for reading plus run-time
 * add and remove. With no such section, or one of another type, the list stays empty and nothing
 * is thrown.
 */
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrinterCustom.AppConfig.Data
{
	public class CustomDriverParameter
	{
		private string name;
		private string value;

		public string Name => name;

		public string Value => this.value;

		public CustomDriverParameter(string _name, string _value)
		{
			name = _name;
			value = _value;
		}
	}

	public static class CustomDriverParameters
	{
		private static readonly List<CustomDriverParameter> _customDriverParameterList;

		public static IEnumerable<CustomDriverParameter> CustomDriverParameterList
		{
			get
			{
				// Lazy enumeration of the shared list; an add or remove during a loop over it
				// makes List<T> throw.
				foreach (var customDriverParameter in _customDriverParameterList)
				{
					yield return customDriverParameter;
				}
			}
		}

		static CustomDriverParameters()
		{
			_customDriverParameterList = new List<CustomDriverParameter>();

			if (!(System.Configuration.ConfigurationManager.GetSection("CashRegisterConfigurationSection") is CashRegisterConfigurationSection urlList))
				return;

			foreach (CustomDriverParameterElement parameter in urlList.CustomDriverParameters)
			{
				AddCustomDriverParameter(new CustomDriverParameter(parameter.Name, parameter.Value));
			}
		}

		public static void AddCustomDriverParameter(CustomDriverParameter _customDriverParameter)
		{
			if (_customDriverParameterList == null)
				return;

			// CustomDriverParameter keeps the default Equals, so this is a reference check;
			// configuration entries with the same name are each added as separate objects.
			if (!_customDriverParameterList.Contains(_customDriverParameter))
				_customDriverParameterList.Add(_customDriverParameter);
		}

		public static void RemoveCustomDriverParameter(CustomDriverParameter _customDriverParameter)
		{
			if (_customDriverParameterList == null)
				return;

			if (_customDriverParameterList.Contains(_customDriverParameter))
				_customDriverParameterList.Remove(_customDriverParameter);
		}
	}
}
