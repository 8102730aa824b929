/*
 * Configuration element with two required attributes, an integer code and a text description,
 * which the configuration system reads and converts on load.
 */
using System.Configuration;

namespace Brarovo.Front.Api.PrinterCustom.AppConfig
{
	public class CustomErrorElement : ConfigurationElement
	{
		[ConfigurationProperty("code", IsRequired = true)]
		public int Code
		{
			get { return (int)this["code"]; }
			set { this["code"] = value; }
		}

		[ConfigurationProperty("description", IsRequired = true)]
		public string Description
		{
			get { return (string)this["description"]; }
			set { this["description"] = value; }
		}
	}
}
