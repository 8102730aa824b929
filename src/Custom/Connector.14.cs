/*
 * Wraps fiscal printer queries in methods that each send one request with PasswordAdmin through
 * printerCustomAPI. Each returns the response when its ErrorCode is CO_R_OK and otherwise throws a
 * CustomException built from that response. GetPrinterStatusBeforeOpeningOrClosingShift chains
 * them: it first checks the transmission backlog from FMOfdStatus, then the printer status flags,
 * and then returns the shift status code. Extra tracing goes to PluginContext.Log only when
 * DebugMode is above 3. Two nested types carry data: CloseChequeDataRequest bundles receipt
 * amounts and options, and CommodityCodeStruct splits a hex commodity code into a code, a GTIN and
 * a serial number.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.UI;
using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.Enums;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using System.Linq;
using RJCP.IO.Ports;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    internal sealed partial class Connector : MarshalByRefObject, IDisposable
    {

        /// <summary>
        /// Запрос данных о последнем чеке за день...
        /// </summary>
        /// <returns></returns>
        private APILastReceiptDataResponse GetLastRecieptData()
        {
            var status = printerCustomAPI.GetLastReceiptData(PasswordAdmin);
            if (DebugMode > 3) PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : Запрос данных о последнем чеке за день...");
            // The query methods below repeat this pattern: any result other than CO_R_OK ends in a
            // CustomException carrying the response, so a caller never gets a failed response
            // back.
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                if (DebugMode > 3) PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : данные получены.");
                return status;
            }
            throw new CustomException(status, true);
        }

        /// <summary>
        /// Проверка статуса передачи данных!
        /// </summary>
        /// <returns></returns>
        private bool GetNotTrasmittedCounterStatus()
        {
            var status = printerCustomAPI.GetNotTrasmittedCounterStatus(PasswordAdmin);
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                if (DebugMode > 3) PluginContext.Log.Info(String.Format("NotTrasmittedCounterStatus {0}", status.NotTrasmittedCount));
                // Returns true only when no documents are waiting for transmission; any positive
                // count gives false, and a failed request throws instead.
                if (status.NotTrasmittedCount == 0)
                {
                    return true;
                }
                if (DebugMode > 3) PluginContext.Log.Error(String.Format("NotTrasmittedCounterStatus {0}", status));
                return false;
            }
            throw new CustomException(status, true);
        }

        /// <summary>
        /// Запрос состояния ФН
        /// </summary>
        /// <returns></returns>
        public Boolean GetOFDStatus(bool shiftIsOpeningOrClosing)
        {
            var status = printerCustomAPI.FMOfdStatus(PasswordAdmin);
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                new APIFMOFDStatusResponse(status);
                // The transmission count and the date of the oldest untransmitted document are
                // read from the response after casting it to APIFMOFDStatusResponse.
                var FMQuantityForTramsmition = (status as APIFMOFDStatusResponse).FMQuantityForTramsmition;
                var FMFirstFDDateToTransmition = (status as APIFMOFDStatusResponse).FMFirstFDDateToTransmition;

                // Dumps the raw FMData bytes as space-separated hex through ByteToString.
                if (DebugMode > 3) PluginContext.Log.Info($"GetOFDStatus : {status.FMData.ByteToString()}");

                // Threshold warnings are raised only while a shift is being opened or closed;
                // otherwise the method only confirms that the request succeeded.
                if (shiftIsOpeningOrClosing)
                {
                    var notificationMessages = new List<string>();
                    var errorMessage = string.Empty;
                    // For example, with UnsentMessagesThreshold 10, a count of 11 adds a message
                    // and a count of 10 does not.
                    if (FMQuantityForTramsmition > UnsentMessagesThreshold)
                    {
                        notificationMessages.Add($"На ККТ '{FriendlyName}' количество не переданных документов в ОФД ({ FMQuantityForTramsmition}) больше порогового значения ({ UnsentMessagesThreshold}). Выполните отправку документов.");
                    }
                    // Adds a message when the oldest untransmitted document is older than
                    // UnsetDaysThreshold days before now. Midnight on 01.01.0001, the default
                    // DateTime, is excluded because it would otherwise be older than any
                    // threshold.
                    if (FMFirstFDDateToTransmition < DateTime.Now.AddDays(-UnsetDaysThreshold) && FMFirstFDDateToTransmition != DateTime.Parse("01.01.0001 00:00:00"))
                    { 
                        notificationMessages.Add($"На ККТ '{FriendlyName}' превышен срок передачи документов в ОФД более чем на ({UnsetDaysThreshold}) дней. Выполните отправку документов.");
                    }
                    if (notificationMessages.Count > 0)
                    {
                        // If both checks fire, their messages are joined by line breaks and shown
                        // as one warning for 30 seconds under DeviceName.
                        errorMessage = string.Join("\n", notificationMessages.ToArray());

                        PluginContext.Operations.AddWarningMessage(errorMessage, DeviceName, new TimeSpan(0, 0, 30));

                    }
                }
                // On success the result is always true, so callers learn of problems only through
                // the warning or an exception.
                return true;
            }
            throw new CustomException(status, true);
        }

        /// <summary>
        /// Запрос времени принетра
        /// </summary>
        /// <returns></returns>
        private APIGetDateResponse GetPrinterDateTime()
        {
            var status = printerCustomAPI.GetPrinterDateTime(PasswordAdmin);
            if (DebugMode > 3) PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : Запрос данных о принтере...");
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                if (DebugMode > 3) PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : данные получены.");
                return status;
            }
            throw new CustomException(status, true);
        }

        /// <summary>
        /// Запрос параметров ККТ...
        /// </summary>
        /// <returns></returns>
        private APIPrinterInfoResponse GetPrinterInfo()
        {
            var status = printerCustomAPI.GetPrinterInfo(PasswordAdmin);
            if (DebugMode > 3) PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : Запрос данных о принтере...");
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                if (DebugMode > 3) PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : данные получены.");
                return status;
            }
            throw new CustomException(status, true);
        }

        public APIPrinterStatusResponse GetPrinterStatus()
        {
            var status = printerCustomAPI.GetPrinterStatus(PasswordAdmin);
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                // Paper running low only raises a 15 second warning and does not stop the call;
                // the status is still returned.
                if (status.PaperNearEnd)
                {
                    PluginContext.Operations.AddWarningMessage($"На ККТ '{FriendlyName}' бумага почти закончилась", "CUSTOM Q3X", new TimeSpan(0, 0, 15));
                }
                if (DebugMode > 3) PluginContext.Log.Info($"{status}");
                return status;
            }
            throw new CustomException(status, true);
        }

        /// <summary>
        /// Проверка состояния перед внесением, выплатой ... и Z отчетом и получение статуса смены
        /// </summary>
        /// <returns></returns>
        public Int32 GetPrinterStatusBeforeOpeningOrClosingShift(String cashierName, String cashierTaxpayerId, Boolean shiftOpenOrClose = false)
        {
            // Runs first, so a failed backlog request throws and backlog warnings appear before
            // the printer flags are checked. Its return value is not used because it is true
            // whenever the call returns.
            GetOFDStatus(shiftOpenOrClose);

            var status = GetPrinterStatus();
            // Any one of these six flags stops the operation with a CustomException; PaperNearEnd
            // alone is not among them.
            if ((status.CoverOpen) || (status.CutterError) || (status.DateNotSet) || (status.PrinterError)  || (status.Printing) || (status.ResetNeeded))
            { throw new CustomException(status, true); }
                        
            // Returns the raw shift status code from ShiftStatus; GetShiftStatusBool treats code 1
            // as an open shift.
            return GetShiftStatusInt();
        }

        /// <summary>
        /// Получение суммового отчета
        /// </summary>
        /// <returns></returns>
        private APIGetReportPaymentResponse GetReportPayment()
        {
            var status = printerCustomAPI.GetReportPayment(PasswordAdmin, true, false);
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                if (DebugMode > 3) PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: ReportPayment : DocumentNumber : {status.DocumentNumber}, FiscalSignature : {status.FiscalSignature}");
                return status;
            }
            throw new CustomException(status, true);
        }

        /// <summary>
        /// Запрос статуса смены...
        /// </summary>
        /// <returns></returns>
        private APIShiftStatusResponse GetShiftStatus()
        {
            if (DebugMode > 3) PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: Запрос...");
            var status = printerCustomAPI.ShiftStatus(PasswordAdmin);
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                if (DebugMode > 3) PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: Ответ получен.");
                return status;
            }
            throw new CustomException(status, true);
        }

        /// <summary>
        /// Статус смены ((код из ответа на запрос))
        /// </summary>
        /// <returns></returns>
        private Int32 GetShiftStatusInt() => GetShiftStatus().Status;

        /// <summary>
        /// Статус смены (если открыта)
        /// </summary>
        /// <returns></returns>
        private Boolean GetShiftStatusBool()
        {
            // Only status code 1 counts as open; every other code gives false.
            if (GetShiftStatus().Status == 1) return true;
            return false;
        }

        /// <summary>
        /// Запрос параметров чека...
        /// </summary>
        /// <returns></returns>
        private APITicketInfoResponse GetTicketInfo()
        {
            var status = printerCustomAPI.GetTicketInfo(PasswordAdmin);
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                if (DebugMode > 3) PluginContext.Log.Info($"GetTicketInfo : данные получены.");
                return status;
            }
            throw new CustomException(status, true);
        }

        /// <summary>
        /// Получение значений счетчиков суммы чека по типам платежей
        /// </summary>
        /// <returns></returns>
        private APITicketTotalStatusResponse GetTicketTotalStatus()
        {
            var status = printerCustomAPI.GetTicketTotalStatus(PasswordAdmin);
            if (status.ErrorCode.Equals(CommandResults.CO_R_OK))
            {
                if (DebugMode > 3) PluginContext.Log.Info($"GetTicketTotalStatus : данные получены.");
                return status;
            }
            throw new CustomException(status, true);
        }

        /// <summary>
        /// Holds amounts and options for closing a receipt. The get-only amounts and texts are
        /// fixed by the constructor, while the settable properties can be changed afterwards.
        /// </summary>
        internal class CloseChequeDataRequest
        {
            public Int64 CashAmount { get; }
            public Int64 CardAmount { get; }

            public Int64 AdvanceAmount { get; }
            public Int64 CreditAmount { get; }
            public Int64 CountRepAmount { get; }

            public String AdditionalPropertyOfChequeText { get; }
            public Boolean AdditionalPropertyOfChequeFlag { get; }

            public String RecieverText { get; }
            public Boolean RecieverFlag { get; }

            public String RecieverINNText { get; }
            public Boolean RecieverINNFlag { get; }

            public Boolean SubTotalRounding { get; set; }
            public RoundingEnum RoundingEnum { get; set; }
            /// <summary>
            /// FiscalTypes is not set by the constructor and keeps its default value until a caller
            /// assigns it.
            /// </summary>
            public EnumFiscalTypes FiscalTypes { get; set; }

            public Boolean HasAddresOfPayment { get; set; } = false;
            public String AddresOfPayment { get; set; } = "";
            public Boolean HasPlaceOfPayment { get; set; } = false;
            public String PlaceOfPayment { get; set; } = "";

            public Boolean KopecsRounding { get; set; }
            public Int32 KopecsRoundingSum { get; set; }

            public Boolean AutomatMode { get; set; }
            public String AutomatNumber { get; set; }
            public Boolean OperationBetweenOrganizations { get; set; }
            /// <summary>
            /// The three text arguments before subTotalRounting must not be null, because each is
            /// trimmed. The address and place arguments may be null or empty.
            /// </summary>
            public CloseChequeDataRequest(Int64 cashAmount, Int64 cardAmount, Int64 advanceAmount, Int64 creditAmount, Int64 countRepAmount,
                String additionalPropertyOfChequeText, String recieverText, String recieverINNText, Boolean subTotalRounting, RoundingEnum roundingEnum, Boolean kopecsRounding, Int32 kopecsRoundingSum, Boolean automatMode, String automatNumber, Boolean operationBetweenOrganizations, String addresOfPayment = "", String placeOfPayment = "")
            {
                CashAmount = cashAmount;
                CardAmount = cardAmount;
                AdvanceAmount = advanceAmount;
                CreditAmount = creditAmount;
                CountRepAmount = countRepAmount;
                AdditionalPropertyOfChequeText = additionalPropertyOfChequeText;
                // A flag becomes true only when its text has a non-whitespace character, so "  "
                // leaves it false.
                if (additionalPropertyOfChequeText.Trim().Length > 0) AdditionalPropertyOfChequeFlag = true;
                RecieverText = recieverText;
                if (recieverText.Trim().Length > 0) RecieverFlag = true;
                RecieverINNText = recieverINNText;
                if (recieverINNText.Trim().Length > 0) RecieverINNFlag = true;
                SubTotalRounding = subTotalRounting;
                RoundingEnum = roundingEnum;
                // Unlike the trimmed texts above, a whitespace-only address or place still counts
                // as present, since only null and empty strings are rejected.
                if (!string.IsNullOrEmpty(addresOfPayment))
                {
                    HasAddresOfPayment = true;
                    AddresOfPayment = addresOfPayment;
                }
                if (!string.IsNullOrEmpty(placeOfPayment))
                {
                    HasPlaceOfPayment = true;
                    PlaceOfPayment = placeOfPayment;
                }
                KopecsRounding = kopecsRounding;
                KopecsRoundingSum = kopecsRoundingSum;
                AutomatMode = automatMode;
                AutomatNumber = automatNumber;
                OperationBetweenOrganizations = operationBetweenOrganizations;
            }
        }

        /// <summary>
        /// Parses a commodity code given as a hex string of at least 15 byte pairs: bytes 0-1 hold
        /// the code, bytes 2-7 the GTIN and bytes 8-14 the serial number.
        /// </summary>
        class CommodityCodeStruct
        {
            public Int32 Code;
            public String GTIN;
            public String SerialNumber;

            public CommodityCodeStruct(String commodityCodeString)
            {
                // Takes one element per even index and converts the pair starting at 2*i, so
                // "0A1B" becomes {0x0A, 0x1B}. An odd-length string such as "0A1" throws on the
                // last Substring.
                var byteString = commodityCodeString.Where((x, i) => i % 2 == 0).Select((x, i) => Convert.ToByte(commodityCodeString.Substring(i * 2, 2), 16)).ToArray();

                // The two code bytes are reversed before BitConverter reads them, so input 00 05
                // gives 5 on a little-endian system. Values from 0x8000 up become negative because
                // they are read as Int16.
                var codeBytes = byteString.Skip(0).Take(2).Reverse().ToArray();
                var gtinBytes = byteString.Skip(2).Take(6).Reverse().ToArray();
                var serialBytes = byteString.Skip(8).Take(7).ToArray();
                Code = BitConverter.ToInt16(codeBytes, 0);
                // The six GTIN bytes are zero-padded to eight so that ToUInt64 can read them;
                // fewer than six input bytes make Array.Copy throw.
                var bytes = new Byte[8];
                Array.Copy(gtinBytes, 0, bytes, 0, 6);
                // D14 pads the number to fourteen digits: input bytes 00 00 00 00 01 00 are
                // reversed, read as 256 and printed as 00000000000256.
                GTIN = BitConverter.ToUInt64(bytes, 0).ToString("D14");
                // The seven serial bytes are decoded with Encoding.Default, so the resulting text
                // depends on the runtime's default encoding.
                SerialNumber = System.Text.Encoding.Default.GetString(serialBytes);
            }
        }

    }
}
