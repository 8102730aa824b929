/*
 * Opens the cash drawer through the device, or reports an emulated open when the drawer is
 * disabled but the debug level is high enough.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Security;
using System;

namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    internal sealed partial class Connector
    {
        /// <summary>
        /// Команда на открытие денежного ящика
        /// </summary>
        /// <seealso cref="CustomException"/>
        /// <seealso cref="PluginContext.Log"/>
        /// <returns></returns>
        public bool OpenCashDrawerCommand(string cashierName, string cashierTaxpayerId)
            {
            // With the drawer disabled, the result is true only at DebugMode 4 and above and false
            // otherwise; in both cases nothing is sent to the device.
            if (CashDrawerEnable)
                {
                // The cashier arguments are used only in the log line; the command itself runs
                // under the admin password on CashDrawerNumber.
                var response = printerCustomAPI.OpenCashDrawer(PasswordAdmin, CashDrawerNumber);
                if(response.ErrorCode.Equals(0))
                    {
                    PluginContext.Log.Info("OpenCashDrawer: Денежный ящик открыл - " + cashierName + " (" + cashierTaxpayerId + ")");
                    return true;
                    }
                else
                    {
                    throw new CustomException(response);
                    }
                }
            else
                {
                if(DebugMode > 3)
                    {
                    PluginContext.Log.Info("OpenCashDrawer (эмуляция): Денежный ящик открыл - " + cashierName + " (" + cashierTaxpayerId + ")");
                    return true;
                    }
                else
                    {
                    return false;
                    }
                }
            }
        }
}
