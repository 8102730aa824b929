/*
 * Fixed device names and product metadata held as compile-time constants; Name is public, while
 * VersionInfo, with its nested Product and SDK file versions, is internal.
 */
namespace Brarovo.Front.Api.PrinterCustom
{
	public static class Name
	{
		/// <summary>
		/// Other assemblies compiled against these public constants embed the values, so changing
		/// them requires rebuilding those assemblies.
		/// </summary>
		public const string DeviceName = "CUSTOM Q3X";
		public const string DeviceFullName = "Custom Q3X-Ф";
	}

	struct VersionInfo
	{
		internal struct Product
		{
			public const string FileVersion = "01.21";
		}

		internal struct SDK
		{
			public const string FileVersion = "06.171";
		}

		public const string Title = "Brarovo.Front.Api.PrinterCustom";
		public const string Company = "Custom";
		public const string Copyright = "© Custom, 2020";

		public const string ProductName = "Brarovo.Front.Api.PrinterCustom";
		public const string SpecialBuild = "";
		public const string ProductConfiguration = "";
		public const string ProductCode = "Custom Q3X-F";
		public const string ProductUrl = "";
		public const string ProductEmail = "";
		public const string ProductVendor = "";
		public const string ProductDescription = "Plugin to integration CUSTOM printers with braratro";
	}
}
