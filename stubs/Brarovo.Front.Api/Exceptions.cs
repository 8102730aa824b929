// Stand-in for the Brarovo Front host's API (exceptions), not the real host.
using System;

namespace Brarovo.Front.Api.Exceptions
{
    public class DeviceException : Exception
    {
        public DeviceException()
        {
        }

        public DeviceException(string message) : base(message)
        {
        }

        public DeviceException(int errorCode, string message) : base(message) => ErrorCode = errorCode;

        public int? ErrorCode { get; }
    }

    public class DeviceNotStartedException : DeviceException
    {
        public DeviceNotStartedException(string message) : base(message)
        {
        }
    }

    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message)
        {
        }
    }

    public class PaymentSystemRegistrationException : Exception
    {
    }

    public class DeviceRegistrationException : Exception
    {
    }
}
