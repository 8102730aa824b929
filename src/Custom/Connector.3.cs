/*
 * Connector turns Braratro cheque data into calls on the custom fiscal protocol and runs a cheque
 * on the device through printerCustomAPI, authorising each call with PasswordAdmin. Mapping
 * helpers convert item categories, payment types and taxation systems to protocol enums, and price
 * helpers reproduce the device's per-unit rounding and the gap it leaves against the Braratro
 * total. The FiscalOperation methods first open a cheque of the chosen receipt type and then hand
 * the task to AddItemsToCheque. AddChargeOrDiscount and CheckSubTotalLong reconcile the device
 * subtotal with the Braratro sum. CloseFiscalChequeCommand finishes the cheque and
 * ChequeCancelationCommand aborts it, and most failure paths cancel before they throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.Exceptions;
using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Custom.Fiscal.RUSProtocolAPI.Enums;
using Brarovo.Front.Api.PrinterCustom.AppConfig.Data;
using Brarovo.Front.Api.PrinterCustom;
using StringBuilder = System.Text.StringBuilder;

#pragma warning disable 1591

namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    // Основной класс, обеспечивающий взаимодействие с устройством
    internal sealed partial class Connector : MarshalByRefObject, IDisposable
    {
        // Сопоставление категории позиции чека Braratro на соответствующий предмет расчета из кастомного протокола
        internal PaymentSubjectEnum ConvertChequeItemCategoryToPaymentSubjectEnum(string braratroChequeItemCategory)
        {
            // Falls back to the string "None" when no category matches, so the parse below still
            // runs and gives the enum member named None if one exists, or the default value
            // otherwise.
            string result = "None";

            PaymentSubjectEnum paymentSubject = default(PaymentSubjectEnum);

            // A category list entry with a null BraratroCode throws here.
            Category val = Categories.CategoriesList.FirstOrDefault((Category cat) => cat.BraratroCode.Equals(braratroChequeItemCategory));
            // FirstOrDefault keeps the first match, so when several entries share a BraratroCode
            // only the earliest one in CategoriesList counts.
            if (val != null)
            {
                result = val.CustomItem;
            }
            

            // The bool result of TryParse is ignored. A CustomItem it cannot parse (matching is
            // case-sensitive in this overload) leaves paymentSubject at
            // default(PaymentSubjectEnum), so a misspelled value in the configuration quietly
            // yields the default subject. Numeric strings are also accepted.
            Enum.TryParse(result, out paymentSubject);

            return paymentSubject;
        }

        /// <summary>
        /// Сопоставление типов оплаты Braratro на соответствующий способ расчета из кастомного протокола
        /// </summary>
        internal PaymentWayEnum ConvertChequeTransferTypeToPaymentWayEnum(
            ChequeTransferType braratroChequeTransferType, bool isPrepay = false)
        {
            // Transfer types without a case below fall through to default(PaymentWayEnum).
            PaymentWayEnum paymentWay = default(PaymentWayEnum);
            switch (braratroChequeTransferType)
            {
                case ChequeTransferType.Cash:
                    paymentWay = PaymentWayEnum.AdvancedPayment;
                    break;
                case ChequeTransferType.PaymentCard:
                    paymentWay = PaymentWayEnum.FullCreditPayment;
                    break;
                case ChequeTransferType.CustomerAccount:
                    paymentWay = PaymentWayEnum.CreditPayment;
                    break;
                case ChequeTransferType.SDK:
                    // isPrepay is read only for SDK payments: SDK with isPrepay true gives
                    // AdvancedPayment, the same value Cash gets, and otherwise FullPayment.
                    if (isPrepay)
                    {
                        paymentWay = PaymentWayEnum.AdvancedPayment;
                    }
                    else
                    {
                        paymentWay = PaymentWayEnum.FullPayment;
                    }
                    break;
                case ChequeTransferType.PrePayment:
                    paymentWay = PaymentWayEnum.PartialPayment;
                    break;
                case ChequeTransferType.OnlineOrder:
                    paymentWay = PaymentWayEnum.CreditRepayment;
                    break;
                case ChequeTransferType.OnlineOrderPrepayment:
                    paymentWay = PaymentWayEnum.CreditTransfer;
                    break;
                default:
                    break;
            }
            return paymentWay;
        }
        /// <summary>
        /// Сопоставление системы налогообложения Braratro на соответствующий код налогообложения из кастомного протокола
        /// </summary>
        internal TaxCodeEnum ConvertTaxationSystemToTaxCodeEnum(TaxationSystem iicoTaxationSystem)
        {
            // Unmatched values keep default(TaxCodeEnum). The callers in this file pass
            // GetValueOrDefault(), so a task with no taxation system gets the tax code mapped from
            // the TaxationSystem default value.
            var taxCodeEnum = default(TaxCodeEnum);

            switch (iicoTaxationSystem)
            {
                case TaxationSystem.Osn:
                    taxCodeEnum = TaxCodeEnum.BasicTax;
                    break;
                case TaxationSystem.UsnIncome:
                    taxCodeEnum = TaxCodeEnum.StTax;
                    break;
                case TaxationSystem.UsnIncomeOutcome:
                    taxCodeEnum = TaxCodeEnum.StWithExpensesTax;
                    break;
                case TaxationSystem.Envd:
                    taxCodeEnum = TaxCodeEnum.UtiiTax;
                    break;
                case TaxationSystem.Eshn:
                    taxCodeEnum = TaxCodeEnum.UatTax;
                    break;
                case TaxationSystem.Patent:
                    taxCodeEnum = TaxCodeEnum.PatentTax;
                    break;
            }
            return taxCodeEnum;
        }
        /// <summary>
        /// Получение цены для позиции из Braratro по формулам ККТ
        /// </summary>
        internal decimal GetOriginalCustomPrice(decimal braratroPrice, decimal braratroAmount)
        {
            // The unit price is cut down to two decimals and never rounded up. Price 10.00 for
            // amount 3 gives 3.3333, Math.Floor(333.33) is 333, so the result is 3.33. A negative
            // quotient floors away from zero (-3.3333 becomes -3.34), and amount 0 throws
            // DivideByZeroException.
            var customSum = Math.Floor(braratroPrice / braratroAmount * 100) / 100;
            // Rounding traces from this method and the next three appear only when DebugMode is
            // above 1.
            if (DebugMode > 1)
                PluginContext.Log.Warn($"GetOriginalCustomPrice :: {customSum}");
            return customSum;
        }
        /// <summary>
        /// Получение полной суммы для выбранной позиции по формулам ККТ
        /// </summary>
        internal decimal GetOriginalCustomPriceFull(decimal braratroPrice, decimal braratroAmount)
        {
            decimal _braratroOneItemPrice = GetOriginalCustomPrice(braratroPrice, braratroAmount);
            // The total is rebuilt from the floored unit price, so it can fall short of the
            // Braratro price: 3.33 × 3 = 9.99 instead of 10.00.
            decimal customSum = _braratroOneItemPrice * braratroAmount;

            // A fractional amount such as 0.375 leaves more than two decimals, and decimal
            // Math.Round rounds midpoints to even, so 1.125 becomes 1.12.
            decimal customSumRound = Math.Round(customSum * 100) / 100;

            if (DebugMode > 1)
                PluginContext.Log.Warn($"GetOriginalCustomPriceFull :: {customSum} after round {customSumRound}");

            return customSumRound;
        }
        /// <summary>
        /// Вычесление разницы между примененной формулой ККТ и округлением в Braratro
        /// </summary>
        internal decimal DetectDifferenceBetweenCustomAndBraratro(decimal braratroPrice, decimal braratroAmount)
        {
            // A negative value means the device-style total is below Braratro's. For 10.00 over 3
            // the result is 9.99 − 10.00 = −0.01, and it is zero when the price divides evenly.
            decimal porositive2 = GetOriginalCustomPriceFull(braratroPrice, braratroAmount) - braratroPrice;

            if (DebugMode > 1)
                PluginContext.Log.Warn($"DetectDifferenceBetweenCustomAndBraratro :: {porositive2}");
            return porositive2;
        }
        /// <summary>
        /// Получение разницы до полной суммы, для исправления округления в последней (или в кратном кол-ве позиции - когда указано 2 - будет исправлять суммы на каждой второй позиции и тд) позиции. 
        /// </summary>
        internal decimal GetPriceToLastItem(decimal braratroPrice, decimal braratroAmount)
        {
            // Prices the final unit so that the units add up to the Braratro price: 10.00 − (3 −
            // 1) × 3.33 = 3.34, and 3.33 + 3.33 + 3.34 = 10.00. With an amount below 1 the factor
            // (amount − 1) is negative, so the result exceeds the price.
            decimal customCustomLastItemPrice = braratroPrice - (braratroAmount - 1) * GetOriginalCustomPrice(braratroPrice, braratroAmount);
            decimal customSumRound = Math.Round(customCustomLastItemPrice * 100) / 100;
            if (DebugMode > 1)
                PluginContext.Log.Warn($"GetPriceToLastItem :: {customCustomLastItemPrice} after round {customSumRound}");
            return customSumRound;
        }

        internal void PrepaymentModifier(ChequeTask chequeTask)
        {
            // The two flags are passed to SubtotalModifier by position. Either increase sets
            // increasePercent, and either percent sets discountPercent.
            bool increasePercent = false;
            bool discountPercent = false;
            long sum = 0;
            bool hasDiscount = false;

            // Only the first positive value is used, checked in the order DiscountSum,
            // DiscountPercent, IncreaseSum, IncreasePercent. A task with DiscountSum 50 and
            // IncreasePercent 10 sends only the 50. Each value is multiplied by 100 and truncated
            // to long, so 12.345 becomes 1234 and 10 percent becomes 1000.
            if (chequeTask.DiscountSum != null && chequeTask.DiscountSum.Value > 0)
            {
                hasDiscount = true;
                sum = (long)(chequeTask.DiscountSum.Value * 100);
            }
            else if (chequeTask.DiscountPercent != null && chequeTask.DiscountPercent.Value > 0)
            {
                hasDiscount = true;
                discountPercent = true;
                sum = (long)(chequeTask.DiscountPercent.Value * 100);
            }
            else if (chequeTask.IncreaseSum != null && chequeTask.IncreaseSum.Value > 0)
            {
                hasDiscount = true;
                increasePercent = true;
                sum = (long)(chequeTask.IncreaseSum.Value * 100);
            }
            else if (chequeTask.IncreasePercent != null && chequeTask.IncreasePercent.Value > 0)
            {
                hasDiscount = true;
                increasePercent = true;
                discountPercent = true;
                sum = (long)(chequeTask.IncreasePercent.Value * 100);
            }

            // When no value is positive, nothing is sent to the device. The third SubtotalModifier
            // argument is always false and the text is always empty.
            if (hasDiscount)
            {
                APISubtotalModifierResponse apiSubtotalModifierResponse =
                    printerCustomAPI.SubtotalModifier(this.PasswordAdmin, increasePercent, discountPercent, false, sum, "");
                if (apiSubtotalModifierResponse.ErrorCode.Equals(0))
                {
                    PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: На чек есть общая скидка/наценка Наценка. : {increasePercent}, Процент : {discountPercent}, Сумма : {sum}");
                    return; // Модификатор добавлен, ничего далее не делаем
                }
                else
                {
                    // A nonzero ErrorCode is raised as a CustomException built from the device
                    // response.
                    throw new CustomException(apiSubtotalModifierResponse);
                }
            }
        }

        /// <summary>
        /// FiscalOperationPayment and FiscalOperationSale make the same device calls and differ
        /// only in their log text. FiscalOperationRefund and FiscalOperationSaleReturn likewise
        /// both open a SaleReturn receipt.
        /// </summary>
        private CashRegisterResult FiscalOperationPayment(ChequeTask chequeTask)
        {
            PluginContext.Log.Info(
                $"{MethodBase.GetCurrentMethod().Name} (ОПЛАТА) : Открываем чек № {chequeTask.BillNumber}, Стол № {chequeTask.TableNumber}");
            // The cheque has to be open on the device, with its receipt type and tax code, before
            // AddItemsToCheque adds positions to it. The third argument is true when the task is
            // not marked as electronic-only.
            OpenFiscalChequeCommand(ReceiptTypeEnum.Sale, ConvertTaxationSystemToTaxCodeEnum(chequeTask.TaxationSystem.GetValueOrDefault()), chequeTask.IsOfdElectronicChequeOnly == false, IgnorePaper); //Открытие чека
            return AddItemsToCheque(chequeTask, ReceiptItemTypeEnum.Sale, EnumFiscalTypes.Sale);
        }

        private CashRegisterResult FiscalOperationPurchase(ChequeTask chequeTask)
        {
            PluginContext.Log.Info(
                $"{MethodBase.GetCurrentMethod().Name} (ОПЛАТА) : Открываем чек № {chequeTask.BillNumber}, Стол № {chequeTask.TableNumber}");
            // Same sequence as a sale, but the receipt type and both item type arguments are
            // Purchase.
            OpenFiscalChequeCommand(ReceiptTypeEnum.Purchase, ConvertTaxationSystemToTaxCodeEnum(chequeTask.TaxationSystem.GetValueOrDefault()), chequeTask.IsOfdElectronicChequeOnly == false, IgnorePaper); //Открытие чека
            return AddItemsToCheque(chequeTask, ReceiptItemTypeEnum.Purchase, EnumFiscalTypes.Purchase);
        }

        private CashRegisterResult FiscalOperationPurchaseReturn(ChequeTask chequeTask)
        {
            PluginContext.Log.Info(
                $"{MethodBase.GetCurrentMethod().Name} (ОПЛАТА) : Открываем чек № {chequeTask.BillNumber}, Стол № {chequeTask.TableNumber}");
            // The PurchaseReturn receipt type is used consistently for opening the cheque and for
            // its items.
            OpenFiscalChequeCommand(ReceiptTypeEnum.PurchaseReturn, ConvertTaxationSystemToTaxCodeEnum(chequeTask.TaxationSystem.GetValueOrDefault()), chequeTask.IsOfdElectronicChequeOnly == false, IgnorePaper); //Открытие чека
            return AddItemsToCheque(chequeTask, ReceiptItemTypeEnum.PurchaseReturn, EnumFiscalTypes.PurchaseReturn);
        }

        private CashRegisterResult FiscalOperationRefund(ChequeTask chequeTask)
        {
            PluginContext.Log.Info(
                $"{MethodBase.GetCurrentMethod().Name} (ВОЗВРАТ) : Открываем чек № {chequeTask.BillNumber}, Стол № {chequeTask.TableNumber}");
            OpenFiscalChequeCommand(ReceiptTypeEnum.SaleReturn, ConvertTaxationSystemToTaxCodeEnum(chequeTask.TaxationSystem.GetValueOrDefault()), chequeTask.IsOfdElectronicChequeOnly == false, IgnorePaper); //Открытие чека
            return AddItemsToCheque(chequeTask, ReceiptItemTypeEnum.SaleReturn, EnumFiscalTypes.SaleReturn);
        }

        private CashRegisterResult FiscalOperationSale(ChequeTask chequeTask)
        {
            PluginContext.Log.Info(
                $"{MethodBase.GetCurrentMethod().Name} (ОПЛАТА) : Открываем чек № {chequeTask.BillNumber}, Стол № {chequeTask.TableNumber}");
            OpenFiscalChequeCommand(ReceiptTypeEnum.Sale, ConvertTaxationSystemToTaxCodeEnum(chequeTask.TaxationSystem.GetValueOrDefault()), chequeTask.IsOfdElectronicChequeOnly == false, IgnorePaper); //Открытие чека
            return AddItemsToCheque(chequeTask, ReceiptItemTypeEnum.Sale, EnumFiscalTypes.Sale);
        }

        private CashRegisterResult FiscalOperationSaleReturn(ChequeTask chequeTask)
        {
            PluginContext.Log.Info(
                $"{MethodBase.GetCurrentMethod().Name} (ОТМЕНА) : Открываем чек № {chequeTask.BillNumber}, Стол № {chequeTask.TableNumber}");
            OpenFiscalChequeCommand(ReceiptTypeEnum.SaleReturn, ConvertTaxationSystemToTaxCodeEnum(chequeTask.TaxationSystem.GetValueOrDefault()), chequeTask.IsOfdElectronicChequeOnly == false, IgnorePaper); //Открытие чека
            return AddItemsToCheque(chequeTask, ReceiptItemTypeEnum.SaleReturn, EnumFiscalTypes.SaleReturn);
        }
        /// <summary>
        /// Метод для приведения обех сумм к одному глобальному числу.
        ///  recItem - запись которую выводим в команде.
        /// </summary>
        /// <param name="printRecItemClass"></param>
        /// <param name="braratroResultSum"></param>
        /// <param name="count"></param>
        /// <exception cref="CustomException"></exception>
        public void AddChargeOrDiscount(PrintRecItemClass printRecItemClass, decimal braratroResultSum, int count = 0)
        {
            // count starts at 0 and grows by one for each retry, so calls with count 0 through 5
            // run (six passes) and the seventh throws before anything is sent to the device.
            if (count > 5)
            {
                throw new CustomException($"We have a 5 attempt(s) to correlation Custom and Braratro sum, but unsucessful. Please refund this order and recreate again.");
            }

            PluginContext.Log.Warn($"Attempt to patch item {printRecItemClass.text} with quantity {printRecItemClass.quantity} and amount {printRecItemClass.amount}");


            // The copy is taken before the reversal; it is written back after it, and the retry
            // works from the same item data.
            PrintRecItemClass newPrintRecItemClass = printRecItemClass.ShallowCopy();

            // The reversal uses the same quantity, amount, department number and text as the
            // printed entry, which the device uses to match the line. A nonzero ErrorCode throws
            // CustomException.
            APIEntryReverseResponse resultEntryRev =
            printerCustomAPI.EntryReverse(this.PasswordAdmin, printRecItemClass.quantity, printRecItemClass.amount, printRecItemClass.deptNumber, printRecItemClass.text);
            if (!resultEntryRev.ErrorCode.Equals(0))
            {
                throw new CustomException(resultEntryRev);
            }

            // These step traces appear only when DebugMode is above 2.
            if(DebugMode > 2)
                PluginContext.Log.Warn($"Deltete item {printRecItemClass.text} with quantity {printRecItemClass.quantity} and amount {printRecItemClass.amount} .");

            if(DebugMode > 2)
            PluginContext.Log.Warn($"Write item {newPrintRecItemClass.text} with quantity {newPrintRecItemClass.quantity} and new  amount {newPrintRecItemClass.amount}");
            // The copy carries the values printRecItemClass had when it was copied, so the line is
            // printed again with the same data.
            PrintRecItemCommand(newPrintRecItemClass);

            // A positive value means the device subtotal is above the Braratro sum in hundredths.
            // If the subtotal query itself fails, CheckSubTotalLong cancels the cheque and throws,
            // which also ends the retries.
            long resultPriceInt = CheckSubTotalLong(braratroResultSum);

            if(DebugMode > 2)
            PluginContext.Log.Warn($"Check that subtotal and braratro Result sum is equals and all ok.");

            // Any nonzero difference, of either sign, starts another reversal and reprint of the
            // same copy. Zero ends the recursion.
            if (resultPriceInt != 0)
            {
                count += 1;

                AddChargeOrDiscount(newPrintRecItemClass, braratroResultSum, count);
            }
        }
        public APICheckMKResponse CheckMKCommand(
            string operatorPassword,
            bool hasCodeOfGoods1,
            CodeOfGoodsEnum goodsType,
            bool subdividedKMGoods_tag1291,
            long quantity,
            int KMCodeType_tag2100,
            int KMCodeLength,
            string KMCode_tag2000,
            int CodeField91Position,
            int CodeField92Position,
            int CodeType_tag13XX,
            bool withoutOISM,
            bool hasMKID_tag2101,
            string MKID_tag2101,
            bool hasPlaningStatus_tag2003,
            int PlaningStatus_tag2003,
            long Numerator_tag1293,
            long Denominator_tag1294,
            int CodeMeasureType_tag2108,
            bool hasCodeOfGoods2,
            int CodeOfGoods2Length,
            string CodeOfGoods2,
            int CodeOfGoods2Type_tag13XX,
            bool hasCodeOfGoods3,
            int CodeOfGoods3Length,
            string CodeOfGoods3,
            int CodeOfGoods3Type_tag13XX)
        {
            // Every argument goes to CheckMK unchanged and in the same order. Because the response
            // is returned for both 0 and 2083, callers must read ErrorCode to tell the two apart.
            // Any other code throws CustomException.
            var result = printerCustomAPI.CheckMK(operatorPassword,
            hasCodeOfGoods1,
            goodsType,
            subdividedKMGoods_tag1291,
            quantity,
            KMCodeType_tag2100,
            KMCodeLength,
            KMCode_tag2000,
            CodeField91Position,
            CodeField92Position,
            CodeType_tag13XX,
            withoutOISM,
            hasMKID_tag2101,
            MKID_tag2101,
            hasPlaningStatus_tag2003,
            PlaningStatus_tag2003,
            Numerator_tag1293,
            Denominator_tag1294,
            CodeMeasureType_tag2108,
            hasCodeOfGoods2,
            CodeOfGoods2Length,
            CodeOfGoods2,
            CodeOfGoods2Type_tag13XX,
            hasCodeOfGoods3,
            CodeOfGoods3Length,
            CodeOfGoods3,
            CodeOfGoods3Type_tag13XX);

            if (result.ErrorCode.Equals(0) || result.ErrorCode.Equals(2083)) // 2083 Код требует перемаркировки
            {
                return result;
            }

            throw new CustomException(result);
        }

        public long CheckSubTotalLong(decimal braratroSum)
        {
            // The cast truncates toward zero, so 123.456 becomes 12345 and 0.009 becomes 0.
            // SubtotalAmount is compared in the same hundredths.
            long lastSum = (long)(100 * braratroSum);

            PluginContext.Log.Info($"Checking difference between Custom (subtotal) and braratro (ResultSum)");

            var resultCheckSubtotal = printerCustomAPI.CheckSubtotal(this.PasswordAdmin, false);
            if (resultCheckSubtotal.ErrorCode.Equals(0))
            {
                // SubtotalAmount 999 against lastSum 1000 returns −1. The sign is what
                // AddChargeOrDiscount tests.
                long diff = resultCheckSubtotal.SubtotalAmount - lastSum;
                PluginContext.Log.Info($"Difference between Custom (subtotal {resultCheckSubtotal.SubtotalAmount}) and braratro (ResultSum = {lastSum} ) found at {resultCheckSubtotal.SubtotalAmount - lastSum}.");
                return diff;
            }
            else
            {
                // The open cheque is cancelled before the throw, so a failed subtotal query ends
                // the whole cheque rather than leaving it half built.
                ChequeCancelationCommand(true, nameof(CheckSubTotalLong));
                throw new CustomException(resultCheckSubtotal);
            }
        }



        /// <summary>
        /// Команда отмены чека
        /// </summary>
        /// <param name="woError"></param>
        /// <param name="methodName"></param>
        /// <returns>true / false</returns>
        /// <exception cref="CustomException"></exception>
        public bool ChequeCancelationCommand(bool woError = true, [CallerMemberName] string methodName = "")
        {
            // When methodName is omitted, the compiler fills it with the caller's member name. It
            // appears only in the debug log lines.
            var cancelResult = printerCustomAPI.CheckCancellation(this.PasswordAdmin);
            if (cancelResult.ErrorCode.Equals(0))
            {
                if (DebugMode > 3)
                {
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Закрыт открытый ранее чек из метода " + methodName + ".");
                }
                return true;
            }

            // Error 3501 means the cancellation was refused because marking codes are pending. The
            // codes are reset and the cancellation is sent again.
            if (cancelResult.ErrorCode.Equals(3501))
            {
                // Есть коды маркировки, их нужно сбросить
                ConfirmMKCodeCommand(this.PasswordAdmin, MCConfirmationEnum.Reset); // MC_CONFIRMATION_RESET
                // The return value comes from the repeated cancellation made after the reset.
                return ChequeCancelationCommand(woError, methodName);
            }

            // Other errors are logged only when DebugMode is above 3, and they are reported by
            // returning false rather than throwing. The callers in this file ignore the result and
            // throw their own exception afterwards.
            if (DebugMode > 3)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} "
                                        + $":: {cancelResult.ErrorCode} {cancelResult.ErrorDescription} из метода {methodName}.");
            }

            return false;
        }


        internal CashRegisterResult CloseFiscalChequeCommand(CloseChequeDataRequest closeData)
        {
            PluginContext.Log.Debug(closeData, 2, nameof(CloseFiscalChequeCommand));
            // The fixed false, "", "" arguments are sent on every close. All other values come
            // straight from closeData.
            var closeResult = printerCustomAPI.CheckClosing(this.PasswordAdmin,
                closeData.CashAmount,
                closeData.SubTotalRounding,
                closeData.CardAmount,
                closeData.AdvanceAmount,
                closeData.CreditAmount,
                closeData.CountRepAmount,
                closeData.RoundingEnum,
                closeData.AdditionalPropertyOfChequeFlag,
                closeData.AdditionalPropertyOfChequeText,
                closeData.RecieverFlag,
                closeData.RecieverText,
                closeData.RecieverINNFlag,
                closeData.RecieverINNText,
                false,
                "",
                "",
                closeData.HasAddresOfPayment,
                closeData.AddresOfPayment,
                closeData.HasPlaceOfPayment,
                closeData.PlaceOfPayment);

            // ChangeAmount is the change the device reports. Zero or more means the payments
            // passed in closeData cover the cheque total.
            if (closeResult.ErrorCode.Equals(0) && closeResult.ChangeAmount >= 0)
            {
                int check;
                GetFiscalChequeStatus(out check);

                // The result is built only after the device has closed the cheque and its status
                // has been read.
                var result = this.GetCashRegisterResult();
                if (closeData.AdvanceAmount > 0 || closeData.CreditAmount > 0 || closeData.CountRepAmount > 0)
                {
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Фискальный чек закрыт");
                }

                result.Success = true;
                result.Message = "Чек распечатан.";
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Фискальный чек закрыт");
                PluginContext.Log.Debug(result, 2, nameof(CloseFiscalChequeCommand));
                return result;
            }

            // Negative change means the payments fell short. ChangeAmount −1550 produces a message
            // asking for 15.50, and the cheque is cancelled before the throw.
            if (closeResult.ErrorCode.Equals(0) && closeResult.ChangeAmount < 0)
            {
                PluginContext.Log.Warn($"Check closing error. The amount on the check exceeds the amount paid. Payment required: {Math.Abs(closeResult.ChangeAmount)}");
                ChequeCancelationCommand(true, nameof(CloseFiscalChequeCommand));
                // ChangeAmount is in kopecks; the message shows rubles with the kopecks.
                throw new CustomException($"Сумма фискального чека больше чем оплаченная сумма. \n\rНеобходимо внести: {Math.Abs(closeResult.ChangeAmount/100m)} руб.");
            }
            // Any nonzero ErrorCode also cancels the cheque and then throws CustomException from
            // the response. The cancel result is not checked, so the exception is raised whether
            // or not the cancellation succeeded.
            ChequeCancelationCommand(true, nameof(CloseFiscalChequeCommand));
            throw new CustomException(closeResult);
        }
    }
}
