// Stand-in for the Brarovo Front host's API (device state and settings), not the real host.
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;

namespace Brarovo.Front.Api.Data.Device
{
    public enum State
    {
        New,
        Configuring,
        Started,
        Stopped,
        Disabled,
        Undefined,
        Stopping,
        Starting,
        Paused
    }

    public class DeviceInfo
    {
        public State State { get; set; }
        public string Comment { get; set; }
        public DeviceSettings Settings { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Settings
{
    public class DeviceSettings
    {
        public string FactoryCode { get; set; }
        public string Description { get; set; }
        public List<DeviceSetting> Settings { get; set; }
        public bool Autorun { get; set; }
        public string FriendlyName { get; set; }
    }

    public class CashRegisterSettings : DeviceSettings
    {
        public InternalCustomerDisplaySettings CustomerDisplaySettings { get; set; }
        public DeviceNumberSetting Font0Width { get; set; }
        public DeviceCustomEnumSetting OfdProtocolVersion { get; set; }
        public List<FiscalRegisterPaymentType> FiscalRegisterPaymentTypes { get; set; }
        public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems { get; set; }
    }

    public class InternalCustomerDisplaySettings
    {
        public bool IsEnabled { get; set; }
    }

    public class FiscalRegisterPaymentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public abstract class DeviceSetting
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public class DeviceStringSetting : DeviceSetting
    {
        public string Value { get; set; }
        public int MaxLength { get; set; }
    }

    public class DeviceBooleanSetting : DeviceSetting
    {
        public bool Value { get; set; }
    }

    public enum DeviceNumberSettingKind
    {
        Regular
    }

    public class DeviceNumberSetting : DeviceSetting
    {
        public double? Value { get; set; }
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public DeviceNumberSettingKind SettingKind { get; set; }
    }

    public class DeviceCustomEnumSetting : DeviceSetting
    {
        public List<DeviceCustomEnumSettingValue> Values { get; set; }
    }

    public class DeviceCustomEnumSettingValue
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public string Label { get; set; }
    }
}
