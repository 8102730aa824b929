// Stand-in for the Brarovo Front host's API (attributes), not the real host.
using System;

namespace Brarovo.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}

namespace Brarovo.Front.Api.Attributes.JetBrains
{
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }

    public sealed class NotNullAttribute : Attribute
    {
    }

    public sealed class AllowNullAttribute : Attribute
    {
    }

    public sealed class AllowNullOutputAttribute : Attribute
    {
    }
}
