using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Security;
using System;
using System.Reflection;
using Custom.Fiscal.RUSProtocolAPI;

namespace Brarovo.Front.Api.PrinterCustom.Custom
    {
    /// <summary>
    /// Выплаты денег средствами ККТ
    /// </summary>
    internal sealed partial class Connector
        {
        /// <summary>
        /// выплат денег средствами ККТ
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="cashier">Кассир</param>
        /// <seealso cref="PluginContext.Log"/>
        /// <seealso cref="CustomException"/>
        /// <returns></returns>
        public CashRegisterResult WithdrawalCommand(decimal sum, IUser cashier)
            {
            // The cashier is written to operator row 2 first. The withdrawal runs under the admin
            // password.
            WriteActiveUserDataCommand(cashier.Name, cashier.TaxpayerId);
            // The sum is converted to kopecks with truncation, so 5.999 becomes 599.
            var response = printerCustomAPI.Withdrawal(PasswordAdmin, (long)(sum * 100));
            if (response.ErrorCode.Equals(0))
                {
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Выдача завершена");
                return GetCashRegisterResult();
                }
            throw new CustomException(response);
            }
        }
    }
