// Stand-in for the Brarovo Front host's API (device tasks), not the real host.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Corporation;
using Brarovo.Front.Api.Data.Print;

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public enum FfdDocumentType
    {
        Sale = 1,
        Returning = 2,
        Buy = 3,
        BuyReturning = 4,
        Income = Returning,
        ExpenseFree = Buy,
        IncomingFreeExpense = BuyReturning
    }

    public enum TaxationSystem
    {
        Common,
        Osn,
        UsnIncome,
        UsnIncomeOutcome,
        Envd,
        Eshn,
        Patent
    }

    public enum ChequeTransferType
    {
        Cash,
        PaymentCard,
        CustomerAccount,
        SDK,
        PrePayment,
        OnlineOrder,
        OnlineOrderPrepayment
    }

    public enum CorrectionReason
    {
        SelfEmployed,
        Instruction
    }

    /// <summary>Units of ChequeSaleFfd12.Unit; 0 is a single item.</summary>
    public static class ChequeSaleFfd12Unit
    {
        public const int SingleItem = 0;
    }

    public class ChequeSaleFfd12
    {
        public string MarkingCode { get; set; }
        public bool? IsFractionalAmount { get; set; }
        public int Unit { get; set; }
        public int? AmountNumerator { get; set; }
        public int? AmountDenominator { get; set; }
    }

    public class ChequeSale
    {
        public string Name { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Sum { get; set; }
        public decimal? Discount { get; set; }
        public decimal? DiscountSum { get; set; }
        public decimal? Increase { get; set; }
        public decimal? IncreaseSum { get; set; }
        public string TaxId { get; set; }
        public bool IsTaxable { get; set; }
        public bool IsCalculated { get; set; }
        public decimal? Vat { get; set; }
        public string ItemCategory { get; set; }
        public ChequeTransferType TransferType { get; set; }
        public string CommodityCode { get; set; }
        public Contractor Contractor { get; set; }
        public ChequeSaleFfd12 Ffd12 { get; set; }
    }

    public class ChequePayment
    {
        public decimal Sum { get; set; }
    }

    public class ChequeTask
    {
        public Guid OrderId { get; set; }
        public int? BillNumber { get; set; }
        public int TableNumber { get; set; }
        public string TableNumberLocalized { get; set; }
        public string CashierName { get; set; }
        public FfdDocumentType? DocumentType { get; set; }
        public bool IsRefund { get; set; }
        public bool IsBuy { get; set; }
        public TaxationSystem? TaxationSystem { get; set; }
        public bool IsOfdElectronicChequeOnly { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public decimal ResultSum { get; set; }
        public decimal CashPayment { get; set; }
        public List<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();
        public decimal PrepaymentSum { get; set; }
        public decimal CreditSum { get; set; }
        public decimal? DiscountSum { get; set; }
        public decimal? DiscountPercent { get; set; }
        public decimal? IncreaseSum { get; set; }
        public decimal? IncreasePercent { get; set; }
        public bool PrintVat { get; set; }
        public string OfdEmail { get; set; }
        public string OfdPhoneNumber { get; set; }
        public string AdditionalChequeAttribute { get; set; }
        public string SettlementAddress { get; set; }
        public string SettlementPlace { get; set; }
        public Document TextBeforeCheque { get; set; }
        public Document TextAfterCheque { get; set; }
    }

    public class Ffd11CorrectionTask : ChequeTask
    {
        public CorrectionReason CorrectionReason { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DocumentNumber { get; set; }
        public decimal ConsiderationSum { get; set; }
    }

    public class Ffd10CorrectionTask
    {
    }

    public class CheckFfd12MarkingTask
    {
        public ChequeSale ChequeSale { get; set; }
    }

    public class ZReportTask
    {
        public bool PrintCashRegisterTape { get; set; }
    }

    public class XReportTask
    {
    }

    public class OpenSessionTask
    {
    }

    public class PayInTask
    {
        public decimal Sum { get; set; }
    }

    public class PayOutTask
    {
        public decimal Sum { get; set; }
    }

    public class PrintTextTask
    {
        public Document Document { get; set; }
    }

    public class DirectIoTask
    {
        public string CommandCode { get; set; }
    }

    public class BillTask
    {
    }

    public class GetCashRegisterStatusTask
    {
    }

    public class GetFiscalTagsTask
    {
    }

    public class CustomerDisplayTextTask
    {
    }
}
