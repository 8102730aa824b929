// Stand-in for the Custom printer's protocol library (simulated printer), not the real library.
// Answers of the simulated printer and the table rows the plugin writes.
using System;

namespace Custom.Fiscal.RUSProtocolAPI.CustomRU
{
    /// <summary>Every answer: ErrorCode 0 means the command was done.</summary>
    public class APIBaseResponse
    {
        public int ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class APIPrinterInfoResponse : APIBaseResponse
    {
        public string Model { get; set; }
        public string Version { get; set; }
        public string SerialNumber { get; set; }
        public string ActualFM { get; set; }
        public string RegistrationProtocolVersion { get; set; }
    }

    public class APIPrinterStatusResponse : APIBaseResponse
    {
        public bool PrinterError { get; set; }
        public bool CoverOpen { get; set; }
        public bool CutterError { get; set; }
        public bool DateNotSet { get; set; }
        public bool DayOpen { get; set; }
        public bool FWUpdateWaiting { get; set; }
        public bool HWInitJumperOn { get; set; }
        public bool PaperJam { get; set; }
        public bool PaperNearEnd { get; set; }
        public bool PaperPresent { get; set; }
        public bool PrinterIdle { get; set; }
        public bool Printing { get; set; }
        public bool ResetNeeded { get; set; }
        public bool Serialized { get; set; }
    }

    public class APIShiftStatusResponse : APIBaseResponse
    {
        public int Number { get; set; }

        /// <summary>0 closed, 1 open, 2 open for more than 24 hours.</summary>
        public int Status { get; set; }
    }

    public class APIReceiptStatusResponse : APIBaseResponse
    {
        public bool FiscalReceiptInProgress { get; set; }
        public bool NotFiscalReceiptInProgress { get; set; }

        /// <summary>0 no fiscal document, 1 opened without lines, 2 lines registered.</summary>
        public int FiscalReceiptStep { get; set; }
    }

    public class APILastReceiptDataResponse : APIBaseResponse
    {
        public int DocumentNumber { get; set; }
        public long DocumentAmount { get; set; }
        public DateTime Date { get; set; }
    }

    public class APITicketInfoResponse : APIBaseResponse
    {
        public int LastFDDocumentNumber { get; set; }
        public long LastFDFiscalSignature { get; set; }
    }

    public class APITicketTotalStatusResponse : APIBaseResponse
    {
        public long SubTotal { get; set; }
    }

    public class APICheckSubtotalResponse : APIBaseResponse
    {
        public long SubtotalAmount { get; set; }
    }

    public class APICheckClosingResponse : APIBaseResponse
    {
        /// <summary>Paid minus total in kopecks; negative when short (the cheque stays open).</summary>
        public long ChangeAmount { get; set; }
    }

    public class APIDrawerCounterStatusResponse : APIBaseResponse
    {
        public long Cash { get; set; }
    }

    public class APIDayTotalStatusResponse : APIBaseResponse
    {
        public long SalePayment1Amount { get; set; }
        public long SalePayment2Amount { get; set; }
        public long SaleReturnPayment1Amount { get; set; }
        public long SaleReturnPayment2Amount { get; set; }
    }

    public class APINotTrasmittedCounterStatusResponse : APIBaseResponse
    {
        public int NotTrasmittedCount { get; set; }
    }

    public class APIGetDateResponse : APIBaseResponse
    {
        public DateTime Date { get; set; }
    }

    public class APIGetReportPaymentResponse : APIBaseResponse
    {
        public int DocumentNumber { get; set; }
        public long FiscalSignature { get; set; }
        public int OperatorCode { get; set; }
    }

    public class APIGetOperatorTableRowResponse : APIBaseResponse
    {
        public APIOperator Item { get; set; }
    }

    public class APICheckMKResponse : APIBaseResponse
    {
        public int AdditionalErrorReason { get; set; }
        public int KMCodeType_2100 { get; set; }
        public int ResponseCodes_2105 { get; set; }
        public int KMCheckResult_2106 { get; set; }
        public int PlanedStatusOISMResult_2109 { get; set; }
    }

    public class APIItemModifierResponse : APIBaseResponse
    {
    }

    public class APISubtotalModifierResponse : APIBaseResponse
    {
    }

    public class APIEntryReverseResponse : APIBaseResponse
    {
    }

    public class APIZReportResponse : APIBaseResponse
    {
    }

    /// <summary>Raw answer of the fiscal memory (FN).</summary>
    public class APIFMResponse : APIBaseResponse
    {
        public byte[] FMData { get; set; }
    }

    /// <summary>
    /// OFD exchange status read from FMData: [0] exchange state, [1] read flag, [2-3] unsent count,
    /// [4-7] first unsent document number, [8-12] its date (yy mm dd hh mi).
    /// </summary>
    public class APIFMOFDStatusResponse : APIFMResponse
    {
        public APIFMOFDStatusResponse(APIFMResponse response)
        {
            ErrorCode = response.ErrorCode;
            ErrorDescription = response.ErrorDescription;
            FMData = response.FMData;
            if (FMData != null && FMData.Length >= 13)
            {
                FMQuantityForTramsmition = BitConverter.ToUInt16(FMData, 2);
                if (FMQuantityForTramsmition > 0)
                {
                    FMFirstFDDateToTransmition = new DateTime(2000 + FMData[8], FMData[9], FMData[10], FMData[11], FMData[12], 0);
                }
            }
        }

        public int FMQuantityForTramsmition { get; set; }
        public DateTime FMFirstFDDateToTransmition { get; set; }
    }

    /// <summary>Row of the operator (cashier) table.</summary>
    public class APIOperator
    {
        public string Description { get; set; }
        public string TinCashier { get; set; }
        public int Code { get; set; }
        public int Password { get; set; }
        public int Department { get; set; }
        public int DiscMarkup { get; set; }
        public int Macro { get; set; }
        public int Payment { get; set; }
        public int Program { get; set; }
        public int ProgrammingMode { get; set; }
        public int ReadingMode { get; set; }
        public int Refunds { get; set; }
        public int RegisteringMode { get; set; }
        public int OperatorReport { get; set; }
        public int SubtotalDiscMarkup { get; set; }
        public int Temporary { get; set; }
        public int Void { get; set; }
        public int WriteOffs { get; set; }
        public int OperatorZeroset { get; set; }
        public int FiscalZerosetting { get; set; }
        public int ZerosettingMode { get; set; }
    }

    /// <summary>Cheque header row.</summary>
    public class APITkRow
    {
        public int Font { get; set; }
        public int LayoutType { get; set; }
        public string Text { get; set; }
    }
}
