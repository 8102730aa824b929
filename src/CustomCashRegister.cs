using System;
using System.Linq;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.PrinterCustom.AppConfig.Data;
using System.Reflection;
using System.Collections.Generic;
using global::Custom.Fiscal.RUSProtocolAPI.Enums;
using global::Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Brarovo.Front.Api.PrinterCustom.Custom;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Common;

namespace Brarovo.Front.Api.PrinterCustom
{
    /// <summary>
    /// Фискальный регистратор CUSTOM Q3X.
    /// </summary>
    internal sealed class CustomCashRegister : MarshalByRefObject, IFfdCashRegister
    {
        /// <summary>
        /// Отображаемое в админке название устройства.
        /// </summary>
        private const string DeviceFriendlyName = "CUSTOM Q3X";

        /// <summary>
        /// Параметры аттача устройства к лоакльной кассе.
        /// </summary>
        private CashRegisterSettings cashRegisterSettings;

        /// <summary>
        /// Состояние устройства.
        /// </summary>
        private State state = State.Stopped;

        /// <summary>
        /// Static, so one flag is shared by every instance of this class; Start sets it to true
        /// after the connector is created.
        /// </summary>
        public static bool openWindow = false;

        /// <summary>
        /// Реализация обращения к ФР
        /// </summary>
        private Connector customWorker;

        /// <summary>
        /// Конструктор. Вызывается при заведении устройства в админке.
        /// </summary>
        /// <param name="deviceId">Идентификатор устройства.</param>
        /// <param name="cashRegisterSettings">Параметры аттача устройства к лоакльной кассе.</param>
        public CustomCashRegister(Guid deviceId, CashRegisterSettings cashRegisterSettings)
        {
            // Creating the object opens no connection; the device is reached only after Start
            // builds a Connector.
            this.DeviceId = deviceId;
            this.cashRegisterSettings = cashRegisterSettings;
            PluginContext.Log.Info(
                $"Add new printer '{cashRegisterSettings.FriendlyName}' with Guid '{this.DeviceId}' to list.");
        }

        /// <summary>
        /// A null lease keeps this MarshalByRefObject alive for as long as the remoting proxy
        /// exists, so a host in another AppDomain does not lose it after the default lease timeout.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Проверка режим работы устройства.
        /// </summary>
        private void CheckStarted()
        {
            // Any state other than Started, including Starting and Paused, is rejected.
            if (this.state != Front.Api.Data.Device.State.Started)
            {
                throw new DeviceNotStartedException("Device not started");
            }
        }

        /// <summary>
        /// Уникальный идентификатор устройства.
        /// </summary>
        public Guid DeviceId { get; }

        /// <summary>
        /// Название устройства.
        /// </summary>
        public string DeviceName
        {
            get { return DeviceFriendlyName; }
        }

        /// <summary>
        /// Статус устройства (полная информация, включая пояснения).
        /// </summary>
        /// <returns> Статус устройства.</returns>
        public DeviceInfo GetDeviceInfo()
        {
            // A state not listed below leaves the comment empty.
            var comment = "";
            switch (state)
            {
                case Front.Api.Data.Device.State.New:
                    comment = "Новый";
                    break;
                case Front.Api.Data.Device.State.Configuring:
                    comment = "Настройка";
                    break;
                case Front.Api.Data.Device.State.Started:
                    comment = "Работает";
                    break;
                case Front.Api.Data.Device.State.Stopped:
                    comment = "Остановлено";
                    break;
                case Front.Api.Data.Device.State.Disabled:
                    comment = "Выключен";
                    break;
                case Front.Api.Data.Device.State.Undefined:
                    comment = "Неизвестно";
                    break;
                case Front.Api.Data.Device.State.Stopping:
                    comment = "Останавливается";
                    break;
                case Front.Api.Data.Device.State.Starting:
                    comment = "Запускается";
                    break;
                case Front.Api.Data.Device.State.Paused:
                    comment = "Приостановлен";
                    break;
            }

            return new DeviceInfo
            {
                State = state,
                Comment = comment,
                Settings = cashRegisterSettings,
            };
        }

