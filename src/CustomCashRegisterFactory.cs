/*
 * Gives the host one cash-register model: a fixed code, description and code name, a set of
 * default device settings, and a way to build device instances. The constructor builds
 * DefaultDeviceSettings once. It combines the public static setting objects of
 * CustomCashRegisterSettings, collected by reflection, with fixed font, protocol-version and
 * payment-type choices and the tax items from the application configuration. Create then turns a
 * device id and the settings chosen for that device into a CustomCashRegister. The plugin
 * constructs one factory and registers it with the host.
 */
namespace Brarovo.Front.Api.PrinterCustom
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Brarovo.Front.Api.Data.Device.Results;
    using Brarovo.Front.Api.Data.Device.Settings;
    using Brarovo.Front.Api.Devices;

    #region Factory
    internal sealed class CustomCashRegisterFactory : MarshalByRefObject, ICashRegisterFactory
    {
        /// <summary>
        /// The single value returned by FactoryCode, Description and CodeName, so changing it
        /// changes all three at once.
        /// </summary>
        private const string CashRegisterName = "Custom Q3X-Ф";

        
        /// <summary>
        /// Returning null gives this remoting object an infinite lease, so it is not collected
        /// while the host holds a proxy to it from another application domain.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public CustomCashRegisterFactory()
        {
            // Built once here; DefaultDeviceSettings has only a getter, so every later read
            // returns this same object.
            this.DefaultDeviceSettings = this.InitDefaultDeviceSettings();
        }

        public string FactoryCode
        {
            get { return CashRegisterName; }
        }

        public string Description
        {
            get { return CashRegisterName; }
        }

        public string CodeName
        {
            get
            {
                return CashRegisterName;
            }
        }

        public DeviceSettings DefaultDeviceSettings { get; }

        private CashRegisterSettings InitDefaultDeviceSettings()
        {
            // The preset width is minimalFontWidth (42) while the lower bound is
            // minimalReportSymbolsQuantity (10), so Font0Width starts at 42 and accepts 10 to 100.
            int minimalFontWidth = 42;
            int maximalFontWidth = 100;
            int minimalReportSymbolsQuantity = 10;
            // Settings takes every public static field of CustomCashRegisterSettings, readonly or
            // not, and casts its value to DeviceSetting; a public static field of any other type
            // would make this cast throw. The list holds the static objects themselves, not copies
            // of them.
            return new CashRegisterSettings
            {
                FactoryCode = FactoryCode,
                Description = Description,
                Settings = new List<DeviceSetting>(typeof(CustomCashRegisterSettings)
                  .GetFields(BindingFlags.Static | BindingFlags.Public)
                  .Select(info => (DeviceSetting)info.GetValue(null))),
                Autorun = false,
                FriendlyName = "CUSTOM Q3X",
                CustomerDisplaySettings = new InternalCustomerDisplaySettings { IsEnabled = false },
                Font0Width = new DeviceNumberSetting
                {
                    Name = "Font0Width",
                    Value = minimalFontWidth,
                    Label = "Символов в строке",
                    MaxValue = maximalFontWidth,
                    MinValue = minimalReportSymbolsQuantity,
                    SettingKind = DeviceNumberSettingKind.Regular,
                },
                OfdProtocolVersion = new DeviceCustomEnumSetting
                {
                    Name = "OfdProtocolVersion",
                    Label = "Версия ФФД",
                    Values = new List<DeviceCustomEnumSettingValue>
                    {
                        new DeviceCustomEnumSettingValue
                        {
                            // Of the five protocol choices only the 1.05 entry is marked
                            // IsDefault.
                            Name = string.Empty,
                            IsDefault = false,
                            Label = "Без ФФД",
                        },
                        new DeviceCustomEnumSettingValue
                        {
                            Name = "1.0",
                            IsDefault = false,
                            Label = "1.0",
                        },
                        new DeviceCustomEnumSettingValue
                        {
                            Name = "1.05",
                            IsDefault = true,
                            Label = "1.05",
                        },
                        new DeviceCustomEnumSettingValue
                        {
                            Name = "1.1",
                            IsDefault = false,
                            Label = "1.1",
                        },
                        new DeviceCustomEnumSettingValue
                        {
                            Name = "1.2",
                            IsDefault = false,
                            Label = "1.2",
                        },
                    },
                },
                FiscalRegisterPaymentTypes = new List<FiscalRegisterPaymentType>
                {
                    new FiscalRegisterPaymentType
                    {
                        // Payment type ids run from amountPaymentType1 to amountPaymentType5 in
                        // list order.
                        Id = "amountPaymentType1",
                        Name = "Наличные"
                    },
                    new FiscalRegisterPaymentType
                    {
                        Id = "amountPaymentType2",
                        Name = "Безналичные"
                    },
                    new FiscalRegisterPaymentType
                    {
                        Id = "amountPaymentType3",
                        Name = "Аванс"
                    },
                    new FiscalRegisterPaymentType
                    {
                        Id = "amountPaymentType4",
                        Name = "Кредит"
                    },
                    new FiscalRegisterPaymentType
                    {
                        Id = "amountPaymentType5",
                        Name = "Встречным представлением"
                    }
                },
                FiscalRegisterTaxItems = new List<FiscalRegisterTaxItem>(AppConfig.Data.FiscalRegisterTaxes.FiscalRegisterTaxesList),
            };
        }

        /// <summary>
        /// Only settings is checked; any Guid, including Guid.Empty, is passed through, and each
        /// call builds a new register object.
        /// </summary>
        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            return new CustomCashRegister(deviceId, settings);
        }
    }
    #endregion
}
