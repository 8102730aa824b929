/*
 * Opens a fiscal shift on the device and reports each step to the progress bar of the supplied
 * view manager. It checks printer status first. Only for a status of 0 does it write the cashier
 * to the operator table and then open the day. A status of 1, or any other value, ends with a
 * 30-second notification and a warning log.
 */
using System;
using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.PrinterCustom.Custom
    {
    internal partial class Connector
        {
        public void OpenFiscalShift(string cashierName, string cashierTaxpayerId, IViewManager viewManager)
            {
            viewManager.ChangeProgressBarMessage("Проверка состояния принтера...");
            var offlineMode = GetPrinterStatusBeforeOpeningOrClosingShift(cashierName, cashierTaxpayerId, true);
            // The cashier is written before the day is opened. If that write fails, it throws, and
            // OpenFiscalDay is never called.
            if (offlineMode == 0)
                {
                viewManager.ChangeProgressBarMessage("Устанавливаем пользователя...");
                WriteActiveUserDataCommand(cashierName, cashierTaxpayerId);

                viewManager.ChangeProgressBarMessage("Открываем день...");
                // The IgnorePaper branch uses the longer OpenFiscalDay overload so the flag can be
                // passed last. A nonzero error code in either branch throws CustomException.
                if (!IgnorePaper)
                {

                    // Не использую ReportCloseDay="1" Вряд-ли кому то это понадобится.
                    var response = printerCustomAPI.OpenFiscalDay(PasswordAdmin, true, true);
                    if(response.ErrorCode.Equals(0))
                        {
                        PluginContext.Log.Debug(response, 2);
                        return;
                        }
                    else
                        {
                        throw new CustomException(response);
                        }
                    }
                else
                    {
                    var response = printerCustomAPI.OpenFiscalDay(PasswordAdmin, true, true, false, true, false, IgnorePaper);
                    if (response.ErrorCode.Equals(0))
                    {
                        PluginContext.Log.Debug(response, 2);
                        return;
                    }
                    else
                    {
                        throw new CustomException(response);
                    }
                }
                }
            else if (offlineMode.Equals(1))
                {
                PluginContext.Operations.AddNotificationMessage("Смена на принтере " + FriendlyName + " уже открыта.", DeviceName, TimeSpan.FromSeconds(30));
                PluginContext.Log.Warn("OpenSession : Смена на принтере " + FriendlyName + " уже открыта.");
                return;
                }
            else
                {
                // Any status other than 0 or 1 lands here. The method warns but does not throw, so
                // the caller gets a normal return while no day was opened.
                PluginContext.Operations.AddNotificationMessage("Смена на принтере " + FriendlyName + " более 24 часов", DeviceName, TimeSpan.FromSeconds(30));
                PluginContext.Log.Warn("OpenSession : Смена на принтере " + FriendlyName + " более 24 часов");
                }
            }
        }
    }
