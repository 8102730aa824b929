// Stand-in for the Custom printer's protocol library (simulated printer), not the real library.
// ProtocolAPI talks to an in-memory printer; no serial port or socket is ever opened.
using System;
using Custom.Fiscal.RUSProtocolAPI.Comunication;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Custom.Fiscal.RUSProtocolAPI.Enums;

namespace Custom.Fiscal.RUSProtocolAPI
{
    public static class CommandResults
    {
        public const int CO_R_OK = 0;
    }

    /// <summary>
    /// Commands of the printer. The printer behind an endpoint (port name, or address:port) is
    /// shared by every ProtocolAPI on it for the life of the process; the connection is per
    /// instance. Amounts are kopecks, quantities thousandths, percents hundredths.
    /// </summary>
    public class ProtocolAPI
    {
        private SimulatedPrinter printer;
        private bool connected;

        public event EventHandler<PortStatusEventArgs> PortStatusChangedEvent;

        public ComunicationTypeEnum ComunicationType { get; set; }

        /// <summary>RS232: baud, data bits, Handshake, Parity, port name, StopBits, dtr, rts. Ethernet: port, address.</summary>
        public object[] ComunicationParams { get; set; }

        public LogLevelEnum LogLevel { get; set; }

        /// <summary>Fails with 5 on an empty port name/address or a port outside 1-65535.</summary>
        public APIBaseResponse OpenConnection()
        {
            string endpoint = Endpoint();
            if (endpoint == null) return Answer(new APIBaseResponse(), Errors.PortError);
            if (!connected)
            {
                printer = SimulatedPrinter.For(endpoint);
                connected = true;
                PortStatusChangedEvent?.Invoke(this, new PortStatusEventArgs(PortStatusEventArgs.StatusType.Connected));
            }
            return Answer(new APIBaseResponse(), 0);
        }

        public APIBaseResponse CloseConnection()
        {
            if (connected)
            {
                // The state changes before the event, so a handler that closes again raises nothing.
                connected = false;
                PortStatusChangedEvent?.Invoke(this, new PortStatusEventArgs(PortStatusEventArgs.StatusType.Disconnected));
            }
            return Answer(new APIBaseResponse(), 0);
        }

        public APIPrinterInfoResponse GetPrinterInfo(string operatorPassword)
        {
            return Query<APIPrinterInfoResponse>(operatorPassword, (p, r) =>
            {
                // This stub returns fixed model, firmware and protocol version strings, and only
                // the serial and storage numbers come from the simulated printer, unlike the real
                // library, which reads all of them from the connected device.
                r.Model = "CUSTOM Q3X-Ф";
                r.Version = "5.03.10";
                r.SerialNumber = p.SerialNumber;
                r.ActualFM = p.FnNumber;
                r.RegistrationProtocolVersion = "1.2";
            });
        }

        public APIPrinterStatusResponse GetPrinterStatus(string operatorPassword)
        {
            return Query<APIPrinterStatusResponse>(operatorPassword, (p, r) =>
            {
                // This stub always reports paper as present and the printer as serialized, unlike
                // the real library, which reports the device's own sensor and fiscal state.
                r.PaperPresent = true;
                r.Serialized = true;
                r.DayOpen = p.ShiftOpen;
                r.PrinterIdle = !p.FiscalInProgress && !p.NonFiscalInProgress;
            });
        }

        /// <summary>
        /// This stub returns the computer's clock, unlike the real library, which returns the
        /// printer's own date and time.
        /// </summary>
        public APIGetDateResponse GetPrinterDateTime(string operatorPassword)
            => Query<APIGetDateResponse>(operatorPassword, (p, r) => r.Date = DateTime.Now);

        public APIShiftStatusResponse ShiftStatus(string operatorPassword)
        {
            return Query<APIShiftStatusResponse>(operatorPassword, (p, r) =>
            {
                r.Status = p.ShiftStatus;
                r.Number = p.ShiftNumber;
            });
        }

        public APIBaseResponse OpenFiscalDay(string operatorPassword, bool printReport, bool printHeader)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.OpenShift());

