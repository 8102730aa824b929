/*
 * Defines the default setting objects for the cash register and reads the current ones back from a
 * device's settings. Each public static field describes one setting with its name, label, default
 * value and limits, and the factory gathers all of them by reflection into the default settings
 * list. An instance wraps a CashRegisterSettings, and each property looks up its setting by name
 * in that list on every access. A property only finds its setting while the property name equals
 * the Name string of the matching static field.
 */
namespace Brarovo.Front.Api.PrinterCustom
{
    using System.Linq;
    using Brarovo.Front.Api.Data.Device.Settings;

    public class CustomCashRegisterSettings
    {
        #region Fields
        /// <summary>
        /// MaxLength 6 leaves room for a port name with up to three digits after COM.
        /// </summary>
        public static readonly DeviceStringSetting DefaultComPortPrinterStringSetting = new DeviceStringSetting
        {
            Name = "ComPortPrinterStringSetting",
            Label = "Номер COM-порта принтера",
            Value = "COM3",
            MaxLength = 6
        };

        public static readonly DeviceBooleanSetting DefaultEthernetEnableBooleanSetting = new DeviceBooleanSetting
        {
            Name = "EthernetEnableBooleanSetting",
            Value = false,
            Label = "Использовать Ethernet-подключение"
        };

        /// <summary>
        /// MaxLength 15 fits four three-digit groups and three dots (4 × 3 + 3).
        /// </summary>
        public static readonly DeviceStringSetting DefaultIpAddressPrinterStringSetting = new DeviceStringSetting
        {
            Name = "IpAddressPrinterStringSetting",
            Label = "IP-адрес принтера",
            Value = "192.168.000.001",
            MaxLength = 15
        };

        /// <summary>
        /// MaxLength 5 matches the five digits of the largest port number, 65535.
        /// </summary>
        public static readonly DeviceStringSetting DefaultIpPortPrinterStringSetting = new DeviceStringSetting
        {
            Name = "IpPortPrinterStringSetting",
            Label = "IP-порт принтера",
            Value = "9100",
            MaxLength = 5
        };

        public static readonly DeviceStringSetting DefaultPasswordAdminStringSetting = new DeviceStringSetting
        {
            Name = "PasswordAdminStringSetting",
            Label = "Пароль администратора",
            Value = "888888",
            MaxLength = 6
        };

        /// <summary>
        /// The three cash drawer flags are independent booleans; only this one is on by default.
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultCashDrawerEnableBooleanSetting = new DeviceBooleanSetting
        {
            Name = "CashDrawerEnableBooleanSetting",
            Value = true,
            Label = "Денежный ящик"
        };

        public static readonly DeviceBooleanSetting DefaultCashDrawInfoXReportBooleanSetting = new DeviceBooleanSetting
        {
            Name = "CashDrawInfoXReportBooleanSetting",
            Value = false,
            Label = "ДЯ в X-отчете"
        };

        public static readonly DeviceBooleanSetting DefaultCashDrawInfoZReportBooleanSetting = new DeviceBooleanSetting
        {
            Name = "CashDrawInfoZReportBooleanSetting",
            Value = false,
            Label = "ДЯ в Z-отчете"
        };

        /// <summary>
        /// Unlike the readonly fields, this one and the two threshold fields below can be
        /// reassigned; the factory collects whatever object each holds when it builds its defaults.
        /// </summary>
        public static DeviceNumberSetting DefaultDebugModeNumberSetting = new DeviceNumberSetting
        {
            Name = "DebugModeNumberSetting",
            MinValue = 0,
            MaxValue = 7,
            Value = 1,
            Label = "Уровень диагностики"
        };

        public static DeviceNumberSetting DefaultUnsentMessagesThrensholdNumberSettingNumberSetting = new DeviceNumberSetting
        {
            Name = "UnsentMessagesThrensholdNumberSetting",
            MinValue = 1,
            MaxValue = 255,
            Value = 50,
            Label = "Кол-во сообщений"
        };

        /// <summary>
        /// The Name here differs from the field name; the matching property is named
        /// UnsenDaysThrensholdNumberSetting so that nameof yields this exact string.
        /// </summary>
        public static DeviceNumberSetting DefaultUnsentDaysThrensholdNumberSettingNumberSetting = new DeviceNumberSetting
        {
            Name = "UnsenDaysThrensholdNumberSetting",
            MinValue = 1,
            MaxValue = 31,
            Value = 5,
            Label = "Кол-во дней"
        };

        public static readonly DeviceBooleanSetting DefaultIgnorePaperBooleanSetting = new DeviceBooleanSetting
        {
            Name = "IgnorePaperBooleanSetting",
            Value = false,
            Label = "Игнорировать бумагу"
        };

        /// <summary>
        /// A null settings is stored as is, and any property read then throws
        /// NullReferenceException.
        /// </summary>
        private readonly CashRegisterSettings deviceSettings;
        #endregion
        public CustomCashRegisterSettings(CashRegisterSettings settings)
        {
            this.deviceSettings = settings;
        }

        /// <summary>
        /// Returns the first setting whose Name matches, so any later duplicates are never seen; a
        /// missing name yields null, and a match of another setting type throws
        /// InvalidCastException.
        /// </summary>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            return (T)this.deviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
        }
        /// <summary>
        /// nameof gives each property's own name as the lookup key, so DebugModeNumberSetting looks
        /// for a setting named DebugModeNumberSetting; renaming a property without renaming the
        /// Name string makes it return null.
        /// </summary>
        public DeviceStringSetting ComPortPrinterStringSetting => GetSetting<DeviceStringSetting>(nameof(ComPortPrinterStringSetting));
        public DeviceBooleanSetting EthernetEnableBooleanSetting => GetSetting<DeviceBooleanSetting>(nameof(EthernetEnableBooleanSetting));
        public DeviceStringSetting IpAddressPrinterStringSetting => GetSetting<DeviceStringSetting>(nameof(IpAddressPrinterStringSetting));
        public DeviceStringSetting IpPortPrinterStringSetting => GetSetting<DeviceStringSetting>(nameof(IpPortPrinterStringSetting));
        public DeviceStringSetting PasswordAdminStringSetting => GetSetting<DeviceStringSetting>(nameof(PasswordAdminStringSetting));
        public DeviceBooleanSetting CashDrawerEnableBooleanSetting => GetSetting<DeviceBooleanSetting>(nameof(CashDrawerEnableBooleanSetting));
        public DeviceBooleanSetting CashDrawInfoXReportBooleanSetting => GetSetting<DeviceBooleanSetting>(nameof(CashDrawInfoXReportBooleanSetting));
        public DeviceBooleanSetting CashDrawInfoZReportBooleanSetting => GetSetting<DeviceBooleanSetting>(nameof(CashDrawInfoZReportBooleanSetting));
        public DeviceNumberSetting DebugModeNumberSetting => GetSetting<DeviceNumberSetting>(nameof(DebugModeNumberSetting));
        public DeviceNumberSetting UnsentMessagesThrensholdNumberSetting => GetSetting<DeviceNumberSetting>(nameof(UnsentMessagesThrensholdNumberSetting));
        public DeviceNumberSetting UnsenDaysThrensholdNumberSetting => GetSetting<DeviceNumberSetting>(nameof(UnsenDaysThrensholdNumberSetting));
        public DeviceBooleanSetting IgnorePaperBooleanSetting => GetSetting<DeviceBooleanSetting>(nameof(IgnorePaperBooleanSetting));
    }
}
