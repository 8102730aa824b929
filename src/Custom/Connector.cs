/*
 * Wraps a fiscal cash register reached through the vendor protocol library, over either Ethernet
 * or a serial port. The constructor loads the register settings into fields, builds a ProtocolAPI
 * for the chosen transport, opens it and reads printer info; if either step fails it throws
 * CustomException, and otherwise the object is ready for commands. The Direct* and Get* methods
 * each run one device operation and wrap a short confirmation text in a DirectIoResult, while
 * FiscalOperation checks the shift, clears any document left open and dispatches by receipt type.
 * DebugMode, EthernetOn and deviceFwNumber are static, so every instance shares them. Disposing,
 * or a port status other than Connected, closes the connection once.
 */
namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml.Linq;

    using global::Custom.Fiscal.RUSProtocolAPI;
    using global::Custom.Fiscal.RUSProtocolAPI.Comunication;
    using global::Custom.Fiscal.RUSProtocolAPI.CustomRU;
    using global::Custom.Fiscal.RUSProtocolAPI.Enums;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using Brarovo.Front.Api.Data.Device;
    using Brarovo.Front.Api.Data.Device.Results;
    using Brarovo.Front.Api.Data.Device.Settings;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.Data.Print;

    internal sealed partial class Connector : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Номер порта касового аппарата.
        /// При изменении отказаться от кэширования информации при переключении в оффлайн
        /// </summary>
        private string ComPort;

        /// <summary>
        /// ИП адрес касового аппарата.
        /// </summary>
        private string ipAddress;

        /// <summary>
        /// ИП порт касового аппарата.
        /// </summary>
        private string ipPort;

        /// <summary>
        /// Скорость работы com порта касового аппарата.
        /// </summary>
        private int BaudRate;

        /// <summary>
        /// Пароль администратора кассового аппарата.
        /// </summary>
        private string PasswordAdmin;

        /// <summary>
        /// Идентификатор ККМ, выполняющей команду.
        /// </summary>
        private int CashDrawerNumber;

        /// <summary>
        /// Включен ли денежный ящик на кассовом аппарате.
        /// </summary>
        private bool CashDrawerEnable;

        /// <summary>
        /// Включена ли возможность логировать информацию по протоколу.
        /// </summary>
        public static int DebugMode = 0;

        /// <summary>
        /// Подключен ли касса по Ethernet.
        /// </summary>
        public static bool EthernetOn;

        /// <summary>
        /// Включен ли дополнительной инфо о том что ящик был открыт при печати фискального отчета (Z)
        /// </summary>
        private bool CashDrawInfoZReport;

        /// <summary>
        /// Включен ли дополнительной инфо о том что ящик был открыт при печати X отчета и при внесении/выплаты из ящика
        /// </summary>
        private bool CashDrawInfoXReport;

        /// <summary>
        /// Включен ли дополнительный параметр на кассе в случае закончившейсь бумаги
        /// </summary>
        private bool IgnorePaper;

        /// <summary>
        /// Количество неотправленныйх сообщений в ОФД для ворнинга по таймауту
        /// </summary>
        private int UnsentMessagesThreshold;

        /// <summary>
        /// Количество дней неотправленных сообщений в ОФД для ворнинга по таймауту
        /// </summary>
        private int UnsetDaysThreshold;

        /// <summary>
        /// Имя устройства.
        /// </summary>
        private string DeviceName;

        /// <summary>
        /// Display Name устройства из настроек бека.
        /// </summary>
        private string FriendlyName;

        /// <summary>
        /// Текущая версия прошивки на ККМ (номер)
        /// </summary>
        public static Int32 deviceFwNumber;

        /// <summary>
        /// Filled from Font0Width in the constructor; the nullable number is cast to int, so a
        /// fractional width is truncated, for example 42.9 becomes 42.
        /// </summary>
        private int MaxLenghtFont0;

        /// <summary>
        /// Only one of these two is built, depending on EthernetOn; the other stays null for the
        /// life of the instance.
        /// </summary>
        private SerialPortParams rs232PCustomParams;
        private EthernetPortParams ethernetParams;
        /// <summary>
        /// Copied from OfdProtocolVersion in the constructor.
        /// </summary>
        private DeviceCustomEnumSetting FFDVersion;

        /// <summary>
        /// To detect redundant calls
        /// </summary>
        private bool disposedValue = false;

        // Note - do not remove, it's here for initLifetimeService.
        public override object InitializeLifetimeService()
        {
            // Under .NET remoting, a null lease means this object is never collected for lease
            // expiry while a remote client still holds a reference to it.
            return null;
        }

        /// <summary>
        /// Applies built-in defaults and then overrides each one only when the matching setting
        /// object is not null, so a missing setting keeps its default. Called only from the
        /// constructor, before the transport is chosen.
        /// </summary>
        private void LoadConfiguration(CashRegisterSettings cashRegisterSettings)
        {
            var customSettings = new CustomCashRegisterSettings(cashRegisterSettings);

            // Настройки
            if (customSettings.EthernetEnableBooleanSetting.Value)
            {
                // On the Ethernet branch ComPort and BaudRate are left unset, so the log below
                // shows null and 0 for them.
                ipAddress = customSettings.IpAddressPrinterStringSetting != null ? customSettings.IpAddressPrinterStringSetting.Value : "192.168.0.1";
                ipPort = customSettings.IpPortPrinterStringSetting.Value;
                // EthernetOn is static, so every load sets it for the transport it chooses.
                EthernetOn = true;
            }
            else
            {
                // When no COM port setting exists, the named default is used; the baud rate is
                // fixed here and is not taken from settings.
                ComPort = customSettings.ComPortPrinterStringSetting != null ? customSettings.ComPortPrinterStringSetting.Value : "COM3";
                EthernetOn = false;
                BaudRate = 57600;
            }

            // Defaults for every value that the optional settings below may replace; IgnorePaper
            // has none here and stays false unless its setting is present.
            PasswordAdmin = "123456";
            UnsentMessagesThreshold = 30;
            UnsetDaysThreshold = 5;
            CashDrawerNumber = 0;
            CashDrawerEnable = false;
            CashDrawInfoXReport = false;
            CashDrawInfoZReport = false;
            // DebugMode defaults to 1 on each load, and because it is static, loading one
            // connector resets it for all instances.
            DebugMode = 1;

            if (customSettings.CashDrawerEnableBooleanSetting != null)
            {
                CashDrawerEnable = customSettings.CashDrawerEnableBooleanSetting.Value;
            }

            if (customSettings.PasswordAdminStringSetting != null)
            {
                PasswordAdmin = customSettings.PasswordAdminStringSetting.Value;
            }

            if (customSettings.UnsentMessagesThrensholdNumberSetting != null)
            {
                // Number settings are nullable decimals read through Value.Value and cast to int,
                // so 4.7 becomes 4.
                UnsentMessagesThreshold = (int)customSettings.UnsentMessagesThrensholdNumberSetting.Value.Value;
            }

            if (customSettings.UnsenDaysThrensholdNumberSetting != null)
            {
                UnsetDaysThreshold = (int)customSettings.UnsenDaysThrensholdNumberSetting.Value.Value;
            }

            if (customSettings.CashDrawInfoXReportBooleanSetting != null)
            {
                CashDrawInfoXReport = customSettings.CashDrawInfoXReportBooleanSetting.Value;
            }

            if (customSettings.CashDrawInfoZReportBooleanSetting != null)
            {
                CashDrawInfoZReport = customSettings.CashDrawInfoZReportBooleanSetting.Value;
            }

            if (customSettings.DebugModeNumberSetting != null)
            {
                DebugMode = (int)customSettings.DebugModeNumberSetting.Value.Value;
            }

            if (customSettings.IgnorePaperBooleanSetting != null)
            {
                IgnorePaper = customSettings.IgnorePaperBooleanSetting.Value;
            }

            // The admin password is written as a mask, so it never reaches the log.
            PluginContext.Log.Info($"ComPort: {ComPort}, " +
                                   $"BaudRate : {BaudRate}, " +
                                   $"PasswordAdmin: ***, " +
                                   $"GTINCode: {Configuration.GTINCode}, " +
                                   $"CashDrawerNumber: {CashDrawerNumber}, " +
                                   $"CashDrawerEnable: {CashDrawerEnable}, " +
                                   $"CashDrawInfoXReport: {CashDrawInfoXReport}, " +
                                   $"CashDrawInfoZReport: {CashDrawInfoZReport}, " +
                                   $"IgnorePaper: {IgnorePaper}, " +
                                   $"DebugMode: {DebugMode}");
        }

        /// <summary>
        /// This initial instance is replaced in the constructor before any handler is attached, so
        /// only the replacement is ever opened.
        /// </summary>
        private ProtocolAPI printerCustomAPI = new ProtocolAPI();

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="deviceName">Имя устройства</param>
        /// <param name="cashRegisterSettings">Настройки кассы.</param>
        /// <exception cref="CustomException">В случае ошибки установки соединения с устройством.</exception>
        public Connector(string deviceName, CashRegisterSettings cashRegisterSettings)
        {
            // The settings must be loaded before the transport branches below, because EthernetOn
            // is set inside LoadConfiguration.
            DeviceName = deviceName;
            FriendlyName = cashRegisterSettings.FriendlyName;
            MaxLenghtFont0 = (int)(cashRegisterSettings.Font0Width.Value.Value);
            FFDVersion = cashRegisterSettings.OfdProtocolVersion;
            LoadConfiguration(cashRegisterSettings);

            // DebugMode thresholds used throughout: above 1 adds a password hint on failure, above
            // 2 dumps settings, above 3 enables protocol logging and per-command logs.
            if (DebugMode > 2)
            {
                PluginContext.Log.Debug(cashRegisterSettings);
            }

            if (EthernetOn)
            {
                printerCustomAPI = new ProtocolAPI
                {
                    ComunicationType = ComunicationTypeEnum.Ethernet
                };
            }
            else
            {
                printerCustomAPI = new ProtocolAPI
                {
                    ComunicationType = ComunicationTypeEnum.RS232
                };
            }
            
            // The handler is subscribed before OpenConnection, so a failed or dropped port can
            // dispose this instance even during construction.
            printerCustomAPI.PortStatusChangedEvent += printerAPI_PortStatusChangedEvent;
            if (EthernetOn)
            {
                // A non-numeric port string makes int.Parse throw here, before any connection
                // attempt.
                ethernetParams = new EthernetPortParams
                {
                    Address = ipAddress,
                    Port = int.Parse(ipPort)
                };
                // Values are passed positionally, port first and address second.
                printerCustomAPI.ComunicationParams = new object[] {
                    ethernetParams.Port,
                    ethernetParams.Address,
                };
            }
            else
            {
                rs232PCustomParams = new SerialPortParams
                {
                    BaudRate = BaudRate,
                    DataBits = 8,
                    HandshakeProp = RJCP.IO.Ports.Handshake.None,
                    Parity = RJCP.IO.Ports.Parity.None,
                    PortName = ComPort,
                    StopBits = RJCP.IO.Ports.StopBits.One,
                    Dtr = false,
                    Rts = false
                };
                // Serial parameters are passed as a positional array in the order listed: 8 data
                // bits, no parity, one stop bit, no handshake, with DTR and RTS off.
                printerCustomAPI.ComunicationParams = new object[]
                {
                    rs232PCustomParams.BaudRate,
                    rs232PCustomParams.DataBits,
                    rs232PCustomParams.HandshakeProp,
                    rs232PCustomParams.Parity,
                    rs232PCustomParams.PortName,
                    rs232PCustomParams.StopBits,
                    rs232PCustomParams.Dtr,
                    rs232PCustomParams.Rts
                };
            }

            // Protocol logging stays off unless DebugMode is above 3.
            printerCustomAPI.LogLevel = LogLevelEnum.None;

            if (DebugMode > 3)
            {
                printerCustomAPI.LogLevel = LogLevelEnum.All;
            }

            // A non-zero ErrorCode throws straight away; only the printer-info failure path below
            // closes the connection first.
            APIBaseResponse openResult = printerCustomAPI.OpenConnection();
            if (openResult.ErrorCode == 0)
            {
                APIPrinterInfoResponse printerInfoResponse = printerCustomAPI.GetPrinterInfo(PasswordAdmin);
                // Success needs both a zero error code and a non-blank model; a zero code with an
                // empty model still counts as failure.
                if (printerInfoResponse.ErrorCode.Equals(0) && !string.IsNullOrWhiteSpace(printerInfoResponse.Model))
                {
                    PluginContext.Log.Info("Модель\t\t\t: " + printerInfoResponse.Model);
                    PluginContext.Log.Info($"Версия ФФД\t\t: {printerInfoResponse.RegistrationProtocolVersion}");
                    PluginContext.Log.Info("Версия ПО\t\t: " + printerInfoResponse.Version);
                    // The firmware number is the version with its dots removed, so "4.12" becomes
                    // 412 and is shared across instances.
                    deviceFwNumber = Int32.Parse(printerInfoResponse.Version?.Replace(".", string.Empty));
                    PluginContext.Log.Info("ЗН ККТ         : " + printerInfoResponse.SerialNumber?.Trim());
                    PluginContext.Log.Info("Сер. номер ФН  : " + printerInfoResponse.ActualFM?.Trim());
                    PluginContext.Log.Info("Device : Connected");
                }
                else
                {
                    if (DebugMode > 1)
                    {
                        PluginContext.Log.Info("Device : Проверьте пароль кассира на принтере");
                    }
                    // The connection is closed before this throws.
                    CloseConnection();
                    throw new CustomException(printerInfoResponse, true);
                }
                // Logged only after the printer info check has passed.
                PluginContext.Log.Info($"Device: {deviceName} open device result code: {openResult.ErrorCode} {openResult.ErrorDescription} ");
            }
            else
            {
                throw new CustomException(openResult, true);
            }
        }

        /// <summary>
        /// Any status other than Connected disposes this connector, which closes the port; later
        /// Dispose calls then do nothing because disposedValue is set.
        /// </summary>
        private void printerAPI_PortStatusChangedEvent(object sender, PortStatusEventArgs e)
        {
            if (e.Status == PortStatusEventArgs.StatusType.Connected)
            {
                PluginContext.Log.Info("Device: Connected");
            }
            else
            {
                PluginContext.Log.Error("Device : Can't connected");
                Dispose();
            }
        }

        /// <summary>
        /// Закрыть соединение с устройством.
        /// </summary>
        public void CloseConnection()
        {
            // Unsubscribing first means a status change raised while closing no longer reaches the
            // handler, so it cannot trigger Dispose during the close.
            printerCustomAPI.PortStatusChangedEvent -= printerAPI_PortStatusChangedEvent;
            APIBaseResponse result = printerCustomAPI.CloseConnection();
            if (DebugMode > 3)
            {
                PluginContext.Log.Info($"Close Connection Command {result}");
            }
        }

        /// <summary>
        /// Освобождаемые ресурсы.
        /// </summary>
        /// <param name="disposing">Определяет нужно ли освободить ресурсы.</param>
        private void Dispose(bool disposing)
        {
            // The guard makes closing happen at most once; unlike CloseConnection, this path
            // leaves the status handler attached.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    PluginContext.Log.Info("Closing printer " + DeviceName + "...");
                    printerCustomAPI.CloseConnection();
                    PluginContext.Log.Info("Closed printer " + DeviceName + ".");
                }

                this.disposedValue = true;
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Освобождает ресурсы.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            this.Dispose(true);
        }

        #endregion IDisposable Support

        /// <summary>
        /// The boolean returned by GetFiscalChequeStatus is ignored; only the document type it
        /// reports is used. An open sale cheque is cancelled and any other type is closed as a
        /// non-fiscal document.
        /// </summary>
        public DirectIoResult DirectChequeCancelation()
        {
            var data = new Dictionary<string, string>();
            var document = new DirectIoResult();

            var docTypeCashCheck = 0;
            GetFiscalChequeStatus(out docTypeCashCheck);
            if (docTypeCashCheck.Equals((int)EnumReceiptTypes.Sale))
            {
                ChequeCancelationCommand(true);
            }
            else
            {
                CloseNonFiscalDocumentCommand(true);
            }

            // The caller receives a doc element with one centred line of text and an empty
            // ResultData dictionary, the same shape every Direct/Get method here returns.
            var doc = new XElement(
                "doc",
                new XElement("center", "Отменен сбойный чек."));
            document.Document = doc;
            document.ResultData = data;

            return document;
        }

        public DirectIoResult DirectXReportPaymentCommand()
        {
            var data = new Dictionary<string, string>();
            var document = new DirectIoResult();

            // The confirmation is built only after XReportCommand returns, so if that command
            // throws, no result document is produced.
            XReportCommand();
            var doc = new XElement(
                "doc",
                new XElement("center", "Промежуточный отчет напечатан"));
            document.Document = doc;
            document.ResultData = data;

            return document;
        }

        public DirectIoResult GetReportPaymentCommand()
        {
            var data = new Dictionary<string, string>();
            var document = new DirectIoResult();

            // The three strings become one text node, joined with nothing between them except
            // their own tab characters.
            var operationDocument = GetReportPayment();
            var doc = new XElement(
                "doc",
                new XElement(
                    "center",
                    new object[]
                    {
                        $"\t\tНомер ФД:\t{operationDocument.DocumentNumber}",
                        $"\t\tФПД:\t{operationDocument.FiscalSignature}",
                        $"\t\tКод оператора:\t{operationDocument.OperatorCode}"
                    }));
            document.Document = doc;
            document.ResultData = data;

            return document;
        }

        public DirectIoResult GetReprintLastFiscalDoc()
        {
            var data = new Dictionary<string, string>();
            var document = new DirectIoResult();

            // On failure this method throws, as GetTransferOFDStatus does. Both log only when
            // DebugMode is above 3.
            APIBaseResponse result = printerCustomAPI.RepeatDocument(PasswordAdmin, 0, 0, RepeatDocumentEnum.LastDocument);

            // Only a zero ErrorCode counts as success; any other code throws CustomException built
            // from the response.
            if (result.ErrorCode.Equals(0))
            {
                if (DebugMode > 3)
                {
                    PluginContext.Log.Info(
                        MethodBase.GetCurrentMethod().Name + " :: Печать копии последнего документа.");
                }
            }
            else
            {
                if (DebugMode > 3)
                {
                    PluginContext.Log.Error(
                        $"{MethodBase.GetCurrentMethod().Name} :: Печать копии последнего документа {result.ErrorCode}, {result.ErrorDescription}.");
                }

                throw new CustomException(result, true);
            }

            // This text only reports that the reprint command succeeded; the reprinted document
            // itself comes from the device.
            var doc = new XElement(
                "doc",
                new XElement("center", "Печать копии последнего документа."));
            document.Document = doc;
            document.ResultData = data;

            return document;
        }

        public DirectIoResult GetTransferOFDStatus()
        {
            var data = new Dictionary<string, string>();
            var document = new DirectIoResult();

            // On failure this method throws, so the confirmation text is returned only when the
            // exchange-status report was printed.
            APIBaseResponse result = printerCustomAPI.RepeatDocument(PasswordAdmin, 0, 0, RepeatDocumentEnum.SuOFDExchangeStatus);

            // Same zero-is-success rule as the reprint command above, with the exchange-status
            // report type passed instead.
            if (result.ErrorCode.Equals(0))
            {
                if (DebugMode > 3)
                {
                    PluginContext.Log.Info(
                        MethodBase.GetCurrentMethod().Name + " :: Печать статуса обмена с ОФД.");
                }
            }
            else
            {
                if (DebugMode > 3)
                {
                    PluginContext.Log.Error(
                        $"{MethodBase.GetCurrentMethod().Name} :: Печать статуса обмена с ОФД. {result.ErrorCode}, {result.ErrorDescription}.");
                }

                throw new CustomException(result, true);
            }

            var doc = new XElement(
                "doc",
                new XElement("center", "Отчет обмена с ОФД напечатан"));
            document.Document = doc;
            document.ResultData = data;

            return document;
        }

        /// <summary>
        /// The comPort argument is only logged; the port actually used is the one configured at
        /// construction.
        /// </summary>
        public CashRegisterResult FiscalOperation(ChequeTask chequeTask, string comPort = "")
        {
            PluginContext.Log.Info("FiscalOperation");

            if (DebugMode > 3)
            {
                PluginContext.Log.Info("Working on port : " + comPort);
            }

            // Everything below needs an open shift; any other status skips to the error at the
            // end.
            var printerStatus = GetPrinterStatusBeforeOpeningOrClosingShift(chequeTask.CashierName, "", false);
            if (printerStatus.Equals((int)KKTStatusEnum.ShiftOpened))
            {
                // Looks up the active user for the cashier named in the task.
                GetActiveUserData(chequeTask.CashierName, out string cashierPassword);

                PluginContext.Log.Debug(chequeTask);

                // Проверим, открыт ли уже документ
                var docTypeCashCheck = 0;
                // When the call returns false, the receipt type is resolved and the cheque
                // printed. Otherwise the document left open is cleared and the whole method runs
                // again.
                if (!GetFiscalChequeStatus(out docTypeCashCheck))
                {
                    ReceiptItemTypeEnum receiptItemType = ReceiptItemTypeEnum.Sale;
                    // An explicit DocumentType takes precedence over the IsRefund and IsBuy flags;
                    // a value other than the four listed leaves the default Sale.
                    if (chequeTask.DocumentType != null)
                    {
                        if (chequeTask.DocumentType == FfdDocumentType.Sale /*1*/)
                        {
                            receiptItemType = ReceiptItemTypeEnum.Sale;
                        }
                        else if (chequeTask.DocumentType == FfdDocumentType.Returning /*2*/)
                        {
                            receiptItemType = ReceiptItemTypeEnum.SaleReturn;
                        }
                        else if (chequeTask.DocumentType == FfdDocumentType.Buy /*3*/)
                        {
                            receiptItemType = ReceiptItemTypeEnum.Buy;
                        }
                        else if (chequeTask.DocumentType == FfdDocumentType.BuyReturning /*4*/)
                        {
                            receiptItemType = ReceiptItemTypeEnum.BuyReturn;
                        }
                    }
                    else
                    {
                        // The four flag checks are mutually exclusive, so exactly one applies; for
                        // example IsRefund true with IsBuy false gives SaleReturn.
                        if (!chequeTask.IsRefund && !chequeTask.IsBuy)
                        {
                            receiptItemType = ReceiptItemTypeEnum.Sale;
                        }

                        if (chequeTask.IsRefund && !chequeTask.IsBuy)
                        {
                            receiptItemType = ReceiptItemTypeEnum.SaleReturn;
                        }

                        if (!chequeTask.IsRefund && chequeTask.IsBuy)
                        {
                            receiptItemType = ReceiptItemTypeEnum.Buy;
                        }

                        if (chequeTask.IsRefund && chequeTask.IsBuy)
                        {
                            receiptItemType = ReceiptItemTypeEnum.BuyReturn;
                        }
                    }

                    // The final else is reached only by BuyReturn, given the mapping above.
                    if (receiptItemType.Equals(ReceiptItemTypeEnum.Sale))
                    {
                        return FiscalOperationSale(chequeTask);
                    }
                    else if (receiptItemType.Equals(ReceiptItemTypeEnum.SaleReturn))
                    {
                        return FiscalOperationSaleReturn(chequeTask);
                    }
                    else if (receiptItemType.Equals(ReceiptItemTypeEnum.Buy))
                    {
                        return FiscalOperationPurchase(chequeTask);
                    }
                    else
                    {
                        return FiscalOperationPurchaseReturn(chequeTask);
                    }
                }

                // A leftover sale cheque is cancelled and any other open document is closed, so
                // that the retry can find no document open.
                if (docTypeCashCheck == (int)EnumReceiptTypes.Sale)
                {
                    ChequeCancelationCommand(true);
                }
                else
                {
                    CloseNonFiscalDocumentCommand(true);
                }

                // The retry checks the shift and the open document again and passes no comPort, so
                // the default empty string is logged.
                return FiscalOperation(chequeTask);
            }
            // Any status that is neither ShiftOpened nor ShiftClosed is reported as a shift older
            // than 24 hours. The message is shown to the user as a notification, written to the
            // log and then thrown.
            string errMsg = "Смена на принтере " + FriendlyName + " "
              + (printerStatus.Equals((int)KKTStatusEnum.ShiftClosed) ? "закрыта" : "более 24 часов") + ". Операция не выполнена.";
            PluginContext.Operations.AddNotificationMessage(errMsg, DeviceName);
            PluginContext.Log.Warn(errMsg);
            throw new CustomException(errMsg);
        }

        /// <summary>
        /// Opens a cheque of type Sale, but the items are then added with the SaleReturn item and
        /// fiscal types.
        /// </summary>
        private CashRegisterResult FiscalOperationCancel(ChequeTask chequeTask)
        {
            PluginContext.Log.Info(
                $"{MethodBase.GetCurrentMethod().Name} (ОТМЕНА) : Открываем чек № {chequeTask.BillNumber}, Стол № {chequeTask.TableNumber}");
            var receiptType = ReceiptTypeEnum.Sale;
            // A task without a taxation system is treated as Common before the tax code is
            // derived.
            var taxCode = ConvertTaxationSystemToTaxCodeEnum(chequeTask.TaxationSystem ?? TaxationSystem.Common);

            // The paper copy is requested unless the task is electronic-only, and IgnorePaper
            // comes from the loaded settings.
            OpenFiscalChequeCommand(receiptType, taxCode, !chequeTask.IsOfdElectronicChequeOnly, IgnorePaper);

            return AddItemsToCheque(chequeTask, ReceiptItemTypeEnum.SaleReturn, EnumFiscalTypes.SaleReturn);
        }
    }
}