        /// <summary>
        /// Запуск устройства. Вызывается при запуске программы Front. 
        /// И при сохранении настроек устройства. (при этом последовательно выполняется Stop и Start).
        /// </summary>
        public void Start()
        {
            // The configuration is loaded outside the try block, so a failure here propagates out
            // of Start with the state left as it was.
            Configuration.LoadConfig();
            state = Front.Api.Data.Device.State.Starting;
            try
            {
                // The Connector is built from the settings current at this call; later Setup calls
                // do not rebuild it.
                customWorker = new Connector(DeviceName, cashRegisterSettings);
                PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})' was started");
                openWindow = true;
                state = Front.Api.Data.Device.State.Started;
            }
            catch (DeviceException e)
            {
                // Both failure paths log and then call Stop, so these exceptions never leave Start
                // and the device ends Stopped rather than Starting.
                PluginContext.Log.Error(
                    $"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})' was stopped, because printer couldn't be open.");
                PluginContext.Log.Error(e.Message ?? "");
                state = Front.Api.Data.Device.State.Stopping;
                Stop();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(
                    $"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})' internal error.");
                PluginContext.Log.Error(e.Message ?? "");
                state = Front.Api.Data.Device.State.Stopping;
                Stop();
            }
        }

        /// <summary>
        /// Остановка устроства. Вызывается при выключении программы Front. 
        /// И при сохранении настроек устройства. (при этом последовательно выполняется Stop и Start)
        /// </summary>
        public void Stop()
        {
            // customWorker is null when no Connector was ever created.
            if (customWorker != null)
            {
                customWorker.CloseConnection();
                customWorker.Dispose();
            }

            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})' was stopped");
            // The state becomes Stopped even when there was nothing to close.
            state = Front.Api.Data.Device.State.Stopped;
        }

        /// <summary>
        /// Сохраниение нового имени устройства. (Вызывется при заведении или сохранении устройства в админке).
        /// </summary>
        /// <param name="newSettings"> Новый имя устройства. </param>
        public void Setup(DeviceSettings newSettings)
        {
            if (newSettings == null)
            {
                throw new ArgumentNullException(nameof(newSettings));
            }

            // A DeviceSettings that is not a CashRegisterSettings makes this cast throw
            // InvalidCastException.
            cashRegisterSettings = (CashRegisterSettings) newSettings;
            // customWorker is not rebuilt here; new settings reach a Connector only on the next
            // Start.
            Configuration.LoadConfig();
            PluginContext.Log.Info($"Device: '{DeviceName} ({DeviceId})' was setup");
        }


        /// <summary>
        /// Удаление устройства.
        /// </summary>
        public void RemoveDevice()
        {
            // Without a worker there is nothing to close and nothing is logged.
            if (customWorker != null)
            {
                customWorker.CloseConnection();
                PluginContext.Log.Info(
                    $"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})' was removed");
            }
        }

        /// <summary>
        /// Печать чека.
        /// </summary>
        /// <param name="chequeTask"> Данные для печати чека.</param>
        /// <param name="viewManager">Менеджер показа диалогов оператору.</param>
        /// <param name="context">Данные об операции.</param>
        /// <param name="operationService"></param>
        [AllowNull]
        public CashRegisterResult DoCheque([NotNull] ChequeTask chequeTask, [NotNull] IViewManager viewManager,
            [NotNull] IOperationDataContext context, [NotNull] IOperationService operationService)
        {
            this.CheckStarted();
            // The settings wrapper is rebuilt on every cheque, so the COM port value reflects the
            // latest Setup.
            CustomCashRegisterSettings xmlSettings = new CustomCashRegisterSettings(cashRegisterSettings);
            CashRegisterResult result = customWorker.FiscalOperation(chequeTask, xmlSettings.ComPortPrinterStringSetting.Value);
            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. Cheque printed.");
            return result;
        }


        /// <summary>
        /// Получение общей информации.
        /// </summary>
        /// <returns> Данные об устройстве. </returns>
        [AllowNullOutput]
        public CashRegisterResult GetCashRegisterData()
        {
            // Placeholder with every field null or empty, returned when no Connector exists, so
            // this method never returns null.
            CashRegisterResult driverData =
                new CashRegisterResult(null, null, null, "", null, null, null, "", null, null, null);
            if (customWorker != null)
            {
                driverData = customWorker.GetCashRegisterResult();
            }

            return driverData;
        }

        /// <summary>
        /// Печать Z-отчета.
        /// </summary>
        /// <param name="task"> Данные задачи.</param>
        /// <param name="cashier"> Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager"> Менеджер показа диалогов оператору.</param>
        /// <returns> Данные акета. </returns>
        [AllowNull]
        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier,
            IViewManager viewManager)
        {
            // This report throws DeviceNotStartedException when the state is anything but Started,
            // even if a connector exists.
            CheckStarted();
            if (customWorker != null)
            {
                // Before the report, any document left open on the device is cleared. Status 1 is
                // taken as an open fiscal cheque and cancelled; any other status gets a non-fiscal
                // document close. The same preamble runs before the X-report, session opening,
                // pay-in and pay-out.
                int status = 0;
                customWorker.GetFiscalChequeStatus(out status);
                if (status == 1)
                {
                    customWorker.ChequeCancelationCommand(true, "DoZReport");
                }
                else
                {
                    customWorker.CloseNonFiscalDocumentCommand(true);
                }

                CashRegisterResult result = customWorker.ZReportCommand(cashier.Name, cashier.TaxpayerId, task.PrintCashRegisterTape);
                PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. Z-report printed.");
                return result;
            }

            // Reached when Start never created a Connector.
            throw new DeviceException("Принтер не подключен");
        }

        /// <summary>
        /// Текущее состояние смены.
        /// </summary>
        /// <param name="task">Задача на текущей статус устройства.</param>
        /// <returns>Статус устройства.</returns>
        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task)
        {
            this.CheckStarted();
            return customWorker.GetCustomCashRegisterStatus();
        }

        /// <summary>
        /// Печать X-отчета.
        /// </summary>
        /// <param name="task"> Данные задачи.</param>
        /// <param name="cashier"> Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager"> Менеджер показа диалогов оператору.</param>
        /// <returns> Данные печати X - отчета. </returns>
        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager)
        {
            if (customWorker != null)
            {
                // Same document-clearing step as in DoZReport.
                int status = 0;
                customWorker.GetFiscalChequeStatus(out status);
                if (status == 1)
                {
                    customWorker.ChequeCancelationCommand(true, "DoXReport");
                }
                else
                {
                    customWorker.CloseNonFiscalDocumentCommand(true);
                }

                // The X-report command is given no cashier data.
                CashRegisterResult result = customWorker.XReportCommand(null, null);
                PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. X-report printed.");
                return result;
            }
            else
            {
                throw new DeviceException("Принтер не подключен");
            }
            
        }

        /// <summary>
        /// Печать текстового документа.
        /// </summary>
        /// <param name="task"> Данные задачи.</param>
        /// <param name="cashier"> Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager"> Менеджер показа диалогов оператору.</param>
        /// <returns> Данные печати. </returns>
        CashRegisterResult ICashRegister.PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager)
        {
            if (customWorker != null)
            {
                // The document markup is sent as its XML string form.
                customWorker.PrintNonFiscalDocument(task.Document.Markup.ToString());
            }
            // The same empty result is returned whether or not anything was printed.
            return new CashRegisterResult(null, null, null, null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Открытие смены.
        /// </summary>
        /// <param name="task"> Задача на открытие смены.</param>
        /// <param name="cashier"> Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager"> Менеджер показа диалогов оператору.</param>
        /// <returns> Результат открытия смены.</returns>
        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager)
        {
            // A device that is not Started throws DeviceNotStartedException; nothing is sent.
            this.CheckStarted();
            if (state.Equals(Front.Api.Data.Device.State.Started))
            {
                int status = 0;
                customWorker.GetFiscalChequeStatus(out status);
                if (status == 1)
                {
                    customWorker.ChequeCancelationCommand(true, "DoOpenSession");
                }
                else
                {
                    customWorker.CloseNonFiscalDocumentCommand(true);
                }

                customWorker.OpenFiscalShift(cashier.Name, cashier.TaxpayerId, viewManager);
            }
            return new CashRegisterResult(null, null, null, null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Внесение денег в кассу.
        /// </summary>
        /// <param name="task"> Задача на внесение денег в кассу.</param>
        /// <param name="cashier"> Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager"> Менеджер показа диалогов оператору.</param>
        /// <returns> Результат внесения денег в кссу. </returns>
        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager)
        {
            this.CheckStarted();
            // Same document-clearing step as in DoZReport.
            int status = 0 ;
            customWorker.GetFiscalChequeStatus(out status);
            if (status == 1)
            {
                customWorker.ChequeCancelationCommand(true, "DoPayIn");
            }
            else
            {
                customWorker.CloseNonFiscalDocumentCommand(true);
            }


            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. PayIn = {task.Sum}");
            return customWorker.DepositCommand(task.Sum, cashier);
        }

        /// <summary>
        /// Выемка денег из кассы.
        /// </summary>
        /// <param name="task"> Задача выемки денег из кассы.</param>
        /// <param name="cashier"> Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager"> Менеджер показа диалогов оператору.</param>
        /// <returns> Результат выемки денег из кассы.</returns>
        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager)
        {
            this.CheckStarted();
            // Same document-clearing step as in DoZReport.
            int status = 0;
            customWorker.GetFiscalChequeStatus(out status);
            if (status == 1)
            {
                customWorker.ChequeCancelationCommand(true, "DoPayOut");
            }
            else
            {
                customWorker.CloseNonFiscalDocumentCommand(true);
            }


            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. PayOut = {task.Sum}");
            return customWorker.WithdrawalCommand(task.Sum, cashier);
        }

        /// <summary>
        /// Открытие денежного ящика.
        /// </summary>
        /// <param name="cashier">Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager">Менеджер показа диалогов оператору.</param>
        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            this.CheckStarted();
            var res = customWorker.OpenCashDrawerCommand(cashier.Name, cashier.TaxpayerId);
            PluginContext.Log.Info(
                    $"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. Open drawer - {res}.");
        }

        /// <summary>
        /// Открыт ли денежный ящик (устаревший метод).
        /// </summary>
        /// <returns> False (что бы силами Front открывать ДЯ через таски, в обход драйвера).</returns>
        public bool IsDrawerOpened()
        {
            return false;
        }

        /// <summary>
        /// Проверка поддерживаемых прямых запросов.
        /// </summary>
        /// <returns> Список поддерживаемых прямых запросов. </returns>
        public QueryInfoResult GetQueryInfo()
        {
            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. Get query info.");
            List<SupportedCommand> supportedCommands = new List<SupportedCommand>();
            // The first argument of each command is the code that DirectIo switches on; both lists
            // must stay in step, or a listed command returns an empty result.
            var xReport = new SupportedCommand("DirectXReport", " Печать промежуточного отчёта");
            var summary = new SupportedCommand("GetReportPayment", " Печать отчета о текущем состоянии расчетов");
            var faultHandling = new SupportedCommand("DirectChequeCancelation", " Отмена сбойной операции");
            var reprint = new SupportedCommand("GetReprintLastFiscalDoc", "Копия последнего чека");
            var getTransferStatus = new SupportedCommand("GetTransferOFDStatus", "Статус обмена с ОФД");
            // Commands are added in this order, not in the order they are declared above.
            supportedCommands.Add(reprint);
            supportedCommands.Add(summary);
            supportedCommands.Add(xReport);
            supportedCommands.Add(faultHandling);
            supportedCommands.Add(getTransferStatus);
            QueryInfoResult info = new QueryInfoResult(supportedCommands, false);
            return info;
        }


        /// <summary>
        /// Исполнение прямого запроса.
        /// </summary>
        /// <param name="task">Задача.</param>
        /// <param name="cashier">Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager">Менеджер показа диалогов оператору.</param>
        /// <returns> Результат операции.</returns>
        DirectIoResult ICashRegister.DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager)
        {
            PluginContext.Log.Info($"Device:: DirectIo : '{DeviceName} ({DeviceId})'. Command : {task.CommandCode}.");
            Dictionary<string, string> driverData = new Dictionary<string, string>();
            DirectIoResult result = new DirectIoResult();
            if (customWorker != null)
            {
                // An unknown code leaves result as the empty DirectIoResult created above.
                switch (task.CommandCode.ToString())
                {
                    case "GetReportPayment":
                        result = customWorker.GetReportPaymentCommand();
                        break;
                    case "DirectXReport":
                        result = customWorker.DirectXReportPaymentCommand();
                        break;
                    case "DirectChequeCancelation":
                        result = customWorker.DirectChequeCancelation();
                        break;
                    case "GetReprintLastFiscalDoc":
                        result = customWorker.GetReprintLastFiscalDoc();
                        break;
                    case "GetTransferOFDStatus":
                        result = customWorker.GetTransferOFDStatus();
                        break;
                }
            }
            else
            {
                // Without a connector the caller still gets a printable document saying the
                // register is not connected, plus an empty data dictionary.
                var document = new XElement("doc",
                    new XElement("center", "Прямые запросы не могут быть выполнены, т.к. ККТ не подключена."));
                result.Document = document;
                result.ResultData = driverData;
            }

            return result;
        }

        /// <summary>
        /// Печать счета.
        /// </summary>
        /// <param name="billTask"> Задача.</param>
        /// <param name="viewManager"> Менеджер показа диалогов оператору.</param>
        /// <returns> Результат операции. </returns>
        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager)
        {
            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. BillCheque.");
            // Nothing is printed for a bill; only the current register data is returned.
            return GetCashRegisterData();
        }

        /// <summary>
        /// Печать коррекционного чека ФФДВ1.1.
        /// </summary>
        /// <param name="task">Задача на печать коррекционного чека.</param>
        /// <param name="cashier">Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager">Менеджер показа диалогов оператору.</param>
        /// <returns></returns>
        CashRegisterResult IFfdCashRegister.DoFfd11Correction(Ffd11CorrectionTask task, IUser cashier,
            IViewManager viewManager)
        {
            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. CorrectionCheque.");
            if (customWorker != null)
            {
                return customWorker.CorrectionCommand(task);
            }
            else
            {
                // A missing connector marks the device Stopped, so later DoCheque and DoZReport
                // calls fail the started check.
                this.state = State.Stopped;
                return new CashRegisterResult(null, null, null, "", null, null, null, "", null, null, null);
            }
        }

        /// <summary>
        /// Задание режима простоя для покупательского дисплея.
        /// Драйвер в свою очередь принимает решения о показе рекламы и/или особого представления.
        /// </summary>
        /// <param name="timeToIdle">Время простоя </param>
        public void CustomerDisplayIdle(TimeSpan timeToIdle)
        {
            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. CustomerDisplayIdle.");
            return;
        }

        /// <summary>
        /// Проверка чека с одной маркированной позицией ФФД 1.2.
        /// </summary>
        /// <param name="task">Задача проверки приемлемости маркировки для продажи в чеке.</param>
        /// <param name="cashier">Текущий пользователь кассовой программы.</param>
        /// <returns>Результат проверки.</returns>
        public CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task, IUser cashier)
        {
            CustomCashRegisterSettings xmlSettings = new CustomCashRegisterSettings(cashRegisterSettings);

            string password = xmlSettings.PasswordAdminStringSetting.Value;
            // A null IsFractionalAmount counts as false until one of the branches below overrides
            // it.
            bool isFractionalAmount = task.ChequeSale.Ffd12.IsFractionalAmount.GetValueOrDefault();
            long unitKoefNumerator = 1, unitKoefDenominator = 1;
            // Unit coefficients sent with the check: a whole single item uses 100/100 (ratio 1); a
            // single item with a given fraction sends numerator and denominator scaled by 1000, so
            // 1/4 becomes 1000/4000; any other unit uses 100/100 and is never fractional.
            if (task.ChequeSale.Ffd12.Unit == ChequeSaleFfd12Unit.SingleItem &&
                task.ChequeSale.Ffd12.AmountDenominator == null &&
                task.ChequeSale.Ffd12.AmountNumerator == null)
            {
                // Firmware numbers below 50309 get the fractional flag even for a whole single
                // item.
                if (Connector.deviceFwNumber < 50309)
                {
                    isFractionalAmount = true;
                }

                unitKoefNumerator *= 100;
                unitKoefDenominator *= 100;
            }
            else if (task.ChequeSale.Ffd12.Unit == ChequeSaleFfd12Unit.SingleItem &&
                     task.ChequeSale.Ffd12.AmountDenominator != null &&
                     task.ChequeSale.Ffd12.AmountNumerator != null)
            {
                // Multiplying by 1000 before the cast keeps three decimal places; anything finer
                // is truncated toward zero.
                unitKoefDenominator = (long) (task.ChequeSale.Ffd12.AmountDenominator * 1000);
                unitKoefNumerator = (long) (task.ChequeSale.Ffd12.AmountNumerator * 1000);
            }
            else if (task.ChequeSale.Ffd12.Unit != ChequeSaleFfd12Unit.SingleItem)
            {
                isFractionalAmount = false;
                unitKoefNumerator *= 100;
                unitKoefDenominator *= 100;
            }

            // The goods code is MDLPTobacco for every item checked here; the 255, zero and
            // single-space arguments are fixed values, not taken from the task.
            var res = this.customWorker.CheckMKCommand(password, true, CodeOfGoodsEnum.MDLPTobacco,
                isFractionalAmount, (long) (task.ChequeSale.Amount * 1000),
                255, task.ChequeSale.Ffd12.MarkingCode.Length,
                task.ChequeSale.Ffd12.MarkingCode, 255,
                255, 255, false, false, " ", false, 255, unitKoefNumerator, unitKoefDenominator, task.ChequeSale.Ffd12.Unit,
                false, 0, " ", 0, false, 0, " ", 0);
            CheckFfd12MarkingResult resultCheckMark = new CheckFfd12MarkingResult();

            // IsOnlineValidationError is always false here; device errors reach the caller only
            // through the description and code fields. ItemProcessCode and LocalValidateResult
            // both come from AdditionalErrorReason.
            resultCheckMark.IsOnlineValidationError = false;
            resultCheckMark.OnlineValidationErrorDescription = res.ErrorDescription;
            resultCheckMark.ItemProcessCode = res.AdditionalErrorReason;
            resultCheckMark.MarkingCodeType = res.KMCodeType_2100;
            resultCheckMark.MarkingParseResult = res.ResponseCodes_2105;
            resultCheckMark.LocalValidateResult = res.AdditionalErrorReason;
            resultCheckMark.OnlineValidateResult = res.KMCheckResult_2106;
            resultCheckMark.ItemStatusCode = res.PlanedStatusOISMResult_2109;

            PluginContext.Log.Info(
                $"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. CheckMarking Result: " +
                $"IsOnlineValidationError = {resultCheckMark.IsOnlineValidationError} :: " +
                $"OnlineValidationErrorDescription = {resultCheckMark.OnlineValidationErrorDescription} :: " +
                $"ItemProcessCode (#2005) = {resultCheckMark.ItemProcessCode} :: " +
                $"MarkingCodeType (#2100) = {resultCheckMark.MarkingCodeType} :: " +
                $"MarkingParseResult (#2105) = {resultCheckMark.MarkingParseResult} :: " +
                $"LocalValidateResult (#2004) = {resultCheckMark.LocalValidateResult} :: " +
                $"OnlineValidateResult (#2106) = {resultCheckMark.OnlineValidateResult} :: " +
                $"ItemStatusCode (#2109) = {resultCheckMark.ItemStatusCode}");
            return resultCheckMark;
        }

        /// <summary>
        /// Текст для отображения покупателю.
        /// </summary>
        /// <param name="task">Задача.</param>
        public void CustomerDisplayText(CustomerDisplayTextTask task)
        {
            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: '{DeviceName} ({DeviceId})'. CustomerDisplayText.");
            return;
        }

        /// <summary>
        /// Параметры и возможности драйвера.
        /// </summary>
        /// <returns>Параметры драйвера.</returns>
        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            List<CustomDriverParameter> driverParameterList = CustomDriverParameters.CustomDriverParameterList.ToList();
            CustomDriverParameter driverParameter_isCancellationSupported =
            CustomDriverParameters.CustomDriverParameterList.FirstOrDefault(cnl => cnl.Name.Equals("IsCancellationSupported"));
            // If a parameter is absent, cancellation is unsupported and cash is zeroed on close.
            // If it is present but unparsable, it reads as false for both. So ZeroCashOnClose set
            // to "yes" turns zeroing off. Names are matched case-sensitively.
            bool isCancellationSupported = false;
            bool zeroCashOnClose = true;
            if (driverParameter_isCancellationSupported != null)
            {
                isCancellationSupported =
                    driverParameter_isCancellationSupported.Value.ToBoolOrDefault();
            }
            
            CustomDriverParameter driverParameter_ZeroCashOnClose =
                CustomDriverParameters.CustomDriverParameterList.FirstOrDefault(cnl => cnl.Name.Equals("ZeroCashOnClose"));
            if (driverParameter_ZeroCashOnClose != null)
            {
                zeroCashOnClose =
                    driverParameter_ZeroCashOnClose.Value.ToBoolOrDefault();
            }

            CashRegisterDriverParameters driverParameters = new CashRegisterDriverParameters()
            {
                CanPrintBarcode = true,
                CanPrintLogo = true,
                CanPrintQRCode = true,
                CanPrintText = true,
                CanUseFontSizes = true,
                Font0Width = 44,
                Font1Width = 41,
                Font2Width = 36,
                IsCancellationSupported = isCancellationSupported,
                SupportsPayInAfterSessionClose = true,
                ZeroCashOnClose = zeroCashOnClose
            };
            return driverParameters;
        }

        /// <summary>
        /// Печать коррекционного чека.
        /// </summary>
        /// <param name="task">Задача на печать коррекционного чека.</param>
        /// <param name="cashier">Текущий пользователь кассовой программы.</param>
        /// <param name="viewManager">Менеджер показа диалогов оператору.</param>
        public void DoFfd10Correction(Ffd10CorrectionTask task, IUser cashier,
            IViewManager viewManager)
        {
            // FFD 1.0 corrections always throw; only the FFD 1.1 correction path reaches the
            // device.
            throw new NotSupportedException($"Method '{MethodBase.GetCurrentMethod().Name}' isn't supported by this printer");
        }

        /// <summary>
        /// Данные для таска IFFD_REPRINT
        /// Необходимы, только если запущен FFD протокол.
        /// </summary>
        /// <param name="task">Задача.</param>
        /// <param name="cashier">Текущий пользователь кассовой программы.</param>
        public FiscalTagsResult GetDocumentFiscalTags(GetFiscalTagsTask task, IUser cashier)
        {
            PluginContext.Log.WarnFormat($"Device: '{DeviceName}' GetDocumentFiscalTags not supported.");
            throw new NotSupportedException($"Method '{MethodBase.GetCurrentMethod().Name}' isn't supported by this printer");
        }
    }
}
