// Stand-in for the Brarovo Front host's API (common data), not the real host.
using System.Xml.Linq;

namespace Brarovo.Front.Api.Data.Common
{
    public enum DocumentType
    {
        Payment = 1,
        Refund = 2,
        Deposit = 3,
        Withdrawal = 4
    }

    public interface ICafeSession
    {
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
        string Name { get; }
        string TaxpayerId { get; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder
    {
    }
}

namespace Brarovo.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Corporation
{
    public class Contractor
    {
        public string Name { get; set; }
        public string TaxpayerId { get; set; }
        public string PhoneNumber { get; set; }
    }
}
