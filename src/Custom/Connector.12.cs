using System;
using System.Reflection;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Security;
using Custom.Fiscal.RUSProtocolAPI;


namespace Brarovo.Front.Api.PrinterCustom.Custom
    {
    /// <summary>
    /// Внесения денег средствами ККТ
    /// </summary>
    internal partial class Connector
        {
        /// <summary>
        /// внесения денег средствами ККТ
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="cashier">Кассир</param>
        /// <seealso cref="PluginContext.Log"/>
        /// <seealso cref="CustomException"/>
        /// <returns></returns>
        public CashRegisterResult DepositCommand(decimal sum, IUser cashier)
            {
            // The cashier and taxpayer id are written to operator row 2 first, so the deposit
            // carries this cashier; it is made under the admin password.
            WriteActiveUserDataCommand(cashier.Name, cashier.TaxpayerId);
            // The sum is sent in kopecks and the cast truncates, so 12.345 becomes 1234. Any
            // nonzero error code throws.
            var response = printerCustomAPI.Deposit(PasswordAdmin, (long)(sum * 100));
            if (response.ErrorCode.Equals(0))
                {
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Внесение завершено");
                return GetCashRegisterResult();
                }
            throw new CustomException(response);
            }
        }
    }
