using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Corporation;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Security;
using System;
using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;

namespace Brarovo.Front.Api.PrinterCustom.Custom
    {
    /// <summary>
    /// Печать наценки/скидки на отдельный товар
    /// </summary>
    internal partial class Connector
        {
        /// <summary>
        /// Печать наценки/скидки на отдельный товар
        /// </summary>
        /// <param name="operatorPassword">Пароль кассира</param>
        /// <param name="isAddOn">Наценка / Скидка</param>
        /// <param name="isPercentage">Сумма или Процент</param>
        /// <param name="printSubtotal">Нужно ли печатать промежуточный итог</param>
        /// <param name="amount">(в копейках) сумма для расчета, если isPercentage = 0 , сумма наценки/скидки, если isPercentage = 1</param>
        /// <param name="decription">Описание товарной позиции (не длиннее 36 символов)</param>
        public APIItemModifierResponse ItemModifierCommand(string operatorPassword, bool isAddOn, bool isPercentage, bool printSubtotal, long amount, string decription)
            {
            // The amount is in kopecks when it is a fixed sum. Whether the amount is a sum or a
            // percent depends on isPercentage.
            APIItemModifierResponse response = printerCustomAPI.ItemModifier(operatorPassword, isAddOn, isPercentage, printSubtotal, amount, decription);

            // Only error code 0 returns the response. Any other code throws CustomException
            // carrying the device response.
            if (response.ErrorCode.Equals(0))
                {
                    return response;
                }
            else
                {
                throw new CustomException(response);
                }
            }
        }
    }
