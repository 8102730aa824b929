/*
 * Sends fiscal commands to a cash register through printerCustomAPI: closing a cheque, confirming
 * a marking code, and printing a whole correction document. CorrectionCommand is the main path. It
 * checks that the shift is open and clears any document left open on the device. It then opens a
 * correction document and prints each sale with a receipt item type, a tax index from the app
 * config and optional marking data. Finally it closes the document through
 * CloseFiscalChequeCommand, or through CloseFiscalChequeCommand2 when the total needs kopeck
 * rounding. Money goes to the device as whole kopecks and quantities as thousandths. Device errors
 * end in CustomException or DeviceException, usually after the open cheque has been cancelled.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Globalization;

using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.PrinterCustom.Extensions;

using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Custom.Fiscal.RUSProtocolAPI.Enums;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    internal sealed partial class Connector : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Closes the open cheque with a single CheckClosing call, using closeData amounts that are
        /// already in kopecks. It succeeds only when ErrorCode is 0 and the change is not negative.
        /// Both failure paths cancel the cheque before throwing, so the device is not left with an
        /// open document. CorrectionCommand uses this method when it has to pass subtotal rounding
        /// with a kopeck sum.
        /// </summary>
        internal CashRegisterResult CloseFiscalChequeCommand2(CloseChequeDataRequest closeData)
        {
            PluginContext.Log.Debug(closeData, 2);
            long cashAmount = closeData.CashAmount;
            bool subTotalRounding = closeData.SubTotalRounding;
            long cardAmount = closeData.CardAmount;
            long advanceAmount = closeData.AdvanceAmount;
            long creditAmount = closeData.CreditAmount;
            long countRepAmount = closeData.CountRepAmount;
            RoundingEnum roundingEnum = closeData.RoundingEnum;
            // Every argument after the admin password comes from closeData, except the fixed
            // literals false, "", "" in the middle and true, false, "" at the end.
            APICheckClosingResponse result = this.printerCustomAPI.CheckClosing(this.PasswordAdmin, cashAmount, subTotalRounding, cardAmount, advanceAmount, creditAmount, countRepAmount, roundingEnum, closeData.KopecsRounding, closeData.KopecsRoundingSum, closeData.AdditionalPropertyOfChequeFlag, closeData.AdditionalPropertyOfChequeText, closeData.RecieverFlag, closeData.RecieverText, closeData.RecieverINNFlag, closeData.RecieverINNText, false, "", "", closeData.HasAddresOfPayment, closeData.AddresOfPayment, closeData.HasPlaceOfPayment, closeData.PlaceOfPayment, true, false, "");
            if (result.ErrorCode == 0 && result.ChangeAmount >= 0L)
            {
                int ffdStatus = 0;
                GetFiscalChequeStatus(out ffdStatus);
                // The result comes from GetCashRegisterResult and is then marked successful here.
                // The caller gets the status data it carries, plus Success and Message.
                CashRegisterResult cashRegisterResult = GetCashRegisterResult();
                if (closeData.AdvanceAmount > 0L || closeData.CreditAmount > 0L || closeData.CountRepAmount > 0L)
                {
                    PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Фискальный чек закрыт");
                }
                cashRegisterResult.Success = true;
                cashRegisterResult.Message = "Чек распечатан.";
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Фискальный чек закрыт");
                PluginContext.Log.Debug(cashRegisterResult, 2);
                return cashRegisterResult;
            }
            // No device error but a negative change means the payments add up to less than the
            // cheque total. The cheque is cancelled rather than left open, and the shortfall is
            // reported to the user.
            if (result.ErrorCode == 0 && result.ChangeAmount < 0L)
            {
                PluginContext.Log.Warn(string.Format("Check closing error. The amount on the check exceeds the amount paid. Payment required: {0}", Math.Abs(result.ChangeAmount)));
                ChequeCancelationCommand(woError: true, "CloseFiscalChequeCommand2");
                // ChangeAmount is in kopecks; the message shows rubles with the kopecks: -15050
                // is shown as 150.5.
                throw new CustomException(string.Format("Сумма фискального чека больше чем оплаченная сумма. \n\rНеобходимо внести: {0} руб.", Math.Abs(result.ChangeAmount / 100m)), "CloseFiscalChequeCommand2", "F:\\BuildAgent\\work\\4348d048327dc4e2\\Brarovo.Front.Api.CustomPlugin\\Custom\\Methods\\CustomCommands\\FiscalCommands\\CloseFiscalChequeCommand.cs", 155);
            }
            // Any nonzero ErrorCode lands here. The cheque is cancelled with woError set before
            // the device response is wrapped in the exception.
            ChequeCancelationCommand(woError: true, "CloseFiscalChequeCommand2");
            throw new CustomException(result, writeLog: true, "CloseFiscalChequeCommand2", "F:\\BuildAgent\\work\\4348d048327dc4e2\\Brarovo.Front.Api.CustomPlugin\\Custom\\Methods\\CustomCommands\\FiscalCommands\\CloseFiscalChequeCommand.cs", 162);
        }

        /// <summary>
        /// Asks the device to confirm a marking code with the given operator password. It returns
        /// true only on ErrorCode 0 and otherwise logs and throws, so a caller never gets false
        /// back.
        /// </summary>
        public bool ConfirmMKCodeCommand(string operatorPassword, MCConfirmationEnum mCConfirmationEnum)
        {
            APIBaseResponse aPIBaseResponse = this.printerCustomAPI.MCConfirmationForMC(operatorPassword, mCConfirmationEnum);
            if (aPIBaseResponse.ErrorCode.Equals(0))
            {
                PluginContext.Log.Info("MK Code Confirm");
                return true;
            }
            PluginContext.Log.Info("MK Code Confirm Error!");
            throw new CustomException(aPIBaseResponse, writeLog: true, "ConfirmMKCodeCommand", "F:\\BuildAgent\\work\\4348d048327dc4e2\\Brarovo.Front.Api.CustomPlugin\\Custom\\Methods\\CustomCommands\\FiscalCommands\\ConfirmMKCodeCommand.cs", 27);
        }
        /// <summary>
        /// Prints an FFD 1.1 correction document in four stages: shift check, clearing of any open
        /// document, item printing, and closing with payments. If a document is already open, it is
        /// cancelled or closed and the method calls itself again from the start. Any item whose tax
        /// settings can't be matched cancels the whole document.
        /// </summary>
        public CashRegisterResult CorrectionCommand(Ffd11CorrectionTask correctionTask)
        {
            // Scales used for items: quantity in thousandths and price in kopecks. For example,
            // Amount 1.5 becomes 1500 and Price 99.99 becomes 9999; the casts truncate any further
            // digits.
            int quantityMultiplier = 1000;
            int priceMultiplier = 100;
            // Only status 1 lets the correction go ahead. Status 0 and every other value fall
            // through to the notification at the end of the method.
            int shiftStatus = GetPrinterStatusBeforeOpeningOrClosingShift(correctionTask.CashierName, "", false);
            if (shiftStatus.Equals(1))
            {
                int ffdStatus = 0;
                // A true result means a document is already open on the device; that case is
                // handled after this block by clearing it and retrying.
                if (!GetFiscalChequeStatus(out ffdStatus))
                {
                    PluginContext.Log.Debug(correctionTask, 2);
                    CorrectionTypeEnum correctionReasonToCorrectionTypeEnum = ConvertCorrectionReasonToCorrectionTypeEnum(correctionTask.CorrectionReason);
                    FfdDocumentType? documentType = correctionTask.DocumentType;
                    // The correction receipt type sets the kind of document sent to
                    // OpenCorrectionDocument. It is also the first guess for each item's receipt
                    // item type.
                    CorrectionReceiptTypeEnum correctionDocumentCorrectionReceiptType = ConvertCorrectionDocumentCorrectionReceiptType((int?)documentType);
                    documentType = correctionTask.DocumentType;
                    ConvertCorrectionDocumentString((int?)documentType);
                    TaxationSystem? taxationSystem = correctionTask.TaxationSystem;
                    // A null TaxationSystem is passed on as the enum's default value.
                    TaxCodeEnum taxCode = ConvertTaxationSystemToTaxCodeEnum(taxationSystem.GetValueOrDefault());
                    DateTime date = Convert.ToDateTime(correctionTask.DocumentDate);
                    // DocumentNumber is passed twice, once after the correction type and once
                    // after the date. Items are printed only if the device accepts the opening.
                    APIBaseResponse aPIBaseResponse = this.printerCustomAPI.OpenCorrectionDocument(PasswordAdmin, true, true, correctionDocumentCorrectionReceiptType, taxCode, correctionReasonToCorrectionTypeEnum, correctionTask.DocumentNumber, date, correctionTask.DocumentNumber);
                    if (aPIBaseResponse.ErrorCode.Equals(0))
                    {
                        if (correctionTask.Sales.Count > 0)
                        {
                            foreach (ChequeSale sale in correctionTask.Sales)
                            {
                                // These defaults describe an item with no linked surcharge or
                                // discount.
                                bool isLinked = false;
                                int linkedType = 0;
                                int increaseTaxIndex = 0;
                                long amountCheckDiscount = 0L;
                                // A positive surcharge takes precedence over a discount, and only
                                // one of them is sent. linkedType 1 marks a surcharge and 0 a
                                // discount. The amount goes in kopecks, so IncreaseSum 12.345
                                // becomes 1234.
                                if (sale.IncreaseSum.HasValue && sale.IncreaseSum.Value > 0m)
                                {
                                    isLinked = true;
                                    linkedType = 1;
                                    increaseTaxIndex = 0;
                                    amountCheckDiscount = (long)(sale.IncreaseSum.Value * 100m);
                                }
                                else if (sale.DiscountSum.HasValue && sale.DiscountSum.Value > 0m)
                                {
                                    isLinked = true;
                                    linkedType = 0;
                                    increaseTaxIndex = 0;
                                    amountCheckDiscount = (long)(sale.DiscountSum.Value * 100m);
                                }
                                // First guess from the correction receipt type. Receipt types
                                // other than the three tested here keep Sale.
                                ReceiptItemTypeEnum receiptItemType = ReceiptItemTypeEnum.Sale;
                                if (correctionDocumentCorrectionReceiptType.Equals(CorrectionReceiptTypeEnum.Expense))
                                {
                                    receiptItemType = ReceiptItemTypeEnum.Expense;
                                }
                                else if (correctionDocumentCorrectionReceiptType.Equals(CorrectionReceiptTypeEnum.ExpenseIndependentCalculation))
                                {
                                    receiptItemType = ReceiptItemTypeEnum.ReturnExpense;
                                }
                                else if (correctionDocumentCorrectionReceiptType.Equals(CorrectionReceiptTypeEnum.IncomeIndependentCalculation))
                                {
                                    receiptItemType = ReceiptItemTypeEnum.ReturnIncome;
                                }
                                // A set DocumentType replaces the guess for the four values
                                // listed, and any other value keeps the guess from above. When
                                // DocumentType is null, the IsRefund and IsBuy flags decide
                                // instead. Their four combinations cover every case, so the guess
                                // is always replaced.
                                documentType = correctionTask.DocumentType;
                                if (documentType.HasValue)
                                {
                                    if (documentType.Value == FfdDocumentType.Sale)
                                    {
                                        receiptItemType = ReceiptItemTypeEnum.Sale;
                                    }
                                    else if (documentType.Value == FfdDocumentType.Income)
                                    {
                                        receiptItemType = ReceiptItemTypeEnum.ReturnExpense;
                                    }
                                    else if (documentType.Value == FfdDocumentType.ExpenseFree)
                                    {
                                        receiptItemType = ReceiptItemTypeEnum.Expense;
                                    }
                                    else if (documentType.Value == FfdDocumentType.IncomingFreeExpense)
                                    {
                                        receiptItemType = ReceiptItemTypeEnum.ReturnIncome;
                                    }
                                }
                                else
                                {
                                    // Neither flag gives Sale, refund only gives ReturnExpense,
                                    // buy only gives Expense, and both give ReturnIncome.
                                    if (!correctionTask.IsRefund && !correctionTask.IsBuy)
                                    {
                                        receiptItemType = ReceiptItemTypeEnum.Sale;
                                    }
                                    if (correctionTask.IsRefund && !correctionTask.IsBuy)
                                    {
                                        receiptItemType = ReceiptItemTypeEnum.ReturnExpense;
                                    }
                                    if (!correctionTask.IsRefund && correctionTask.IsBuy)
                                    {
                                        receiptItemType = ReceiptItemTypeEnum.Expense;
                                    }
                                    if (correctionTask.IsRefund && correctionTask.IsBuy)
                                    {
                                        receiptItemType = ReceiptItemTypeEnum.ReturnIncome;
                                    }
                                }
                                // Extra tracing appears only at higher DebugMode levels: above 3
                                // for the type mapping and tax lookup, above 1 for the tax
                                // attributes.
                                if (DebugMode > 3)
                                {
                                    PluginContext.Log.Info($"{correctionDocumentCorrectionReceiptType} = {receiptItemType}");
                                }
                                if (DebugMode > 1)
                                {
                                    PluginContext.Log.Info($"vatData.TaxId not found ({sale.IsTaxable}, {sale.Vat}, {sale.IsCalculated})...");
                                }
                                // Takes the first configured tax entry whose taxable flag, percent
                                // and calculated flag all equal the sale's. If nothing matches,
                                // FirstOrDefault gives null.
                                FiscalRegisterTaxItem fiscalRegisterTaxItem = AppConfig.Data.FiscalRegisterTaxes.FiscalRegisterTaxesList.Where((FiscalRegisterTaxItem cfr) => cfr.IsTaxable.Equals(sale.IsTaxable) && cfr.TaxPercent.Equals(sale.Vat) && cfr.IsCalculated.Equals(sale.IsCalculated)).FirstOrDefault();
                                int taxId;
                                if (fiscalRegisterTaxItem != null)
                                {
                                    if (DebugMode > 3)
                                    {
                                        PluginContext.Log.Info("fiscalRegisterTaxItem found...");
                                    }
                                    // TaxId is stored as text. If it doesn't parse as an integer,
                                    // the sentinel -10 is used, and the item is then rejected
                                    // below.
                                    if (!int.TryParse(fiscalRegisterTaxItem.TaxId, out taxId))
                                    {
                                        if (DebugMode > 3)
                                        {
                                            PluginContext.Log.Info("but not parsed. taxid= 4");
                                        }
                                        taxId = -10;
                                    }
                                    else if (DebugMode > 3)
                                    {
                                        PluginContext.Log.Info($"and parsed. taxid = {taxId}");
                                    }
                                }
                                else
                                {
                                    if (DebugMode > 3)
                                    {
                                        PluginContext.Log.Info("but not parsed. taxid = 4");
                                    }
                                    // With no matching config entry, only an untaxed item (not
                                    // taxable, zero VAT, not calculated) falls back to tax index
                                    // 4. Any tax attribute set on the item gives -10 and the item
                                    // is rejected.
                                    taxId = 4;
                                    if (sale.IsTaxable || sale.Vat != 0m || sale.IsCalculated)
                                    {
                                        taxId = -10;
                                    }
                                }
                                // The item is rejected before anything is printed for it, and the
                                // correction document opened above is cancelled.
                                if (taxId.Equals(-10))
                                {
                                    ChequeCancelationCommand(woError: true, "CorrectionCommand");
                                    throw new DeviceException(-1000, "Ошибка при добавлении позиции в чек. Проверьте настройки налоговых категорий товара, систему налогообложения, версию ФФД");
                                }
                                // Starts as an empty instance; it is filled only when the marking
                                // code is split at "###".
                                GetMarkingDataExtension.MKData mKData = new GetMarkingDataExtension.MKData();
                                // The marked-goods path runs only when the sale carries FFD 1.2
                                // data with a marking code.
                                if (sale.Ffd12?.MarkingCode != null)
                                {
                                    string tag2000 = "";
                                    string tag2108 = "";
                                    string tag1023 = "";
                                    string tag1262 = "";
                                    string tag1263 = "";
                                    string tag1264 = "";
                                    string tag1265 = "";
                                    // A code with "###" in it is split by GetMarkingData into tag
                                    // values. Otherwise the whole string becomes tag 2000 and the
                                    // other tags stay empty, so the unit, quantity and date
                                    // overrides below don't apply.
                                    if (sale.Ffd12.MarkingCode.Contains("###"))
                                    {
                                        mKData = GetMarkingDataExtension.GetMarkingData(sale.Ffd12.MarkingCode);
                                        tag2000 = mKData.tag2000;
                                        PluginContext.Log.InfoFormat("Tag 2000: [" + tag2000 + "]");
                                        tag2108 = mKData.tag2108;
                                        PluginContext.Log.InfoFormat("Tag 2108: [" + tag2108 + "]");
                                        tag1023 = mKData.tag1023;
                                        PluginContext.Log.InfoFormat("Tag 1023: [" + tag1023 + "]");
                                        tag1262 = mKData.tag1262;
                                        PluginContext.Log.InfoFormat("Tag 1262: [" + tag1262 + "]");
                                        tag1263 = mKData.tag1263;
                                        PluginContext.Log.InfoFormat("Tag 1253: [" + tag1263 + "]");
                                        tag1264 = mKData.tag1264;
                                        PluginContext.Log.InfoFormat("Tag 1264: [" + tag1264 + "]");
                                        tag1265 = mKData.tag1265;
                                        PluginContext.Log.InfoFormat("Tag 1265: [" + tag1265 + "]");
                                    }
                                    else
                                    {
                                        tag2000 = sale.Ffd12.MarkingCode;
                                    }
                                    // A null IsFractionalAmount counts as false.
                                    bool isFractionalAmount = sale.Ffd12.IsFractionalAmount.GetValueOrDefault();
                                    long numerator = 1L;
                                    long denominator = 1L;
                                    int measureUnit = 0;
                                    long quantity = 0L;
                                    // Picks the fractional quantity, scaled by 100. Unit 0 with
                                    // neither part gives 100/100, and firmware below 50309 also
                                    // forces the fractional flag. Unit 0 with numerator 1 and
                                    // denominator 4 gives 100/400. A nonzero unit gives 100/100
                                    // and clears the flag. Unit 0 with only one of the two parts
                                    // keeps 1/1 unscaled and the flag as given.
                                    if (sale.Ffd12.Unit == 0 && !sale.Ffd12.AmountDenominator.HasValue && !sale.Ffd12.AmountNumerator.HasValue)
                                    {
                                        if (deviceFwNumber < 50309)
                                        {
                                            isFractionalAmount = true;
                                        }
                                        denominator *= 100;
                                        numerator *= 100;
                                    }
                                    else if (sale.Ffd12.Unit == 0 && sale.Ffd12.AmountDenominator.HasValue && sale.Ffd12.AmountNumerator.HasValue)
                                    {
                                        denominator = sale.Ffd12.AmountDenominator.Value * 100;
                                        numerator = sale.Ffd12.AmountNumerator.Value * 100;
                                    }
                                    else if (sale.Ffd12.Unit != 0)
                                    {
                                        isFractionalAmount = false;
                                        numerator *= 100;
                                        denominator *= 100;
                                    }
                                    measureUnit = sale.Ffd12.Unit;
                                    // Amount.Value throws if Amount is null. An amount of 2.5 is
                                    // sent as 2500.
                                    quantity = (long)(sale.Amount.Value * quantityMultiplier);
                                    if (!string.IsNullOrEmpty(tag2108))
                                    {
                                        // A tag 2108 value replaces the sale's unit. int.Parse
                                        // throws if the text is not an integer.
                                        measureUnit = int.Parse(tag2108);
                                    }
                                    // A tag 1023 value that parses with invariant culture replaces
                                    // the sale quantity, so "0.75" becomes 750 thousandths.
                                    if (double.TryParse(tag1023, NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedQuantity))
                                    {
                                        quantity = (long)(parsedQuantity * 1000.0);
                                    }
                                    // The item date defaults to now. A tag 1263 value must be in
                                    // dd.MM.yyyy form, or ParseExact throws.
                                    DateTime documentDate = DateTime.Now;
                                    if (!string.IsNullOrEmpty(tag1263))
                                    {
                                        documentDate = DateTime.ParseExact(tag1263, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                                    }
                                    // The code sent is tag 2000: the whole marking string, or
                                    // its tag 2000 when it is split at "###".
                                    PrintRecItemCommand(PasswordAdmin, receiptItemType, isLinked, true, false, false, false, PaymentWayEnum.FullPaymentAtTheTimeOfDelivery, PaymentSubjectEnum.GoodsInFull, "000", quantity, (long)(sale.Price.Value * priceMultiplier), 0L, taxId, linkedType, increaseTaxIndex, amountCheckDiscount, sale.Name, default(PaymentSubjectEnum).ToString(), CodeOfGoodsEnum.MarkedProductionFurs, "", "", "", false, 0, 0, 0L, true, isFractionalAmount, false, 255, tag2000.Length, tag2000, 255, 255, 255, true, measureUnit, numerator, denominator, "", documentDate, "", "", false, false);
                                }
                                else
                                {
                                    // Unmarked items use the same scaling, so Amount 3 and Price
                                    // 45.5 are sent as 3000 and 4550.
                                    long quantity = (long)(sale.Amount.Value * quantityMultiplier);
                                    long price = (long)(sale.Price.Value * priceMultiplier);
                                    // Unmarked items use a placeholder code "1" of length 1 and a
                                    // 1/1 fraction; without FFD 1.2 data the unit is 0.
                                    PrintRecItemCommand(PasswordAdmin, receiptItemType, isLinked, true, false, false, false, PaymentWayEnum.FullPaymentAtTheTimeOfDelivery, PaymentSubjectEnum.GoodsInFull, "000", quantity, price, 0L, taxId, linkedType, increaseTaxIndex, amountCheckDiscount, sale.Name, default(PaymentSubjectEnum).ToString(), CodeOfGoodsEnum.GoodItself, "", "", "", false, 0, 0, 0L, true, false, false, 255, 1, "1", 255, 255, 255, true, sale.Ffd12?.Unit ?? 0, 1L, 1L, "", DateTime.Now, "", "", false, false);
                                }
                            }
                        }
                        // Adds up every card payment; with no card payments the card sum stays
                        // zero.
                        decimal cardSum = default(decimal);
                        if (correctionTask.CardPayments.Count > 0)
                        {
                            cardSum = correctionTask.CardPayments.Sum((ChequePayment cc) => cc.Sum);
                        }
                        decimal resultSum = correctionTask.ResultSum;
                        // The device subtotal arrives in kopecks and is turned into rubles so it
                        // can be compared with ResultSum.
                        decimal subTotal = (decimal)GetTicketTotalStatus().SubTotal / 100m;
                        decimal difference = resultSum - subTotal;
                        bool subTotalRounding = false;
                        int kopecsRoundingSum = 0;
                        // When the totals differ in either direction, rounding is switched on and
                        // the kopeck part of ResultSum is passed. For example, ResultSum 150.37
                        // gives 37, and ResultSum 150.00 against a subtotal of 150.40 gives 0.
                        if (resultSum != subTotal)
                        {
                            if (difference > 0m)
                            {
                                subTotalRounding = true;
                                kopecsRoundingSum = (int)(Math.Round(resultSum % 1m, 2) * 100m);
                            }
                            else if (difference < 0m)
                            {
                                subTotalRounding = true;
                                kopecsRoundingSum = (int)(Math.Round(resultSum % 1m, 2) * 100m);
                            }
                            else
                            {
                                subTotalRounding = false;
                                kopecsRoundingSum = 0;
                            }
                        }
                        string customProperty = "";
                        // The additional cheque attribute is passed only when it is non-empty.
                        if (!string.IsNullOrEmpty(correctionTask.AdditionalChequeAttribute))
                        {
                            customProperty = correctionTask.AdditionalChequeAttribute;
                        }
                        CloseChequeDataRequest closeData;
                        // Matching totals close through CloseFiscalChequeCommand with rounding
                        // off. Payments are converted to truncated kopecks, so CashPayment 100.999
                        // becomes 10099.
                        if (!subTotalRounding)
                        {
                            long cashAmount = (long)(correctionTask.CashPayment * 100m);
                            long cardAmount = (long)(cardSum * 100m);
                            long advanceAmount = (long)(correctionTask.PrepaymentSum * 100m);
                            long creditAmount = (long)(correctionTask.CreditSum * 100m);
                            long countRepAmount = (long)(correctionTask.ConsiderationSum * 100m);
                            closeData = new CloseChequeDataRequest(cashAmount, cardAmount, advanceAmount, creditAmount, countRepAmount, customProperty, "", "", false, RoundingEnum.NoRounding, false, 0, false, "", true, correctionTask.SettlementAddress, correctionTask.SettlementPlace);
                            return CloseFiscalChequeCommand(closeData);
                        }
                        // Differing totals close through CloseFiscalChequeCommand2 with the
                        // rounding flag and kopeck sum set. That method cancels the cheque if the
                        // device rejects the close or the payments fall short.
                        long cashAmount2 = (long)(correctionTask.CashPayment * 100m);
                        long cardAmount2 = (long)(cardSum * 100m);
                        long advanceAmount2 = (long)(correctionTask.PrepaymentSum * 100m);
                        long creditAmount2 = (long)(correctionTask.CreditSum * 100m);
                        long countRepAmount2 = (long)(correctionTask.ConsiderationSum * 100m);
                        closeData = new CloseChequeDataRequest(cashAmount2, cardAmount2, advanceAmount2, creditAmount2, countRepAmount2, customProperty, "", "", false, RoundingEnum.NoRounding, subTotalRounding, kopecsRoundingSum, false, "", true, correctionTask.SettlementAddress, correctionTask.SettlementPlace);
                        return CloseFiscalChequeCommand2(closeData);
                    }
                    // The correction document could not be opened, so nothing has been printed yet
                    // and the device response is thrown as is.
                    throw new CustomException(aPIBaseResponse, writeLog: true, "CorrectionCommand", "F:\\BuildAgent\\work\\4348d048327dc4e2\\Brarovo.Front.Api.CustomPlugin\\Custom\\Methods\\CustomCommands\\FiscalCommands\\CorrectionCommand.cs", 546);
                }
                // A document was already open. Status 1 is treated as an open fiscal cheque and
                // cancelled; any other status is closed as a non-fiscal document.
                if (ffdStatus == 1)
                {
                    ChequeCancelationCommand(woError: true, "CorrectionCommand");
                }
                else
                {
                    CloseNonFiscalDocumentCommand(woError: true);
                }
                // With the device cleared, the whole method runs again from the shift check.
                return CorrectionCommand(correctionTask);
            }
            // Builds the message shown to the user: status 0 reads as a closed shift, and every
            // other non-1 status reads as a shift open longer than 24 hours. It is raised as a
            // notification, logged and thrown.
            string message = "Смена на принтере " + FriendlyName + " " + (shiftStatus.Equals(0) ? "закрыта" : "более 24 часов") + ". Операция не выполнена.";
            PluginContext.Operations.AddNotificationMessage(message, DeviceName);
            PluginContext.Log.Warn(message);
            throw new CustomException(message, "CorrectionCommand", "F:\\BuildAgent\\work\\4348d048327dc4e2\\Brarovo.Front.Api.CustomPlugin\\Custom\\Methods\\CustomCommands\\FiscalCommands\\CorrectionCommand.cs", 568);
        }
    }
}