        /// <summary>
        /// This stub drops the extra flags, including ignorePaper, and the shorter overload also
        /// ignores printReport and printHeader, whereas the real library passes these options to
        /// the printer.
        /// </summary>
        public APIBaseResponse OpenFiscalDay(string operatorPassword, bool printReport, bool printHeader, bool flag1, bool flag2, bool flag3, bool ignorePaper)
            => OpenFiscalDay(operatorPassword, printReport, printHeader);

        public APIBaseResponse XReport(string operatorPassword, bool cashDrawerInfo)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.XReport(cashDrawerInfo));

        public APIBaseResponse XReport(string operatorPassword, bool cashDrawerInfo, bool ignorePaper)
            => XReport(operatorPassword, cashDrawerInfo);

        public APIZReportResponse ZReport(string operatorPassword, bool printReport, bool printHeader, bool cashDrawerInfo)
            => Run<APIZReportResponse>(operatorPassword, (p, r) => p.CloseShift(cashDrawerInfo));

        public APIZReportResponse ZReport(string operatorPassword, bool printReport, bool printHeader, bool cashDrawerInfo,
            bool flag1, bool flag2, bool flag3, bool ignorePaper)
            => ZReport(operatorPassword, printReport, printHeader, cashDrawerInfo);

        public APIReceiptStatusResponse GetReceiptStatus(string operatorPassword)
        {
            return Query<APIReceiptStatusResponse>(operatorPassword, (p, r) =>
            {
                r.FiscalReceiptInProgress = p.FiscalInProgress;
                r.NotFiscalReceiptInProgress = p.NonFiscalInProgress;
                r.FiscalReceiptStep = p.ReceiptStep;
            });
        }

        public APIBaseResponse OpenFiscalDocument(string operatorPassword, bool printCheque, bool printHeader, ReceiptTypeEnum receiptType, TaxCodeEnum taxCode)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.OpenCheque(receiptType, taxCode));

        public APIBaseResponse OpenFiscalDocument(string operatorPassword, bool printCheque, bool printHeader, ReceiptTypeEnum receiptType, TaxCodeEnum taxCode,
            bool flag1, bool flag2, bool flag3, bool flag4, bool ignorePaper)
            => OpenFiscalDocument(operatorPassword, printCheque, printHeader, receiptType, taxCode);

        public APIBaseResponse OpenCorrectionDocument(string operatorPassword, bool printDocument, bool printHeader, CorrectionReceiptTypeEnum receiptType,
            TaxCodeEnum taxCode, CorrectionTypeEnum correctionType, string documentNumber, DateTime documentDate, string documentReason)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.OpenCorrection(receiptType, taxCode, correctionType, documentNumber, documentDate));

        public APIBaseResponse OpenNotFiscalDocument(string operatorPassword)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.OpenNonFiscal());

        public APIBaseResponse CloseNotFiscallDocument(string operatorPassword)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.CloseNonFiscal());

        /// <summary>Cheque line without marking code.</summary>
        public APIBaseResponse PrintRecItem(string operatorPassword, ReceiptItemTypeEnum itemType, bool hasDiscountAddon, bool hasPaymentSubj,
            bool hasGoodsAssortment, bool hasNumberCustomsDeclaration, bool excludeModifier, PaymentWayEnum paymentWayType,
            PaymentSubjectEnum paymentSubject, string codeCountryProducer, long quantity, long amount, long excise, int deptNumber,
            int discountAddonType1, int discountAddonType2, long discountAddonAmount, string text, string paymentSubjectText,
            CodeOfGoodsEnum goodsType, string goodsAssortmentGTIN, string goodsAssortmentSerial, string numberCustomsDeclarationText,
            bool hasDiscountAddon2, int discountAddonType3, int discountAddonType4, long discountAddonAmount2, bool operationBetweenOrganization)
        {
            return Run<APIBaseResponse>(operatorPassword, (p, r) => p.AddItem(text, quantity, amount, deptNumber,
                hasDiscountAddon, discountAddonType1, discountAddonType2, discountAddonAmount,
                hasDiscountAddon2, discountAddonType3, discountAddonType4, discountAddonAmount2, false, null));
        }

        /// <summary>
        /// Cheque line with FFD 1.2 tags. A marked line (goods type other than Invalid/GoodItself)
        /// whose MKCode_tag2000 fails the local check answers 0x823 and waits for MCConfirmationForMC.
        /// </summary>
        public APIBaseResponse PrintRecItem(string operatorPassword, ReceiptItemTypeEnum itemType, bool hasDiscountAddon, bool hasPaymentSubj,
            bool hasGoodsAssortment, bool hasNumberCustomsDeclaration, bool excludeModifier, PaymentWayEnum paymentWayType,
            PaymentSubjectEnum paymentSubject, string codeCountryProducer, long quantity, long amount, long excise, int deptNumber,
            int discountAddonType1, int discountAddonType2, long discountAddonAmount, string text, string paymentSubjectText,
            CodeOfGoodsEnum goodsType, string goodsAssortmentGTIN, string goodsAssortmentSerial, string numberCustomsDeclarationText,
            bool hasDiscountAddon2, int discountAddonType3, int discountAddonType4, long discountAddonAmount2, bool operationBetweenOrganization,
            bool subdividedMKGoods_tag1291, bool branchOfpaymentSubject_tag1260, int MKCodeType_tag2100, int MKCodeLength, string MKCode_tag2000,
            int CodeField91Position, int CodeField92Position, int CodeType_tag13XX, bool hasCodeMeasureType_tag2108, int CodeMeasureType_tag2108,
            long Numerator_tag1293, long Denominator_tag1294, string FOIV_tag1262, DateTime DateOfDocReason_tag1263,
            string NumberOfDocReason_tag1264, string ValueOfBrunchProperty_tag1265, bool MKCodeNoOism, bool GK)
        {
            bool marked = goodsType != CodeOfGoodsEnum.Invalid && goodsType != CodeOfGoodsEnum.GoodItself;
            return Run<APIBaseResponse>(operatorPassword, (p, r) => p.AddItem(text, quantity, amount, deptNumber,
                hasDiscountAddon, discountAddonType1, discountAddonType2, discountAddonAmount,
                hasDiscountAddon2, discountAddonType3, discountAddonType4, discountAddonAmount2, marked, MKCode_tag2000));
        }

        public APIBaseResponse MCConfirmationForMC(string operatorPassword, MCConfirmationEnum confirmation)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.ConfirmMarking(confirmation));

        /// <summary>Local check of a marking code: "01" + 14-digit GTIN + "21" + serial passes, else 2083; no quantity is 105.</summary>
        public APICheckMKResponse CheckMK(string operatorPassword, bool hasCodeOfGoods1, CodeOfGoodsEnum goodsType, bool subdividedKMGoods_tag1291,
            long quantity, int KMCodeType_tag2100, int KMCodeLength, string KMCode_tag2000, int CodeField91Position, int CodeField92Position,
            int CodeType_tag13XX, bool withoutOISM, bool hasMKID_tag2101, string MKID_tag2101, bool hasPlaningStatus_tag2003,
            int PlaningStatus_tag2003, long Numerator_tag1293, long Denominator_tag1294, int CodeMeasureType_tag2108,
            bool hasCodeOfGoods2, int CodeOfGoods2Length, string CodeOfGoods2, int CodeOfGoods2Type_tag13XX,
            bool hasCodeOfGoods3, int CodeOfGoods3Length, string CodeOfGoods3, int CodeOfGoods3Type_tag13XX)
        {
            return Run<APICheckMKResponse>(operatorPassword, (p, r) =>
            {
                if (quantity <= 0) return Errors.BadParameters;
                bool passed = SimulatedPrinter.MarkingCodePasses(KMCode_tag2000);
                r.AdditionalErrorReason = passed ? 0 : 1;
                r.KMCodeType_2100 = passed ? 1 : 0;
                r.ResponseCodes_2105 = passed ? 0 : 1;
                // Bit 0: code checked, bit 1: check passed.
                r.KMCheckResult_2106 = passed ? 3 : 1;
                r.PlanedStatusOISMResult_2109 = passed ? 1 : 0;
                return passed ? 0 : Errors.MarkingNotConfirmed;
            });
        }

        public APIItemModifierResponse ItemModifier(string operatorPassword, bool isAddOn, bool isPercentage, bool printSubtotal, long amount, string description)
            => Run<APIItemModifierResponse>(operatorPassword, (p, r) => p.ModifyLastItem(isAddOn, isPercentage, amount));

        public APISubtotalModifierResponse SubtotalModifier(string operatorPassword, bool isAddOn, bool isPercentage, bool printSubtotal, long amount, string description)
            => Run<APISubtotalModifierResponse>(operatorPassword, (p, r) => p.ModifySubtotal(isAddOn, isPercentage, amount, printSubtotal));

        public APIEntryReverseResponse EntryReverse(string operatorPassword, long quantity, long amount, int deptNumber, string text)
            => Run<APIEntryReverseResponse>(operatorPassword, (p, r) => p.Reverse(quantity, amount, deptNumber, text));

        public APICheckSubtotalResponse CheckSubtotal(string operatorPassword, bool print)
        {
            return Run<APICheckSubtotalResponse>(operatorPassword, (p, r) =>
            {
                r.SubtotalAmount = p.Subtotal;
                return p.CheckSubtotal(print);
            });
        }

        public APITicketTotalStatusResponse GetTicketTotalStatus(string operatorPassword)
            => Query<APITicketTotalStatusResponse>(operatorPassword, (p, r) => r.SubTotal = p.Subtotal);

        public APIBaseResponse SendOFDData(string operatorPassword, OFDDataTypeEnum dataType, int length, byte[] data)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.KeepOfdData(dataType, length, data));

        public APICheckClosingResponse CheckClosing(string operatorPassword, long cashAmount, bool subTotalRounding, long cardAmount,
            long advanceAmount, long creditAmount, long countRepAmount, RoundingEnum rounding,
            bool hasAdditionalProperty, string additionalProperty, bool hasReciever, string reciever, bool hasRecieverINN, string recieverINN,
            bool hasUserProperty, string userPropertyName, string userPropertyValue,
            bool hasAddressOfPayment, string addressOfPayment, bool hasPlaceOfPayment, string placeOfPayment)
        {
            return CheckClosing(operatorPassword, cashAmount, subTotalRounding, cardAmount, advanceAmount, creditAmount, countRepAmount, rounding,
                false, 0, hasAdditionalProperty, additionalProperty, hasReciever, reciever, hasRecieverINN, recieverINN,
                hasUserProperty, userPropertyName, userPropertyValue, hasAddressOfPayment, addressOfPayment, hasPlaceOfPayment, placeOfPayment,
                true, false, "");
        }

        /// <summary>
        /// Pays the open cheque with cash, card, advance, credit and counter-representation.
        /// ChangeAmount = paid - total; negative leaves the cheque open. With kopecsRounding the
        /// total's kopeck part becomes kopecsRoundingSum first.
        /// </summary>
        public APICheckClosingResponse CheckClosing(string operatorPassword, long cashAmount, bool subTotalRounding, long cardAmount,
            long advanceAmount, long creditAmount, long countRepAmount, RoundingEnum rounding, bool kopecsRounding, int kopecsRoundingSum,
            bool hasAdditionalProperty, string additionalProperty, bool hasReciever, string reciever, bool hasRecieverINN, string recieverINN,
            bool hasUserProperty, string userPropertyName, string userPropertyValue,
            bool hasAddressOfPayment, string addressOfPayment, bool hasPlaceOfPayment, string placeOfPayment,
            bool operationBetweenOrganizations, bool automatMode, string automatNumber)
        {
            return Run<APICheckClosingResponse>(operatorPassword, (p, r) =>
            {
                long[] tenders = { cashAmount, cardAmount, advanceAmount, creditAmount, countRepAmount };
                int code = p.Close(tenders, kopecsRounding, kopecsRoundingSum, hasAddressOfPayment ? addressOfPayment : null,
                    hasPlaceOfPayment ? placeOfPayment : null, out long change);
                r.ChangeAmount = change;
                return code;
            });
        }

        public APIBaseResponse CheckCancellation(string operatorPassword)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.Cancel());

        public APIBaseResponse Deposit(string operatorPassword, long amount)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.MoveCash(amount, true));

        public APIBaseResponse Withdrawal(string operatorPassword, long amount)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.MoveCash(amount, false));

        public APIDrawerCounterStatusResponse GetDrawerCounterStatus(string operatorPassword)
            => Query<APIDrawerCounterStatusResponse>(operatorPassword, (p, r) => r.Cash = p.Cash);

        /// <summary>Totals of the shift: Payment1 cash, Payment2 card.</summary>
        public APIDayTotalStatusResponse GetDayTotalStatus(string operatorPassword)
        {
            return Query<APIDayTotalStatusResponse>(operatorPassword, (p, r) =>
            {
                r.SalePayment1Amount = p.DayTotals[0, 0];
                r.SalePayment2Amount = p.DayTotals[0, 1];
                r.SaleReturnPayment1Amount = p.DayTotals[1, 0];
                r.SaleReturnPayment2Amount = p.DayTotals[1, 1];
            });
        }

        /// <summary>
        /// This stub only writes a line to the simulated tape and opens nothing, unlike the real
        /// library, which signals the drawer connected to the printer.
        /// </summary>
        public APIBaseResponse OpenCashDrawer(string operatorPassword, int drawerNumber)
            => Tape(operatorPassword, "*** ОТКРЫТ ДЕНЕЖНЫЙ ЯЩИК №" + drawerNumber + " ***");

        public APILastReceiptDataResponse GetLastReceiptData(string operatorPassword)
        {
            return Query<APILastReceiptDataResponse>(operatorPassword, (p, r) =>
            {
                r.DocumentNumber = p.LastReceiptNumber;
                r.DocumentAmount = p.LastReceiptAmount;
                r.Date = p.LastReceiptDate;
            });
        }

        public APITicketInfoResponse GetTicketInfo(string operatorPassword)
        {
            return Query<APITicketInfoResponse>(operatorPassword, (p, r) =>
            {
                r.LastFDDocumentNumber = p.LastDocumentNumber;
                r.LastFDFiscalSignature = p.LastFiscalSign;
            });
        }

        /// <summary>Prints the settlement report, a fiscal document that stays unsent.</summary>
        public APIGetReportPaymentResponse GetReportPayment(string operatorPassword, bool print, bool flag)
        {
            return Run<APIGetReportPaymentResponse>(operatorPassword, (p, r) =>
            {
                int code = p.SettlementReport();
                r.DocumentNumber = p.LastDocumentNumber;
                r.FiscalSignature = p.LastFiscalSign;
                r.OperatorCode = p.Operators[2].Code;
                return code;
            });
        }

        public APIFMResponse FMStatus(string operatorPassword)
            => Query<APIFMResponse>(operatorPassword, (p, r) => r.FMData = new byte[] { 3, (byte)(p.FiscalInProgress ? 1 : 0), (byte)(p.ShiftOpen ? 1 : 0) });

        /// <summary>Answers an APIFMOFDStatusResponse: count and first date of unsent documents.</summary>
        public APIFMResponse FMOfdStatus(string operatorPassword)
            => new APIFMOFDStatusResponse(Query<APIFMResponse>(operatorPassword, (p, r) => r.FMData = p.OfdStatusData()));

        public APINotTrasmittedCounterStatusResponse GetNotTrasmittedCounterStatus(string operatorPassword)
            => Query<APINotTrasmittedCounterStatusResponse>(operatorPassword, (p, r) => r.NotTrasmittedCount = p.Unsent.Count);

        public APIBaseResponse RepeatDocument(string operatorPassword, int from, int to, RepeatDocumentEnum document)
            => Run<APIBaseResponse>(operatorPassword, (p, r) => p.Repeat(document));

        /// <summary>Operator table rows 1-10.</summary>
        public APIGetOperatorTableRowResponse GetOperatorTableRow(string operatorPassword, int row)
        {
            return Run<APIGetOperatorTableRowResponse>(operatorPassword, (p, r) =>
            {
                if (row < 1 || row >= p.Operators.Length) return Errors.BadParameters;
                r.Item = p.Operators[row];
                return 0;
            });
        }

        public APIBaseResponse SetOperatorTableRow(string operatorPassword, int row, APIOperator item)
        {
            return Run<APIBaseResponse>(operatorPassword, (p, r) =>
            {
                if (row < 1 || row >= p.Operators.Length || item == null) return Errors.BadParameters;
                p.Operators[row] = item;
                return 0;
            });
        }

        public APIBaseResponse SetHeaderConfiguration_V2(string operatorPassword, APITkRow[] rows)
        {
            return Run<APIBaseResponse>(operatorPassword, (p, r) =>
            {
                if (rows == null) return Errors.BadParameters;
                p.Header = (APITkRow[])rows.Clone();
                return 0;
            });
        }

        /// <summary>
        /// This stub ignores every style flag and marks only a non-normal font size on the tape,
        /// unlike the real library, which sends the formatting to the printer.
        /// </summary>
        public APIBaseResponse PrintText(string operatorPassword, bool doubleWidth, bool automaticNewLine, bool halfWidth, bool doubleHeight,
            bool border, bool halfHeight, bool bold, bool italic, FontSizeEnum fontSize, string text)
            => Tape(operatorPassword, (fontSize == FontSizeEnum.Normal ? "" : "(" + fontSize + ") ") + text);

        public APIBaseResponse PrintBarcode1D(string operatorPassword, int width, int height, BarcodePositionEnum position, Barcode1DTypeEnum type,
            bool flag1, bool flag2, bool flag3, bool flag4, string text)
            => Tape(operatorPassword, "[ШТРИХКОД " + type + ", " + position + "] " + text);

        public APIBaseResponse PrintBarcodeCompact(string operatorPassword, int size, string text)
            => Tape(operatorPassword, "[QR-КОД, размер " + size + "] " + text);

        public APIBaseResponse PrintIcon(string operatorPassword, int iconNumber)
            => Tape(operatorPassword, "[ЛОГОТИП №" + iconNumber + "]");

        public APIBaseResponse Beep(string operatorPassword)
            => Tape(operatorPassword, "*** ЗВУКОВОЙ СИГНАЛ ***");

        public APIBaseResponse PaperCut(string operatorPassword)
            => Tape(operatorPassword, "------------ отрез ------------");

        /// <summary>Checks connection and password, then runs the command on the locked printer.</summary>
        private T Run<T>(string password, Func<SimulatedPrinter, T, int> command) where T : APIBaseResponse, new()
        {
            var response = new T();
            if (!connected) return Answer(response, Errors.NotConnected);
            if (password != printer.AdminPassword) return Answer(response, Errors.WrongPassword);
            lock (printer)
            {
                return Answer(response, command(printer, response));
            }
        }

        private T Query<T>(string password, Action<SimulatedPrinter, T> fill) where T : APIBaseResponse, new()
        {
            return Run<T>(password, (p, r) =>
            {
                fill(p, r);
                return 0;
            });
        }

        private APIBaseResponse Tape(string password, string text)
            => Query<APIBaseResponse>(password, (p, r) => p.Print(text));

        private static T Answer<T>(T response, int code) where T : APIBaseResponse
        {
            response.ErrorCode = code;
            response.ErrorDescription = Errors.Describe(code);
            return response;
        }

        /// <summary>"COM7" for RS232, "address:port" for Ethernet; null when the parameters are unusable.</summary>
        private string Endpoint()
        {
            object[] parameters = ComunicationParams;
            if (ComunicationType == ComunicationTypeEnum.Ethernet)
            {
                if (parameters == null || parameters.Length < 2 || !(parameters[0] is int port) || port < 1 || port > 65535) return null;
                if (!(parameters[1] is string address) || string.IsNullOrWhiteSpace(address)) return null;
                return address.Trim() + ":" + port;
            }
            if (parameters == null || parameters.Length < 5 || !(parameters[4] is string name) || string.IsNullOrWhiteSpace(name)) return null;
            return name.Trim();
        }
    }
}
