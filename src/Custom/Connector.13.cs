/*
 * Drives a receipt printer through an API object to print non-fiscal text, close shifts and read
 * status. Tagged text is split into lines, and each line becomes one device call: a text print, a
 * cut, a beep, a barcode, a QR code or a logo. PrintNonFiscalDocument wraps that loop in an open
 * and a close of a non-fiscal document, and first clears any receipt the device reports as in
 * progress. Most device calls compare the response's ErrorCode with the success status and throw
 * CustomException on any other code, so one failed line stops the printout. ZReportCommand and
 * GetCashRegisterResult combine several device reads into a result object, converting amounts from
 * hundredths.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Custom.Fiscal.RUSProtocolAPI.Enums;

namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    internal sealed partial class Connector
    {
        #region Device commands

        /// <summary>
        /// Parses the text one line at a time and sends each line to the printer as soon as it is
        /// parsed, so lines before a failing one are already on paper when the exception surfaces.
        /// The font chosen by the last text tag carries over to later untagged lines.
        /// </summary>
        public void PrintNonFiscalData(string text)
        {
            // "\r\n" is listed first so that a Windows line end splits once, instead of splitting
            // on "\r" and "\n" separately and leaving an empty entry between them.
            string[] lines = text.ToString().Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            // These are regular expressions. Only "^<doc>" is anchored, so "</doc>" and "<doc/>"
            // skip any line that contains them anywhere, including any text on the same line.
            List<string> skipLines = new List<string>{
                                "^<doc>",
                                "</doc>",
                                "<doc/>"
                            };

            FontSizeEnum printTextSize = FontSizeEnum.Font9;


            // printTextSize lives outside this loop on purpose, so a font set by one line still
            // applies to the next untagged line.
            foreach (string line in lines)
            {
                bool bSkipLine = false;

                // There is no break after a match, so a line such as "<doc></doc>" matches two
                // patterns and is logged twice, though it is skipped only once.
                foreach (string skipLine in skipLines)
                {
                    if (Regex.Match(line, skipLine).Success)
                    {
                        bSkipLine = true;
                        // Skipped lines are logged whatever the DebugMode level is.
                        PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Skip line: [" + line + "]");
                    }
                }

                if (!bSkipLine)
                {
                    if (DebugMode > (int)DebuggerLevel.Level_3)
                        PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: [" + line + "]");

                    // Empty lines produce no printer call, so blank spacing lines in the input
                    // never reach the paper. A line holding only spaces is not empty and is
                    // printed raw below.
                    if (!string.IsNullOrEmpty(line))
                    {
                        Dictionary<string, string> xmlAttributes = new Dictionary<string, string>(3);
                        // Matches a line that starts with one tag carrying up to three attributes,
                        // then captures the rest as "line" up to an optional closing tag of the
                        // same name. Values may hold only word characters, so data="12-34" makes
                        // the whole match fail, and the line is then printed raw with its tags.
                        // For example, "<f2>Total 100</f2>" gives tag f2 and line "Total 100",
                        // while "<barcode data="123"/>" gives attribute data=123 and an empty
                        // line. The back-reference is case-sensitive, so "<F1>x</f1>" leaves
                        // "x</f1>" in line.
                        Regex regexTags = new Regex(@"^\s*<(?<tag>\w+)(?:\s*(?<attribute1>\w+)=""(?<attributeValue1>\w*)"")?(?:\s*(?<attribute2>\w+)=""(?<attributeValue2>\w*)"")?(?:\s*(?<attribute3>\w+)=""(?<attributeValue3>\w*)"")?\s*/?>(?<line>.*?)(?:</\k<tag>>)?$");

                        Match atributeMatch = regexTags.Match(line);

                        if (atributeMatch.Success)
                        {
                            // Dictionary.Add throws ArgumentException when one tag repeats an
                            // attribute name, as in size="a" size="b". That exception is not
                            // caught here and ends the printout.
                            if (atributeMatch.Groups["attribute1"].Success)
                                xmlAttributes.Add(atributeMatch.Groups["attribute1"].Value, atributeMatch.Groups["attributeValue1"].Value);

                            if (atributeMatch.Groups["attribute2"].Success)
                                xmlAttributes.Add(atributeMatch.Groups["attribute2"].Value, atributeMatch.Groups["attributeValue2"].Value);

                            if (atributeMatch.Groups["attribute3"].Success)
                                xmlAttributes.Add(atributeMatch.Groups["attribute3"].Value, atributeMatch.Groups["attributeValue3"].Value);


                            string _line = atributeMatch.Groups["line"].Value;
                            // The tag is lowercased only for the switch, so "<PaperCut>" and
                            // "<papercut>" act alike.
                            string _tag = atributeMatch.Groups["tag"].Value.ToLower();

                            switch (_tag)
                            {
                                case "pagecut":
                                case "papercut":
                                    CutPaperNonFiscalCommand();
                                    break;

                                case "bell":
                                    PrinterBeepNonFiscalCommand();
                                    break;

                                case "barcode":
                                    String barCode;

                                    // The data attribute wins over the tag body, so
                                    // "<barcode>123</barcode>" and "<barcode data="123"/>" print
                                    // the same code.
                                    if (!xmlAttributes.TryGetValue("data", out barCode))
                                        barCode = _line;
                                    PrintBarcodeNonFiscalCommand(barCode);
                                    break;

                                case "qrcode":
                                    String size;
                                    // These defaults apply only when the attribute is missing. A
                                    // size that is present but not recognised is mapped to Normal
                                    // later, in PrintQRCodeNonFiscalCommand.
                                    if (!xmlAttributes.TryGetValue("size", out size))
                                        size = "normal";

                                    String correction;
                                    if (!xmlAttributes.TryGetValue("correction", out correction))
                                        correction = "high";

                                    // Only "&amp;" is unescaped. Other XML entities reach the QR
                                    // payload as written.
                                    PrintQRCodeNonFiscalCommand(size, correction, _line.Replace("&amp;", "&"));
                                    break;

                                case "logo":
                                    String logoNumber = _line;
                                    // On a miss, TryGetValue overwrites the initial value with
                                    // null, which is why the body is assigned again here. The
                                    // value must parse as an integer in PrintLogoNonFiscalCommand.
                                    if (!xmlAttributes.TryGetValue("data", out logoNumber))
                                        logoNumber = _line;
                                    PrintLogoNonFiscalCommand(logoNumber);
                                    break;

                                case "f0":
                                case "f1":
                                case "f2":
                                default:
                                    // The f0, f1 and f2 labels share the default branch, so any
                                    // other tag, such as "<b>text</b>", also lands here: the tag
                                    // is dropped, its body is printed and the font is reset to
                                    // Font9. For example, "<f2>A" sets Font11, and a following
                                    // plain "B" line also prints in Font11.
                                    printTextSize = _tag.Equals("f0", StringComparison.InvariantCulture) ?
                                        FontSizeEnum.Font9 :
                                        _tag.Equals("f1", StringComparison.InvariantCulture) ?
                                            FontSizeEnum.Font10 :
                                            _tag.Equals("f2", StringComparison.InvariantCulture) ?
                                                FontSizeEnum.Font11 :
                                                FontSizeEnum.Font9;

                                    PrintNonFiscalDataCommand(
                                          false//PrintTextDoubleWidth
                                        , false//PrintTextAutomaticNewLine
                                        , false//PrintTextHalfWidth
                                        , false//PrintTextDoubleHeight
                                        , false//PrintTextBorder
                                        , false//PrintTextHalfHeight
                                        , false//PrintTextBold
                                        , false//PrintTextItalic
                                        , printTextSize
                                        , _line
                                        );

                                    break;
                            }

                            // Moves on to the next line so that a tagged line is not printed a
                            // second time by the raw print below.
                            continue;
                        }

                        // Reached only when the tag pattern did not match. The whole line, angle
                        // brackets included, is printed in the carried-over font.
                        PrintNonFiscalDataCommand(
                              false//PrintTextDoubleWidth
                            , false//PrintTextAutomaticNewLine
                            , false//PrintTextHalfWidth
                            , false//PrintTextDoubleHeight
                            , false//PrintTextBorder
                            , false//PrintTextHalfHeight
                            , false//PrintTextBold
                            , false//PrintTextItalic
                            , printTextSize
                            , line
                            );
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure no document is open before printing. When the status check reports nothing in
        /// progress, it opens a non-fiscal document, prints, and closes the document with woError
        /// false, so a failed close throws instead of passing silently.
        /// </summary>
        public void PrintNonFiscalDocument(string text)
        {
            int type = 0;

            if (!GetFiscalChequeStatus(out type))
            {
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Открываем нефискальный документ.");
                OpenNonFiscalDocumentCommand();

                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Печать нефискального документа.");
                PrintNonFiscalData(text);

                CloseNonFiscalDocumentCommand(false);
                return;
            }

            // A type of 1 hands the open receipt to ChequeCancelationCommand. Any other
            // in-progress state is closed as a non-fiscal document, and a failure there throws;
            // this includes a non-fiscal document, which GetFiscalChequeStatus reports as Closed.
            if (type.Equals(1))
            {
                ChequeCancelationCommand(true, "PrintNonFiscalDocument");
            }
            else
            {
                CloseNonFiscalDocumentCommand(false);
            }

            // The recursive call reads the status again and repeats this clean-up until the device
            // reports no open document. There is no count of attempts, so it ends only by printing
            // or by an exception.
            PrintNonFiscalDocument(text);
        }
        #endregion

        /// <summary>
        /// Closes the shift with a Z report only when the device says a shift is open. The
        /// cashierTaxpayerId argument is replaced by the value read from the device before it is
        /// used.
        /// </summary>
        public Brarovo.Front.Api.Data.Device.Results.CashRegisterResult ZReportCommand(string cashierName, string cashierTaxpayerId, bool printEklzReport)
        {
            // GetActiveUserData returns false only for a null cashierName, which leads to the
            // generic exception at the end; a device read error throws inside that method.
            if (GetActiveUserData(cashierName, out cashierTaxpayerId))
            {
                int shiftStatus = GetPrinterStatusBeforeOpeningOrClosingShift(cashierName, cashierTaxpayerId);

                // Any other status value goes to the else branch and is treated as a shift that is
                // already closed.
                if (shiftStatus.Equals((int)StatusPrinter.ShiftOpen) || shiftStatus.Equals((int)StatusPrinter.ShiftOpenMore24Hours))
                {
                    // The two branches differ only in the ZReport overload. The paper-ignoring
                    // overload receives IgnorePaper, which is true on that path, along with fixed
                    // flags.
                    if (!IgnorePaper)
                    {
                        APIZReportResponse zReportResponse = printerCustomAPI.ZReport(PasswordAdmin, true, true, CashDrawInfoZReport);
                        // Blocks the calling thread for two seconds before the counters are read
                        // back through GetCashRegisterResult.
                        Thread.Sleep(2000);
                        int resultZReport = zReportResponse.ErrorCode;
                        if (resultZReport.Equals((int)StatusPrinter.Success))
                        {
                            Brarovo.Front.Api.Data.Device.Results.CashRegisterResult result = GetCashRegisterResult();
                            result.Success = true;
                            // The message adds a cash-drawer note when CashDrawInfoZReport is set,
                            // and a note when the shift had run longer than 24 hours.
                            result.Message = "Печать Z-отчета завершена. " + (CashDrawInfoZReport ? "с ДЯ" : "") + ". " + "Смена закрыта " + (shiftStatus.Equals((int)StatusPrinter.ShiftOpenMore24Hours) ? "(Смена была более 24 часов)" : "") + ".";

                            // This success notice is written at Error level.
                            PluginContext.Log.Error("ZReport :: Смена закрыта " + (shiftStatus.Equals((int)StatusPrinter.ShiftOpenMore24Hours) ? "(Смена была более 24 часов)" : "") + ".");
                            return result;
                        }
                        else
                        {
                            throw new CustomException(zReportResponse, true);
                        }
                    }
                    else
                    {
                        APIZReportResponse zReportResponseWoPaper = printerCustomAPI.ZReport(
                                                                        PasswordAdmin,
                                                                        true,
                                                                        true,
                                                                        CashDrawInfoZReport,
                                                                        false,
                                                                        true,
                                                                        false,
                                                                        IgnorePaper
                                                                        );
                        Thread.Sleep(2000);
                        int resultZReportWoPaper = zReportResponseWoPaper.ErrorCode;
                        if (resultZReportWoPaper.Equals((int)StatusPrinter.Success))
                        {
                            Brarovo.Front.Api.Data.Device.Results.CashRegisterResult result = GetCashRegisterResult();
                            result.Success = true;
                            result.Message = "Печать Z-отчета завершена. " + (CashDrawInfoZReport ? "с ДЯ" : "") + ". " + "Смена закрыта " + (shiftStatus.Equals((int)StatusPrinter.ShiftOpenMore24Hours) ? "(Смена была более 24 часов)" : "") + ".";

                            PluginContext.Log.Error("ZReport :: Смена закрыта " + (shiftStatus.Equals((int)StatusPrinter.ShiftOpenMore24Hours) ? "(Смена была более 24 часов)" : "") + ".");
                            return result;
                        }
                        else
                        {
                            throw new CustomException(zReportResponseWoPaper, true);
                        }
                    }
                }
                else
                {
                    // A closed shift is not treated as an error. Because GetCashRegisterResult
                    // always sets Success to true, the caller gets a successful result with no
                    // message.
                    PluginContext.Log.Error("ZReport :: Смена была закрыта ранее. Операция прекращена.");
                    return GetCashRegisterResult();
                }
            }
            throw new CustomException("Ошибка при закрытии Z-отчёта.");
        }

        /// <summary>
        /// Sends one line of text with the given style flags. It returns true on success and throws
        /// CustomException on any other ErrorCode, so it never returns false.
        /// </summary>
        internal bool PrintNonFiscalDataCommand(bool printTextDoubleWidth = false,
                                                bool printTextAutomaticNewLine = false,
                                                bool printTextHalfWidth = false,
                                                bool printTextDoubleHeight = false,
                                                bool printTextBorder = false,
                                                bool printTextHalfHeight = false,
                                                bool printTextBold = false,
                                                bool printTextItalic = false,
                                                FontSizeEnum printTextSize = default(FontSizeEnum),
                                                string printText = "")
        {
            APIBaseResponse result = printerCustomAPI.PrintText(
                                              PasswordAdmin
                                            , printTextDoubleWidth
                                            , printTextAutomaticNewLine
                                            , printTextHalfWidth
                                            , printTextDoubleHeight
                                            , printTextBorder
                                            , printTextHalfHeight
                                            , printTextBold
                                            , printTextItalic
                                            , printTextSize
                                            , printText);
            if (result.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(String.Format("{0} :: [{1}] : {2}", MethodBase.GetCurrentMethod().Name, printTextSize, printText));
                return true;
            }
            throw new CustomException(result, true);
        }



        /// <summary>
        /// Maps the size word to a BarcodeSizeQrCode value with a case-sensitive match, so "Large"
        /// or any unknown word falls back to Normal.
        /// </summary>
        internal void PrintQRCodeNonFiscalCommand(string size, string corrrection, string qrCodeString)
        {
            // Size
            int sizeValue = (int)BarcodeSizeQrCode.Normal;
            switch (size)
            {
                case "tiny":
                    sizeValue = (int)BarcodeSizeQrCode.Tiny;
                    break;
                case "small":
                    sizeValue = (int)BarcodeSizeQrCode.Small;
                    break;
                case "large":
                    sizeValue = (int)BarcodeSizeQrCode.Large;
                    break;
                case "extralarge":
                    sizeValue = (int)BarcodeSizeQrCode.ExtraLarge;
                    break;
                case "normal":
                default:
                    break;
            }

            // Only the size value and the payload reach the device call.
            APIBaseResponse result = printerCustomAPI.PrintBarcodeCompact(PasswordAdmin, sizeValue, qrCodeString);
            if (result.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Печать QR-кода");
                return;
            }
            throw new CustomException(result, true);

        }

        /// <summary>
        /// The logo number must be an integer string: Convert.ToInt32 throws FormatException for a
        /// value such as "top" before any device call is made.
        /// </summary>
        public void PrintLogoNonFiscalCommand(string logoNumber)
        {
            if (DebugMode > (int)DebuggerLevel.Level_3)
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Подготовка к печати лого [" + logoNumber + "]");

            APIBaseResponse result = printerCustomAPI.PrintIcon(PasswordAdmin, Convert.ToInt32(logoNumber));

            if (result.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Печать лого");
                return;
            }
            throw new CustomException(result, true);
        }

        internal void PrintBarcodeNonFiscalCommand(string barCodeText)
        {
            if (DebugMode > (int)DebuggerLevel.Level_3)
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Подготовка к печати штрихкода [" + barCodeText + "]");

            // Every barcode is printed as CODE128, centred, with the same fixed numeric layout
            // arguments and flags; only the text changes.
            APIBaseResponse result = printerCustomAPI.PrintBarcode1D(PasswordAdmin, 5, 5, BarcodePositionEnum.Center, Barcode1DTypeEnum.CODE128, true, true, false, false, barCodeText);

            if (result.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Печать штрихкода");
                return;
            }
            throw new CustomException(result, true);
        }

        /// <summary>
        /// A rejected beep throws, so a "&lt;bell&gt;" line the device refuses stops the rest of
        /// the printout.
        /// </summary>
        internal void PrinterBeepNonFiscalCommand()
        {
            APIBaseResponse result = printerCustomAPI.Beep(PasswordAdmin);

            if (result.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Звуковой сигнал");
                return;
            }

            throw new CustomException(result, true);
        }

        #region close non fiscal document


        internal void CutPaperNonFiscalCommand()
        {
            APIBaseResponse result = printerCustomAPI.PaperCut(PasswordAdmin);

            if (result.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Отрезана бумага");
                return;
            }

            throw new CustomException(result, true);
        }

        /// <summary>
        /// woError defaults to true, so a failed close is ignored silently unless the caller passes
        /// false, as PrintNonFiscalDocument does. The success log uses a lower debug threshold,
        /// Level_1, than the other commands.
        /// </summary>
        internal void CloseNonFiscalDocumentCommand(bool woError = true)
        {
            APIBaseResponse result = printerCustomAPI.CloseNotFiscallDocument(PasswordAdmin);

            if (result.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (DebugMode > (int)DebuggerLevel.Level_1)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Нефискальный документ закрыт.");
                return;
            }

            if (woError)
                return;

            throw new CustomException(result, true);
        }

        #endregion

        #region non fiscal document
        /// <summary>
        /// Called before any line is printed in PrintNonFiscalDocument. A failure throws, so no
        /// text is sent into a document that did not open.
        /// </summary>
        internal void OpenNonFiscalDocumentCommand()
        {
            APIBaseResponse result = printerCustomAPI.OpenNotFiscalDocument(PasswordAdmin);

            if (result.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Нефискальный документ открыт.");
                return;
            }

            throw new CustomException(result, true);
        }
        #endregion
        #region Get command

        /// <summary>
        /// Reads operator row 2 from the device and aligns it with the front-end cashier: on a name
        /// mismatch, the name and TIN are written back through WriteActiveUserDataCommand. The TIN
        /// always comes from row 2.
        /// </summary>
        private bool GetActiveUserData(String cashierName, out string cashierTaxpayerId)
        {
            if (DebugMode > (int)DebuggerLevel.Level_3)
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : Кассир из braratroFront :: " + cashierName + " ");

            APIGetOperatorTableRowResponse operatorData = printerCustomAPI.GetOperatorTableRow(PasswordAdmin, 2);

            if (operatorData != null && operatorData.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                cashierTaxpayerId = operatorData.Item.TinCashier;

                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :  Кассира из строки №2 :: " + operatorData.Item.Description + " " + operatorData.Item.TinCashier);

                // A null cashier name returns false without writing anything, and ZReportCommand
                // then throws.
                if (cashierName != null)
                {
                    // string.Equals here is ordinal and case-sensitive, so a name that differs
                    // only in case still triggers a rewrite.
                    if (cashierName.Equals(operatorData.Item.Description))
                    {
                        return true;
                    }
                    else
                    {
                        WriteActiveUserDataCommand(cashierName, cashierTaxpayerId);
                        return true;
                    }
                }
                return false;
            }

            // Reached when the read returned null or a non-success code. The exception receives
            // operatorData as it is.
            throw new CustomException(operatorData, true);
        }

        /// <summary>
        /// Returns the response without checking ErrorCode, unlike GetDayTotalStatus.
        /// </summary>
        private APIDrawerCounterStatusResponse GetCashDrawerStatus()
        {
            if (DebugMode > (int)DebuggerLevel.Level_3)
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: " + "Получаю данные с денежного ящика...");

            APIDrawerCounterStatusResponse cashDrawerStatus = printerCustomAPI.GetDrawerCounterStatus(PasswordAdmin);

            if (DebugMode > (int)DebuggerLevel.Level_3)
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: " + "Данные получены");
            return cashDrawerStatus;
        }

        /// <summary>
        /// Makes seven device reads in a fixed order and builds one result from them. Any helper
        /// that throws aborts the whole result; otherwise Success is set to true.
        /// </summary>
        public Brarovo.Front.Api.Data.Device.Results.CashRegisterResult GetCashRegisterResult()
        {
            APIDrawerCounterStatusResponse cashDrawerStatus = GetCashDrawerStatus();

            APIPrinterInfoResponse printerInfoResponse = GetPrinterInfo();

            APIGetDateResponse printerDateTimeResponse = GetPrinterDateTime();

            APIDayTotalStatusResponse dayTotalStatusResponse = GetDayTotalStatus();

            APILastReceiptDataResponse lastReceiptDataResponse = GetLastRecieptData();

            APIShiftStatusResponse shiftStatusResponse = GetShiftStatus();

            APITicketInfoResponse ticketInfoResponse = GetTicketInfo();

            if (DebugMode > (int)DebuggerLevel.Level_2)
            {
                PluginContext.Log.Warn("GetCashRegisterResult create result");
                PluginContext.Log.Debug(cashDrawerStatus);
                PluginContext.Log.Debug(printerInfoResponse);
                PluginContext.Log.Debug(printerDateTimeResponse);
                PluginContext.Log.Debug(dayTotalStatusResponse);
                PluginContext.Log.Debug(lastReceiptDataResponse);
                PluginContext.Log.Debug(shiftStatusResponse);
                PluginContext.Log.Debug(ticketInfoResponse);
            }

            // Device amounts are integers in hundredths. The Z-report amount is sales minus
            // returns over two payment types: sales of 150000 and 50000 with returns of 20000 and
            // 0 give 1500 + 500 − 200 = 1800.
            Brarovo.Front.Api.Data.Device.Results.CashRegisterResult result =
                new Brarovo.Front.Api.Data.Device.Results.CashRegisterResult(
                    (decimal)cashDrawerStatus.Cash / 100,    //SessionAmount,
                    (decimal)dayTotalStatusResponse.SalePayment1Amount / 100
                        + (decimal)dayTotalStatusResponse.SalePayment2Amount / 100
                        - ((decimal)dayTotalStatusResponse.SaleReturnPayment1Amount / 100
                        + (decimal)dayTotalStatusResponse.SaleReturnPayment2Amount / 100), //ZReportAmount,
                    shiftStatusResponse.Number,
                    printerInfoResponse.SerialNumber.Trim(),
                    ticketInfoResponse.LastFDDocumentNumber.ToString(),
                    lastReceiptDataResponse.DocumentNumber,
                    null,
                    printerDateTimeResponse.Date.ToString(),
                    ticketInfoResponse.LastFDFiscalSignature.ToString(),
                    printerInfoResponse.ActualFM.Trim()
                    );

            result.Success = true;

            if (DebugMode > (int)DebuggerLevel.Level_2)
            {
                PluginContext.Log.Info("Request from GetDayTotalStatus");
                PluginContext.Log.Debug(dayTotalStatusResponse);
                PluginContext.Log.Info("Response to CashRegisterResult");
                PluginContext.Log.Debug(result);
                PluginContext.Log.Warn("GetCashRegisterResult created result");
            }

            return result;
        }

        /// <summary>
        /// Collects device state with direct API calls and never throws on a bad code. Each status
        /// flag is true only when its own call returned the success code, and the raw error codes
        /// are stored alongside.
        /// </summary>
        public Brarovo.Front.Api.Data.Device.Results.CashRegisterStatus GetCustomCashRegisterStatus()
        {
            Brarovo.Front.Api.Data.Device.Results.CashRegisterStatus cashRegisterStatus = new Brarovo.Front.Api.Data.Device.Results.CashRegisterStatus();

            APIPrinterInfoResponse printerInfoResponse = printerCustomAPI.GetPrinterInfo(PasswordAdmin);
            cashRegisterStatus.ErrorCode = printerInfoResponse.ErrorCode;

            APIFMResponse FMStatus = printerCustomAPI.FMStatus(PasswordAdmin);
            // FiscalStorage mirrors FMStatus success, and FnResponseCode keeps the same call's
            // code for detail.
            cashRegisterStatus.FiscalStorage = FMStatus.ErrorCode.Equals((int)StatusPrinter.Success) ? true : false;
            cashRegisterStatus.FnResponseCode = FMStatus.ErrorCode;

            APIFMResponse FMOfdStatus = printerCustomAPI.FMOfdStatus(PasswordAdmin);
            cashRegisterStatus.IsOfdConnected = FMOfdStatus.ErrorCode.Equals((int)StatusPrinter.Success) ? true : false;

            APINotTrasmittedCounterStatusResponse NotTrasmittedCounterStatus = printerCustomAPI.GetNotTrasmittedCounterStatus(PasswordAdmin);
            cashRegisterStatus.OfdBufferedDocuments = NotTrasmittedCounterStatus.NotTrasmittedCount;

            APILastReceiptDataResponse LastReceiptData = printerCustomAPI.GetLastReceiptData(PasswordAdmin);
            cashRegisterStatus.OfdChequeDateTime = LastReceiptData.Date.ToString();
            // Dividing by 100.0 yields a floating-point sum, so 12345 becomes 123.45.
            cashRegisterStatus.OfdChequeSum = LastReceiptData.DocumentAmount / 100.0;

            APITicketInfoResponse GetTicketInfo = printerCustomAPI.GetTicketInfo(PasswordAdmin);
            cashRegisterStatus.OfdDocumentNumber = GetTicketInfo.LastFDDocumentNumber;
            // OfdResponseCode holds the same code that set IsOfdConnected above.
            cashRegisterStatus.OfdResponseCode = FMOfdStatus.ErrorCode;

            APIPrinterStatusResponse PrinterStatus = printerCustomAPI.GetPrinterStatus(PasswordAdmin);

            // The session status is read by a separate call, after all other reads.
            cashRegisterStatus.SessionStatus = GetShiftStatusInt();

            return cashRegisterStatus;
        }

        /// <summary>
        /// The request log is written after the call has returned. A non-success code throws, which
        /// aborts GetCashRegisterResult.
        /// </summary>
        private APIDayTotalStatusResponse GetDayTotalStatus()
        {
            APIDayTotalStatusResponse dayTotalStatusResponse = printerCustomAPI.GetDayTotalStatus(PasswordAdmin);

            if (DebugMode > (int)DebuggerLevel.Level_3)
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : Запрос данных о сумме в ДЯ за день...");

            if (dayTotalStatusResponse.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (DebugMode > (int)DebuggerLevel.Level_3)
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : данные получены.");
                return dayTotalStatusResponse;
            }
            
            throw new CustomException(dayTotalStatusResponse, true);
        }

        /// <summary>
        /// Returns true when either a fiscal or a non-fiscal receipt is in progress. chequeType is
        /// Opened only for a fiscal receipt, and Closed both for a non-fiscal one and when nothing
        /// is open. A failed status read throws instead of returning.
        /// </summary>
        public bool GetFiscalChequeStatus(out int chequeType)
        {
            // Preset so that the out parameter has a value on every return path, including the
            // false one.
            chequeType = (int)FiscalChequeType.Closed;
            APIReceiptStatusResponse GetFiscalChequeStatusResult = printerCustomAPI.GetReceiptStatus(PasswordAdmin);

            if (GetFiscalChequeStatusResult.ErrorCode.Equals((int)StatusPrinter.Success))
            {
                if (GetFiscalChequeStatusResult.FiscalReceiptInProgress || GetFiscalChequeStatusResult.NotFiscalReceiptInProgress)
                {
                    if (DebugMode > (int)DebuggerLevel.Level_3)
                        PluginContext.Log.Info(string.Format("{0} (true) :: FiscalReceiptInProgress : {1} :: FiscalReceiptStep : {2} :: NotFiscalReceiptInProgress : {3}", MethodBase.GetCurrentMethod().Name, GetFiscalChequeStatusResult.FiscalReceiptInProgress, GetFiscalChequeStatusResult.FiscalReceiptStep, GetFiscalChequeStatusResult.NotFiscalReceiptInProgress));

                    if (GetFiscalChequeStatusResult.FiscalReceiptInProgress)
                    {
                        chequeType = (int)FiscalChequeType.Opened;
                    }
                    else
                    {
                        chequeType = (int)FiscalChequeType.Closed;
                    }

                    return true;
                }
                else
                {
                    if (DebugMode > (int)DebuggerLevel.Level_3)
                        PluginContext.Log.Info(string.Format("{0} (false) :: FiscalReceiptInProgress : {1} :: FiscalReceiptStep : {2} :: NotFiscalReceiptInProgress : {3}", MethodBase.GetCurrentMethod().Name, GetFiscalChequeStatusResult.FiscalReceiptInProgress, GetFiscalChequeStatusResult.FiscalReceiptStep, GetFiscalChequeStatusResult.NotFiscalReceiptInProgress));
                    return false;
                }
            }
            else
                throw new CustomException(GetFiscalChequeStatusResult, true);
        }
        #endregion
    }
}
