/*
 * Opens a fiscal receipt on the device under the admin password for a given receipt type and tax
 * system. Success is logged and returns true. Any nonzero error code is thrown as CustomException,
 * so the method never returns false.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Security;
using System;
using System.Reflection;
using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.Enums;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;


namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    /// <summary>
    /// Открыш фискального чека
    /// </summary>
    internal sealed partial class Connector
        {
        /// <summary>
        /// Открывает фискальный чек
        /// </summary>
        /// <param name="recType">Типа документа</param>
        /// <param name="printCheque">Нужно ли делать вывод на печать</param>
        /// <param name="ignorePaper">Игнорировать бумагу</param>
        /// <param name="taxType">Тип налогооблажения</param>
        /// <seealso cref="CustomException"/>
        /// <seealso cref="PluginContext.Log"/>
        /// <returns></returns>
        private bool OpenFiscalChequeCommand(ReceiptTypeEnum recType, TaxCodeEnum taxType, bool printCheque, bool ignorePaper)
            {
            // The two branches differ only in the call. With ignorePaper set, the longer
            // OpenFiscalDocument overload is used so the flag can go in as its last argument, with
            // fixed values in between.
            if (!ignorePaper)
                {
                // The third argument is always true here, and the debug line below echoes it
                // alongside the other arguments.
                APIBaseResponse response = printerCustomAPI.OpenFiscalDocument(PasswordAdmin, printCheque, true, recType, taxType);
                if (response.ErrorCode.Equals(0))
                    {
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Фискальный чек открыт ");
                    // At DebugMode 3 and above, a second log line records the values sent to the
                    // device, in the order they were passed.
                    if (DebugMode > 2)
                        {
                        PluginContext.Log.Info(string.Format("{0} :: {1}, {2}, {3}, {4}, {5} ", MethodBase.GetCurrentMethod().Name, PasswordAdmin, printCheque, true, recType, taxType));
                        }
                    return true;
                    }
                else
                    {
                    throw new CustomException(response);
                    }
                }
            else
                {
                // The branch is chosen by the ignorePaper parameter, not by the IgnorePaper
                // property that the X-report and shift-opening methods read.
                APIBaseResponse response = printerCustomAPI.OpenFiscalDocument(PasswordAdmin, printCheque, true, recType, taxType, false, true, false, true, ignorePaper);
                if (response.ErrorCode.Equals(0))
                    {
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Фискальный чек открыт ");
                    if (DebugMode > 2)
                        {
                        PluginContext.Log.Info(string.Format("{0} :: {1}, {2}, {3}, {4}, {5} ", MethodBase.GetCurrentMethod().Name, PasswordAdmin, printCheque, true, recType, taxType));
                        }
                    return true;
                    }
                else
                    {
                    throw new CustomException(response);
                    }
                }
            }
        }
}
