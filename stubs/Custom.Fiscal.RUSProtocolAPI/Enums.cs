// Stand-in for the Custom printer's protocol library (simulated printer), not the real library.
// Enumerations the plugin names; only the members it and its configuration use.
namespace Custom.Fiscal.RUSProtocolAPI.Enums
{
    public enum ComunicationTypeEnum
    {
        RS232,
        Ethernet
    }

    public enum LogLevelEnum
    {
        None,
        All
    }

    /// <summary>Kind of fiscal cheque.</summary>
    public enum ReceiptTypeEnum
    {
        Sale,
        SaleReturn,
        Purchase,
        PurchaseReturn
    }

    /// <summary>Kind of a cheque line (only printed by the simulated printer).</summary>
    public enum ReceiptItemTypeEnum
    {
        Sale,
        SaleReturn,
        Buy,
        BuyReturn,
        Purchase,
        PurchaseReturn,
        Expense,
        ReturnExpense,
        ReturnIncome
    }

    public enum TaxCodeEnum
    {
        BasicTax = 1,
        StTax = 2,
        StWithExpensesTax = 4,
        UtiiTax = 8,
        UatTax = 16,
        PatentTax = 32
    }

    public enum PaymentWayEnum
    {
        FullPaymentAtTheTimeOfDelivery,
        FullPayment,
        AdvancedPayment,
        PartialPayment,
        CreditPayment,
        FullCreditPayment,
        CreditTransfer,
        CreditRepayment
    }

    /// <summary>Payment subject; the plugin's category config (src/App.config) maps to these by name.</summary>
    public enum PaymentSubjectEnum
    {
        None,
        GoodsInFull,
        ExciseGoods,
        Work,
        Service
    }

    public enum CodeOfGoodsEnum
    {
        Invalid,
        GoodItself,
        MarkedGoods,
        MarkedGoodsFfd12,
        MarkedProductionFurs,
        MDLPTobacco
    }

    public enum OFDDataTypeEnum
    {
        AgentType,
        SellerName,
        SellerTIN,
        ExtraContact,
        AddressOfBuyer
    }

    public enum CorrectionReceiptTypeEnum
    {
        rtPrihodCorrection1,
        rtRashodCorrection1,
        rtPrihodCorrection2,
        rtRashodCorrection2,
        Expense,
        ExpenseIndependentCalculation,
        IncomeIndependentCalculation
    }

    public enum CorrectionTypeEnum
    {
        Type_0,
        Type_1
    }

    public enum MCConfirmationEnum
    {
        eUserConfirmation,
        Reset
    }

    public enum RepeatDocumentEnum
    {
        LastDocument,
        SuOFDExchangeStatus
    }

    /// <summary>The plugin names the "no rounding" value both ways.</summary>
    public enum RoundingEnum
    {
        NoRound = 0,
        NoRounding = NoRound
    }

    public enum FontSizeEnum
    {
        Normal = 0,
        Font9 = 9,
        Font10 = 10,
        Font11 = 11
    }

    public enum BarcodePositionEnum
    {
        Center
    }

    public enum Barcode1DTypeEnum
    {
        CODE128
    }
}
