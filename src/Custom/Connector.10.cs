/*
 * Prints an X-report on the fiscal device and turns the outcome into a CashRegisterResult. When a
 * cashier name or taxpayer id is given, it first writes them to the device's operator table
 * through WriteActiveUserDataCommand. It then issues the report under the admin password, passing
 * the CashDrawInfoXReport flag. A nonzero device error code becomes a CustomException, and success
 * builds the result through GetCashRegisterResult.
 */
using Brarovo.Front.Api.Data.Device.Results;
using System;
using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;

namespace Brarovo.Front.Api.PrinterCustom.Custom
    {
    /// <summary>
    /// ****  Запросить и напечатать X-отчёт секций  ****
    /// </summary>
    internal sealed partial class Connector
        {
        /// <summary>
        /// Формирует и печатает X-отчет
        /// </summary>
        /// <seealso cref="CustomException"/>
        /// <seealso cref="PluginContext.Log"/>
        /// <returns></returns>
        public CashRegisterResult XReportCommand(string cashierName = null, string cashierTaxpayerId = null)
            {
            // Trace logging appears only at DebugMode 3 and above; lower levels log nothing on
            // start, finish or error.
            if (DebugMode > 2)
                {
                PluginContext.Log.Warn("XReportCommand starting...");
                }
            // Either value alone is enough to trigger the write. When both are null or empty, the
            // write is skipped.
            if(!string.IsNullOrEmpty(cashierName) || !string.IsNullOrEmpty(cashierTaxpayerId))
                {
                WriteActiveUserDataCommand(cashierName, cashierTaxpayerId);
                }
            // Both branches send the same report; the IgnorePaper branch only adds the flag as an
            // extra argument to XReport.
            if (!IgnorePaper)
                {
                var response = printerCustomAPI.XReport(PasswordAdmin, CashDrawInfoXReport);
                if (response.ErrorCode.Equals(0))
                    {
                    CashRegisterResult crr = GetCashRegisterResult();
                    crr.Success = true;
                    // The drawer suffix is added to the message only when CashDrawInfoXReport is
                    // set.
                    crr.Message = "Печать X-отчета завершена. " + (CashDrawInfoXReport ? "с ДЯ" : "") + ".";
                    if (DebugMode > 2)
                        {
                        PluginContext.Log.Warn("XReportCommand finished...");
                        }
                    return crr;
                    }
                else
                    {
                    if (DebugMode > 2)
                        {
                        PluginContext.Log.Warn("XReportCommand error...");
                        }
                    // The raw device response is wrapped in the exception, so a failed report
                    // never comes back as a result with Success false.
                    throw new CustomException(response);
                    }
                }
            else
                {
                var response = printerCustomAPI.XReport(PasswordAdmin, CashDrawInfoXReport, IgnorePaper);
                if (response.ErrorCode.Equals(0))
                    {
                    CashRegisterResult crr = GetCashRegisterResult();
                    crr.Success = true;
                    crr.Message = "Печать X-отчета завершена. " + (CashDrawInfoXReport ? "с ДЯ" : "") + ".";
                    if (DebugMode > 2)
                        {
                        PluginContext.Log.Warn("XReportCommand finished...");
                        }
                    return crr;
                    }
                else
                    {
                    if (DebugMode > 2)
                        {
                        PluginContext.Log.Warn("XReportCommand error...");
                        }
                    throw new CustomException(response);
                    }
                }
            }
        }
    }
