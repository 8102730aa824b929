// Stand-in for the Brarovo Front host's API (device results), not the real host.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Brarovo.Front.Api.Data.Device.Results
{
    public class CashRegisterResult
    {
        public CashRegisterResult(decimal? cashSum, decimal? totalIncomeSum, int? sessionNumber, string serialNumber,
            string documentNumber, int? billNumber, string message, string rtcDateTime, string fiscalSign,
            string fnSerialNumber, string comment = null)
        {
            CashSum = cashSum;
            TotalIncomeSum = totalIncomeSum;
            SessionNumber = sessionNumber;
            SerialNumber = serialNumber;
            DocumentNumber = documentNumber;
            BillNumber = billNumber;
            Message = message;
            RtcDateTime = rtcDateTime;
            FiscalSign = fiscalSign;
            FnSerialNumber = fnSerialNumber;
            Comment = comment;
        }

        public decimal? CashSum { get; }
        public decimal? TotalIncomeSum { get; }
        public int? SessionNumber { get; }
        public string SerialNumber { get; }
        public string DocumentNumber { get; }
        public int? BillNumber { get; }
        public string Message { get; set; }
        public string RtcDateTime { get; }
        public string FiscalSign { get; }
        public string FnSerialNumber { get; }
        public string Comment { get; }
        public bool Success { get; set; }
    }

    public class CashRegisterStatus
    {
        public int ErrorCode { get; set; }
        public bool FiscalStorage { get; set; }
        public int FnResponseCode { get; set; }
        public bool IsOfdConnected { get; set; }
        public int OfdBufferedDocuments { get; set; }
        public string OfdChequeDateTime { get; set; }
        public double OfdChequeSum { get; set; }
        public int OfdDocumentNumber { get; set; }
        public int OfdResponseCode { get; set; }
        public int SessionStatus { get; set; }
    }

    public class CashRegisterDriverParameters
    {
        public bool CanPrintBarcode { get; set; }
        public bool CanPrintLogo { get; set; }
        public bool CanPrintQRCode { get; set; }
        public bool CanPrintText { get; set; }
        public bool CanUseFontSizes { get; set; }
        public int Font0Width { get; set; }
        public int Font1Width { get; set; }
        public int Font2Width { get; set; }
        public bool IsCancellationSupported { get; set; }
        public bool SupportsPayInAfterSessionClose { get; set; }
        public bool ZeroCashOnClose { get; set; }
    }

    public class DirectIoResult
    {
        public XElement Document { get; set; }
        public Dictionary<string, string> ResultData { get; set; }
    }

    public class SupportedCommand
    {
        public SupportedCommand(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code { get; }
        public string Name { get; }
    }

    public class QueryInfoResult
    {
        public QueryInfoResult(List<SupportedCommand> supportedCommands, bool canPrintDocuments)
        {
            SupportedCommands = supportedCommands;
            CanPrintDocuments = canPrintDocuments;
        }

        public List<SupportedCommand> SupportedCommands { get; }
        public bool CanPrintDocuments { get; }
    }

    public class CheckFfd12MarkingResult
    {
        public bool IsOnlineValidationError { get; set; }
        public string OnlineValidationErrorDescription { get; set; }
        public int ItemProcessCode { get; set; }
        public int MarkingCodeType { get; set; }
        public int MarkingParseResult { get; set; }
        public int LocalValidateResult { get; set; }
        public int OnlineValidateResult { get; set; }
        public int ItemStatusCode { get; set; }
    }

    public class FiscalTagsResult
    {
    }

    public class FiscalRegisterTaxItem
    {
        public FiscalRegisterTaxItem(string taxId, bool isTaxable, bool isCalculated, decimal taxPercent, string taxName)
        {
            TaxId = taxId;
            IsTaxable = isTaxable;
            IsCalculated = isCalculated;
            TaxPercent = taxPercent;
            TaxName = taxName;
        }

        public string TaxId { get; }
        public bool IsTaxable { get; }
        public bool IsCalculated { get; }
        public decimal TaxPercent { get; }
        public string TaxName { get; }
    }
}
