/*
 * Writes the given cashier name and taxpayer id into row 2 of the device's operator table,
 * together with a fixed set of permission flags. The admin password both authorises the write and
 * supplies the row's code and password. Success returns silently; a null or nonzero response takes
 * the exception branch.
 */
using System;
using System.Reflection;
using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;

namespace Brarovo.Front.Api.PrinterCustom.Custom
    {
    internal sealed partial class Connector
        {
        /// <param name="cashierName"></param>
        /// <param name="cashierTaxpayerId"></param>
        /// <seealso cref="PluginContext.Log"/>
        private void WriteActiveUserDataCommand(string cashierName, string cashierTaxpayerId)
            {
            // PasswordAdmin must be at least six characters long, and its first six characters
            // must be digits: Substring throws if the string is shorter, and Convert.ToInt16
            // throws on non-digits. Example: 012345 gives Code 1 and Password 2345.
            APIOperator opCash = new APIOperator
                {
                Description = cashierName,
                TinCashier = cashierTaxpayerId,
                Code = Convert.ToInt16(PasswordAdmin.Substring(0, 2)),
                Department = 1,
                DiscMarkup = 1,
                Macro = 1,
                Password = Convert.ToInt16(PasswordAdmin.Substring(2, 4)),
                Payment = 1,
                Program = 1,
                ProgrammingMode = 1,
                ReadingMode = 1,
                Refunds = 1,
                RegisteringMode = 1,
                OperatorReport = 1,
                SubtotalDiscMarkup = 1,
                Temporary = 0,
                Void = 1,
                WriteOffs = 1,
                OperatorZeroset = 0,
                FiscalZerosetting = 1,
                ZerosettingMode = 1
                };

            // The row number is fixed at 2, so each call overwrites the same row, and the last
            // cashier written is the one left there.
            APIBaseResponse response = printerCustomAPI.SetOperatorTableRow(PasswordAdmin, 2, opCash);

            if (response != null && response.ErrorCode == 0)
                {
                if (DebugMode > 3)
                    {
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " : В поле 2 записан кассир " + cashierName + " ИНН " + cashierTaxpayerId);
                    }
                return;
                }
            else
                {
                throw new CustomException(response);
                }
            }
        }
    }
