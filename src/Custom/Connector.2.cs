/*
 * Turns a cheque task into fiscal receipt lines on the printer and then closes the receipt, or
 * cancels it when the task has no sales. AddItemsToCheque first prints the table number and any
 * leading text. It then builds a PrintRecItemClass for each sale in the FFD 1.05 or FFD 1.2
 * layout, chosen from the default FFD version. Only after the whole list is built does it send
 * each item to the device, each followed by its optional non-fiscal line. When
 * DetectDifferenceBetweenCustomAndBraratro reports a nonzero difference for a whole-number
 * quantity, the last unit is split off at its own price. Payment totals, the buyer contact and a
 * rounding correction then go to one of two close commands; the correction comes from comparing
 * the task total with the device subtotal.
 */
using Custom.Fiscal.RUSProtocolAPI.Enums;
using Custom.Fiscal.RUSProtocolAPI.PrinterCodePages;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.PrinterCustom.Extensions;

namespace Brarovo.Front.Api.PrinterCustom.Custom
{
	internal sealed partial class Connector : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Returns the result of the close command, or null after cancelling the open cheque when
		/// the task has no sales; receiptItemTypeEnum becomes the item type of every line built
		/// here.
		/// </summary>
		internal CashRegisterResult AddItemsToCheque(ChequeTask chequeTask,
			ReceiptItemTypeEnum receiptItemTypeEnum,
			EnumFiscalTypes enumFiscalTypes)
		{
			// qty is the quantity of a split-off last unit; the device takes quantities in
			// thousandths, so 1 goes out as 1000.
			const Int32 qty = 1;
			// Amount1000 scales quantities to thousandths (2.5 becomes 2500) and Amount100 scales
			// money to hundredths (12.34 becomes 1234).
			const int Amount1000 = 1000;
			const int Amount100 = 100;

			// Контроль версии ФФД: выбранная необходимая версия
			string indexVersionFFD = FFDVersion.Values[0].Name;
			// The first version's name is the fallback; if several versions are marked default,
			// the last one in the list wins because the loop does not stop at the first match.
			for (int i = 0; i < FFDVersion.Values.Count; i++)
			{
				if (FFDVersion.Values[i].IsDefault)
				{
					indexVersionFFD = FFDVersion.Values[i].Name;
				}
			}

			bool printVat = true;

			//Номер стола
			PrintNonFiscalDataCommand(false, true, false, false, false, false, false, false, FontSizeEnum.Normal,
				chequeTask.TableNumberLocalized);
			// The table number and the text before the cheque are printed before the sales check,
			// so they still appear when the task has no sales and the cheque is cancelled at the
			// end.
			if (!string.IsNullOrWhiteSpace(chequeTask.TextBeforeCheque.Markup.ToString()))
				PrintNonFiscalData(chequeTask.TextBeforeCheque.Markup.ToString());

			// Only a task with at least one sale is itemised and closed; an empty Sales list falls
			// through to cancellation.
			if (chequeTask.Sales.Count > 0)
			{

				// Five payment slots for the close command: 1 cash, 2 the sum of all card
				// payments, 3 prepayment, 4 credit, and 5, which stays zero. A zero or negative
				// task amount leaves its slot at zero.
				decimal amountPaymentType1 = decimal.Zero;
				decimal amountPaymentType2 = decimal.Zero;
				decimal amountPaymentType3 = decimal.Zero;
				decimal amountPaymentType4 = decimal.Zero;
				decimal amountPaymentType5 = decimal.Zero;
				if (chequeTask.PrepaymentSum > decimal.Zero)
				{
					amountPaymentType3 = chequeTask.PrepaymentSum;
				}

				if (chequeTask.CashPayment > decimal.Zero)
				{
					amountPaymentType1 = chequeTask.CashPayment;
				}

				if (chequeTask.CreditSum > decimal.Zero)
				{
					amountPaymentType4 = chequeTask.CreditSum;
				}

				if (chequeTask.CardPayments.Count > 0)
				{
					// Card payments are merged into one amount; for example, two cards of 300 and
					// 200 give 500.
					amountPaymentType2 = chequeTask.CardPayments.Sum(cc => cc.Sum);
				}

				//Печатаем НДС в конце чека
				if (chequeTask.PrintVat)
					printVat = chequeTask.PrintVat;

				// Items are collected first and printed only after every sale has been processed,
				// so an exception while building any item stops the method before any of this
				// task's items reach the printer.
				var prirecitemlist = new List<PrintRecItemClass>();
				PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
				// Each sale can add up to two items: a split-off last unit when a difference is
				// detected, and the remaining quantity.
				foreach (ChequeSale goods in chequeTask.Sales)
				{
					//получаем pay subject
					PaymentSubjectEnum paymentSubject =
						ConvertChequeItemCategoryToPaymentSubjectEnum(goods.ItemCategory);
					ReceiptItemTypeEnum itemType = receiptItemTypeEnum;
					bool isPrepayment = false;
					// Every item of the task gets the same prepayment flag for its payment way:
					// set whenever the task has a positive prepayment sum, whatever the individual
					// sale.
					if (chequeTask.PrepaymentSum > decimal.Zero)
					{
						isPrepayment = true;
					}
					else
					{
						isPrepayment = false;
					}

					PaymentWayEnum paymentWay =
						ConvertChequeTransferTypeToPaymentWayEnum(goods.TransferType, isPrepayment);
					// Defaults for one item's optional attributes; among these, the branches below
					// change only the increase/discount values and the marking values.
					bool prepaymentSign = false;
					bool calculationSubject = false;
					bool increaseDiscount = false;
					int increaseDiscountPart = 0;
					int increaseDiscountType = 0;
					long percentOrSumValue = 0;
					bool unitOfMeasure = false;
					int fractionPart = 0;
					int fractionMax = 0;
					long unitWeigth = 0;
					bool isMarked = false;
					bool patentFlag = false;
					string markingCode = "";
					string markingCodeFee = "";
					string specailPositionIndex = "000";
					CodeOfGoodsEnum codeOfGoods = CodeOfGoodsEnum.Invalid;
					string countryCode = "";


					// An increase takes precedence over a discount, and only one of them is sent.
					// The value goes in hundredths: an increase of 12.50 becomes 1250 with part
					// flag 1, and a discount of 12.50 becomes 1250 with part flag 0.
					if (goods.IncreaseSum != null && goods.IncreaseSum.Value > decimal.Zero)
					{
						increaseDiscount = true;
						increaseDiscountPart = 1;
						increaseDiscountType = 0;
						percentOrSumValue = (long) (goods.IncreaseSum.Value * 100);
					}
					else if (goods.DiscountSum != null && goods.DiscountSum.Value > decimal.Zero)
					{
						increaseDiscount = true;
						increaseDiscountPart = 0;
						increaseDiscountType = 0;
						percentOrSumValue = (long) (goods.DiscountSum.Value * 100);
					}

					//commcode модификатор
					if (DebugMode > 6 && !string.IsNullOrEmpty(Configuration.GTINCode))
					{
						// With DebugMode above 6 and a configured GTINCode, the CommodityCode of
						// every sale is overwritten with that code, and the next step then treats
						// it as a marking code.
						goods.CommodityCode = Configuration.GTINCode;
					}

					// A non-empty commodity code marks the sale and sets the goods code to
					// MarkedGoods. Every item built for this sale carries these values, except
					// that marked FFD 1.2 items use fs1212 and MarkedGoodsFfd12 in their place.
					if (!string.IsNullOrEmpty(goods.CommodityCode))
					{
						var v = new CommodityCodeStruct(goods.CommodityCode);
						braratroExtensions.Debug(PluginContext.Log, v, 2, "AddItemsToCheque", 203,
							"F:\\BuildAgent\\work\\4348d048327dc4e2\\Brarovo.Front.Api.CustomPlugin\\Custom\\FiscalOperation\\FiscalOperationInternalMethods\\AddItemsToCheque.cs");
						// The parsed structure is only logged; the raw CommodityCode string is
						// what becomes the marking code.
						markingCode = goods.CommodityCode;
						isMarked = true;
						codeOfGoods = CodeOfGoodsEnum.MarkedGoods;
					}


					// Tax id resolution: a numeric goods.TaxId is used as is. Otherwise the first
					// configured entry with matching IsTaxable, TaxPercent (compared with
					// Vat.Value) and IsCalculated supplies its TaxId. 4 is used when that entry's
					// id is not numeric or when no entry matches.
					int taxId;
					if (!int.TryParse(goods.TaxId, out taxId))
					{
						if (DebugMode > 1)
						{
							PluginContext.Log.Info($"goods.TaxId not found ({goods.IsTaxable}, {goods.Vat.Value})...");
						}

						var fiscalRegisterTaxItem = AppConfig.Data.FiscalRegisterTaxes.FiscalRegisterTaxesList.Where(
								cfr => (cfr.IsTaxable.Equals(goods.IsTaxable) &&
								        cfr.TaxPercent.Equals(goods.Vat.Value) &&
								        cfr.IsCalculated.Equals(goods.IsCalculated)))
							.FirstOrDefault();
						if (fiscalRegisterTaxItem != null)
						{
							if (DebugMode > 3)
							{
								PluginContext.Log.Info("fiscalRegisterTaxItem found...");
							}

							if (!int.TryParse(fiscalRegisterTaxItem.TaxId, out taxId))
							{
								if (DebugMode > 3)
								{
									PluginContext.Log.Info("but not parsed. taxid= 4");
								}

								taxId = 4;
							}
							else
							{
								if (DebugMode > 3)
								{
									PluginContext.Log.Info($"and parsed. taxid = {taxId}");
								}
							}
						}
						else
						{
							taxId = 4;
							PluginContext.Log.Info("but not parsed. taxid = 4");
						}
					}

					// For a sale with a contractor, the agent type, seller name, seller TIN and
					// contact phone are sent as encoded bytes while the item list is still being
					// built, so they go out before any item of this task is printed.
					if (goods.Contractor != null)
					{
						if (DebugMode > 2)
						{
							PluginContext.Log.Info("FlagOfAgentPaymentSubject = 0x0020");
						}

						SendDataToOFDCommand(OFDDataTypeEnum.AgentType,
							new byte[] {32});

						if (DebugMode > 2)
						{
							PluginContext.Log.Info("SupplierName = " + goods.Contractor.Name);
						}

						// (tag 1225)
						SendDataToOFDCommand(OFDDataTypeEnum.SellerName,
							CustomEncoding.GetBytesFromString(goods.Contractor.Name));

						if (DebugMode > 2)
						{
							PluginContext.Log.Info(
								"SupplierTIN = " + goods.Contractor.TaxpayerId);
						}

						SendDataToOFDCommand(OFDDataTypeEnum.SellerTIN,
							CustomEncoding.GetBytesFromString(goods.Contractor.TaxpayerId));

						if (DebugMode > 2)
						{
							PluginContext.Log.Info("PhoneNumber = " + goods.Contractor.PhoneNumber);
						}

						SendDataToOFDCommand(OFDDataTypeEnum.ExtraContact,
							CustomEncoding.GetBytesFromString(
								goods.Contractor.PhoneNumber));
					}

					// These stay empty unless the last unit is split off; they are passed as the
					// text argument of the items built below.
					string discountCalcReceipt = string.Empty;
					string discountCalcCheque = string.Empty;

					// A difference is handled only for a whole-number quantity, so 3 qualifies but
					// 2.5 does not. The sale is then split: 3 units become an item of 1 at the
					// last-item price and an item of 2 at the original price.
					decimal differenceItem = DetectDifferenceBetweenCustomAndBraratro(goods.Sum.Value, goods.Amount.Value);
					if (differenceItem != decimal.Zero && goods.Amount != null &&
					    Math.Round(goods.Amount.Value) == goods.Amount.Value)
					{
						// Going by how they are used, oldPriceInCustom becomes the unit price of
						// the remaining units and newPriceForLastItem the price of the split-off
						// unit; both are derived from the sale's sum and quantity.
						decimal oldPriceInCustom = GetOriginalCustomPrice(goods.Sum.Value, goods.Amount.Value);
						decimal newPriceForLastItem = GetPriceToLastItem(goods.Sum.Value, goods.Amount.Value);

						PluginContext.Log.Warn(string.Format(
							"{0}  had difference between Custom and Braratro at ({1}) new price equals ({2}) and last ({3}) vs braratro (({4})",
							goods.Name,
							differenceItem, oldPriceInCustom, newPriceForLastItem, goods.Price));

						// The split items carry no discount or markup on the device; the amount is
						// shown instead as a text line built below.
						increaseDiscount = false;
						increaseDiscountPart = 0;
						increaseDiscountType = 0;
						percentOrSumValue = 0;
						// Discount text: the receipt line shows the discount per unit rounded to
						// two decimals, and the cheque line shows the discount on the remaining
						// Amount - 1 units rounded to a whole number. For example, DiscountSum 30
						// over 3 units gives -10 and -20. The title is padded so that title and
						// value fill MaxLenghtFont0 characters, with the value right-aligned.
						if (goods.Discount > 0)
						{
							const string discountTitile = "   ВАША СКИДКА СОСТАВИЛА";

							string discountCalculationReceipt = $"-{Math.Round((decimal) (goods.DiscountSum / goods.Amount), 2)}";
							string discountCalculationCheque = $"-{Math.Round((decimal) (goods.DiscountSum / goods.Amount * (goods.Amount - 1)))}";

							discountCalcReceipt = discountTitile.PadRight(MaxLenghtFont0 - discountCalculationReceipt.Length) + discountCalculationReceipt;
							discountCalcCheque = discountTitile.PadRight(MaxLenghtFont0 - discountCalculationCheque.Length) + discountCalculationCheque;
						}
						else if(goods.Increase > 0)
						{
							// Markup text uses the same layout without the minus sign, and both
							// values are rounded to two decimals; for example, IncreaseSum 9 over
							// 3 units gives 3 and 6.
							const string markupTitile = "   ВАША НАДБАВКА СОСТАВИЛА";
							
							string markupCalculationReceipt = $"{Math.Round((decimal) (goods.IncreaseSum / goods.Amount), 2)}";
							string markupCalculationCheque = $"{Math.Round((decimal) (goods.IncreaseSum / goods.Amount * (goods.Amount - 1)), 2)}";

							discountCalcReceipt = markupTitile.PadRight(MaxLenghtFont0 - markupCalculationReceipt.Length) + markupCalculationReceipt;
							
							discountCalcCheque = markupTitile.PadRight(MaxLenghtFont0 - markupCalculationCheque.Length) + markupCalculationCheque;
						}

						// Amount and Price are changed on the sale object itself, so the regular
						// item below prints only the remaining units at oldPriceInCustom. A sale
						// of exactly one unit drops to 0 and yields only the split-off item.
						goods.Price = oldPriceInCustom;
						goods.Amount = goods.Amount - 1;

						//Чек по современному
						if (indexVersionFFD.ToString() != "1.2") //FFD 1.05 
						{
							// FFD 1.05 split item: quantity 1000 (one unit), price
							// newPriceForLastItem in hundredths, the receipt-style text and the
							// last-item flag set to true.
							prirecitemlist.Add(new PrintRecItemClass(PasswordAdmin,
								itemType,
								prepaymentSign, //prepayment sign
								calculationSubject,
								paymentWay,
								paymentSubject,
								specailPositionIndex,
								qty * 1000,
								(long) (newPriceForLastItem * 100),
								0,
								taxId,
								goods.Name,
								paymentSubject.ToString(),
								isMarked, //isMarked
								patentFlag, //patentFlag
								markingCodeFee,
								increaseDiscount, // increase/discount
								increaseDiscountPart, // part/whole
								increaseDiscountType, // percent/sum
								percentOrSumValue, // increase/sum value
								unitOfMeasure,
								fractionPart,
								fractionMax,
								unitWeigth,
								codeOfGoods, //CodeOfGoodsEnum codeOfGoods, 
								countryCode, //string countryCode, 
								markingCode, //string argMarkingCode, 
								printVat,
								discountCalcReceipt, //string text, 
								true // Цена за единиу как за последнюю позицию
								));
						}
						else if (indexVersionFFD.ToString() == "1.2") // FFD 1.2
						{
							// FFD 1.2 split item: the tag values stay empty unless the marking
							// code is in the tagged form that contains ###.
							string markingCodeN = ""; 
							string generaltag2108 = "";
							string generaltag1023 = "";
							string generaltag1262 = "";
							string generaltag1263 = "";
							string generaltag1264 = "";
							string generaltag1265 = "";
							bool isFSTaggIntag622 = false;
							bool isFSTaggIntag89 = false;
							int fractionalPart = 1;
							bool fs1212 = false;
							// A sale without FFD 1.2 data goes as unmarked with unit 0, as in the
							// regular branch.
							if (!string.IsNullOrEmpty(goods.Ffd12?.MarkingCode))
							{ 
								// Найдено "###"
								if (goods.Ffd12.MarkingCode.Contains("###"))
								{
									// GetMarkingData yields separate tag values from the tagged
									// string; tag 2000 becomes the marking code that is sent,
									// together with its length.
									GetMarkingDataExtension.MKData mKData = GetMarkingDataExtension.GetMarkingData(goods.Ffd12.MarkingCode);
									markingCodeN = mKData.tag2000;
									PluginContext.Log.InfoFormat($"Tag 2000: [" + markingCodeN + "]");
									// The tag-622 flag is set only when the tagged data begins
									// with tag 2000, as in the regular branch.
									if (goods.Ffd12.MarkingCode.StartsWith("###2000"))
									{
										isFSTaggIntag622 = true;
									}
									generaltag2108 = mKData.tag2108;
									PluginContext.Log.InfoFormat($"Tag 2108: [" + generaltag2108 + "]");
									generaltag1023 = mKData.tag1023;
									PluginContext.Log.InfoFormat($"Tag 1023: [" + generaltag1023 + "]");
									generaltag1262 = mKData.tag1262;
									PluginContext.Log.InfoFormat($"Tag 1262: [" + generaltag1262 + "]");
									if (!string.IsNullOrWhiteSpace(generaltag1262))
									{
										isFSTaggIntag89 = true;
									}
									generaltag1263 = mKData.tag1263;
									PluginContext.Log.InfoFormat($"Tag 1253: [" + generaltag1263 + "]");
									generaltag1264 = mKData.tag1264;
									PluginContext.Log.InfoFormat($"Tag 1264: [" + generaltag1264 + "]");
									generaltag1265 = mKData.tag1265;
									PluginContext.Log.InfoFormat($"Tag 1265: [" + generaltag1265 + "]");
								}
								else
								{
									// Without ### the whole marking code string is sent as it is.
									markingCodeN = goods.Ffd12.MarkingCode; 
								}
							
								bool isFractionalAmount = goods.Ffd12.IsFractionalAmount ?? false; 
								long fractionalWholeNumber = 1;
								long fractionalNumerator = 1;
								fs1212 = true;
								int fractionalUnitWeight = 0; 

								// Fraction values: unit 0 with neither count sends 100 and 100.
								// Unit 0 with both counts sends AmountDenominator*100 as
								// fractionalNumerator and AmountNumerator*100 as
								// fractionalWholeNumber, and multiplies the price by
								// AmountNumerator. A nonzero unit clears the fractional flag and
								// sends 100 and 100. Unit 0 with only one count keeps 1 and 1. For
								// example, numerator 1 and denominator 4 give 400 and 100.
								if (goods.Ffd12.Unit == 0 && goods.Ffd12.AmountDenominator == null && goods.Ffd12.AmountNumerator == null)
								{
									fractionalNumerator = fractionalNumerator * 100;
									fractionalWholeNumber = fractionalWholeNumber * 100;

								}
								else if (goods.Ffd12.Unit == 0 && goods.Ffd12.AmountDenominator != null && goods.Ffd12.AmountNumerator != null)
								{
									fractionalNumerator = goods.Ffd12.AmountDenominator.Value * 100;
									fractionalWholeNumber = goods.Ffd12.AmountNumerator.Value * 100;
									fractionalPart = goods.Ffd12.AmountNumerator.Value;
								}
								else if (goods.Ffd12.Unit != 0)
								{
									isFractionalAmount = false;
									fractionalWholeNumber *= 100;
									fractionalNumerator *= 100;
								}



								// fractionalUnitWeight starts as Ffd12.Unit and is replaced by tag
								// 2108 when that tag is present; int.Parse throws if the tag value
								// is not an integer.
								fractionalUnitWeight = goods.Ffd12.Unit;
								// The split-off unit goes as quantity 1 (1000 in thousandths). A tag
								// 1023 that parses as a number replaces it, scaled the same way.
								long unitFractionalVRU = (long)(qty * Amount1000);


								if (!string.IsNullOrEmpty(generaltag2108))
								{
									fractionalUnitWeight = int.Parse(generaltag2108);
								}
								// Tag 1023 is read with the invariant culture, so its decimal
								// separator is a point: "0.5" gives 500 thousandths, and a value
								// that fails to parse leaves 1000.
								if (!string.IsNullOrEmpty(generaltag1023) && double.TryParse(generaltag1023, NumberStyles.Any, CultureInfo.InvariantCulture, out double tag1023intmp))
								{
									unitFractionalVRU = (long)(tag1023intmp*1000);
								}

								// The tag 1263 date defaults to the current time. When present it
								// must be exactly a two-digit day, a two-digit month and a
								// four-digit year separated by points, or ParseExact throws.
								DateTime generaltag1263intmp = DateTime.Now;
								if (!string.IsNullOrEmpty(generaltag1263))
								{
									generaltag1263intmp = DateTime.ParseExact(generaltag1263, "dd.MM.yyyy", CultureInfo.InvariantCulture);
								}

								// The price is newPriceForLastItem in hundredths times
								// fractionalPart; for example, 150.00 with fractionalPart 2 gives
								// 30000.
								prirecitemlist.Add(new PrintRecItemClass(
									PasswordAdmin,
									itemType,
									prepaymentSign, //prepayment sign
									calculationSubject,
									paymentWay,
									paymentSubject,
									specailPositionIndex,
									unitFractionalVRU,
									(long) (newPriceForLastItem * Amount100 * fractionalPart),
									0,
									taxId,
									goods.Name,
									paymentSubject.ToString(),
									fs1212,
									patentFlag, //patentFlag; 
									markingCodeFee,
									increaseDiscount, // increase/discount
									increaseDiscountPart, // part/whole
									increaseDiscountType, // percent/sum
									percentOrSumValue, // increase/sum value
									unitOfMeasure,
									fractionPart,
									fractionMax,
									unitWeigth,
									CodeOfGoodsEnum.MarkedGoodsFfd12,
									countryCode,
									markingCode,
									printVat,
									discountCalcCheque,
									false,
									isFractionalAmount, // fractionalAttribute 
									isFSTaggIntag89,
									255, // Атрибут 
									markingCodeN.Length, // markingCode.Length, 
									markingCodeN, // markingCode, 
									255, // Тип вида маркировки = не требуется 
									255, // Секция Код (только формат bar) = не требуется 
									255, // Предыдущий штрих код(только формат bar) = не требуется 
									true, //fraction -> Дробь в количестве =Да
									fractionalUnitWeight,
									fractionalWholeNumber,
									fractionalNumerator,
									generaltag1262,
									generaltag1263intmp,
									generaltag1264,
									generaltag1265,
									isFSTaggIntag622,
									false
									));
							}
							else
							{
								// An unmarked split-off unit goes as quantity 1 at the last-item
								// price, like the FFD 1.05 branch above.
								long unitVRU = (long)(qty * Amount1000);
								if (!string.IsNullOrEmpty(generaltag1023) && double.TryParse(generaltag1023, NumberStyles.Any, CultureInfo.InvariantCulture, out double tag1023intmp))
								{
									unitVRU = (long)(tag1023intmp * 1000);
								}

								// Marking fields go as length 1 and the string "1", with the unit
								// taken from Ffd12, or 0 when the sale has no FFD 1.2 data.
								prirecitemlist.Add(new PrintRecItemClass(
									PasswordAdmin,
									itemType,
									prepaymentSign, //prepayment sign
									calculationSubject,
									paymentWay,
									paymentSubject,
									specailPositionIndex,
									unitVRU,
									(long) (newPriceForLastItem * Amount100),
									0,
									taxId,
									goods.Name,
									paymentSubject.ToString(),
									isMarked,
									patentFlag, //patentFlag; 
									markingCodeFee,
									increaseDiscount, // increase/discount
									increaseDiscountPart, // part/whole
									increaseDiscountType, // percent/sum
									percentOrSumValue, // increase/sum value
									unitOfMeasure,
									fractionPart,
									fractionMax,
									unitWeigth,
									codeOfGoods,
									countryCode,
									markingCode,
									printVat,
									discountCalcCheque,
									false,
									false, // fractionalAttribute 
									false,
									255, // Атрибут 
									1,
									"1",
									255, // Тип вида маркировки = не требуется 
									255, // Секция Код (только формат bar) = не требуется 
									255, // Предыдущий штрих код(только формат bar) = не требуется 
									true, //fraction -> Дробь в количестве =Да
									goods.Ffd12?.Unit ?? 0,
									1,
									1,
									"",
									DateTime.Now,
									"",
									"",
									false,
									false
								));

							}
						}
						else
						{
							throw new DeviceException(-1000,
								"Ошибка при добавлении позиции в чек. Проверьте настройки ККТ, тип СН, версию ФФД");
						}
					}

					// Regular item for the remaining quantity. It is skipped for zero or negative
					// amounts, including a one-unit sale that was fully split off above.
					if (goods.Amount > decimal.Zero)
					{
						//Чек по 1.0.5
						if (indexVersionFFD.ToString() != "1.2") //FFD 1.05
						{
							// FFD 1.05 item: quantity in thousandths and price in hundredths, so
							// 2.5 at 120.00 gives 2500 and 12000; the last-item flag is false.
							prirecitemlist.Add(new PrintRecItemClass(
								PasswordAdmin,
								itemType,
								prepaymentSign, //prepayment sign
								calculationSubject,
								paymentWay,
								paymentSubject,
								specailPositionIndex,
								(long) (goods.Amount.Value * (int) Amount1000),
								(long) (goods.Price * (int) Amount100),
								0,
								taxId,
								goods.Name,
								paymentSubject.ToString(),
								isMarked, //isMarked=,
								patentFlag, //patentFlag;
								markingCodeFee,
								increaseDiscount, // increase/discount
								increaseDiscountPart, // part/whole
								increaseDiscountType, // percent/sum
								percentOrSumValue, // increase/sum value
								unitOfMeasure,
								fractionPart,
								fractionMax,
								unitWeigth,
								codeOfGoods, //CodeOfGoodsEnum codeOfGoods, 
								countryCode, //string countryCode, 
								markingCode, //string argMarkingCode, 
								printVat,
								discountCalcCheque, //string text, 
								false // Цена за единиу как за последнюю позицию
								));
						}

						//Чек по 1.2
						else if (indexVersionFFD.ToString() == "1.2")
						{
							// FFD 1.2 regular item, in three cases: a sale without FFD 1.2 data,
							// one with FFD 1.2 data but no marking code, and a marked one built
							// like the split item above.
							string markingCodeN = "";
							string generaltag2108 = "";
							string generaltag1023 = "";
							string generaltag1262 = "";
							string generaltag1263 = "";
							string generaltag1264 = "";
							string generaltag1265 = "";
							bool isFSTaggIntag622 = false;
							bool isFSTaggIntag89 = false;
							int fractionalPart = 1;

							if (goods.Ffd12 != null)
							{
								if (!string.IsNullOrEmpty(goods.Ffd12.MarkingCode))
								{
									//Если есть ### - тлв-формат
									if (goods.Ffd12.MarkingCode.Contains("###"))
									{
										GetMarkingDataExtension.MKData mKData =
											GetMarkingDataExtension.GetMarkingData(goods.Ffd12.MarkingCode);
										markingCodeN = mKData.tag2000;
										PluginContext.Log.InfoFormat($"Tag 2000: [" + markingCodeN + "]");
										if (goods.Ffd12.MarkingCode.StartsWith("###2000"))
										{
											isFSTaggIntag622 = true;
										}

										generaltag2108 = mKData.tag2108;
										PluginContext.Log.InfoFormat($"Tag 2108: [" + generaltag2108 + "]");
										generaltag1023 = mKData.tag1023;
										PluginContext.Log.InfoFormat($"Tag 1023: [" + generaltag1023 + "]");
										generaltag1262 = mKData.tag1262;
										PluginContext.Log.InfoFormat($"Tag 1262: [" + generaltag1262 + "]");
										if (!string.IsNullOrWhiteSpace(generaltag1262))
										{
											isFSTaggIntag89 = true;
										}

										generaltag1263 = mKData.tag1263;
										PluginContext.Log.InfoFormat($"Tag 1253: [" + generaltag1263 + "]");
										generaltag1264 = mKData.tag1264;
										PluginContext.Log.InfoFormat($"Tag 1264: [" + generaltag1264 + "]");
										generaltag1265 = mKData.tag1265;
										PluginContext.Log.InfoFormat($"Tag 1265: [" + generaltag1265 + "]");
									}
									else
									{
										markingCodeN = goods.Ffd12.MarkingCode;
									}

									bool isFractionalAmount = goods.Ffd12.IsFractionalAmount ?? false;
									long fractionalWholeNumber = 1;
									long fractionalNumerator = 1;
									bool fs1212 = true;
									int fractionalUnitWeight = 0;

									if (goods.Ffd12.Unit == 0 && goods.Ffd12.AmountDenominator == null &&
									    goods.Ffd12.AmountNumerator == null)
									{
										// Only in this branch does a firmware number below 50309
										// force a unit-0 sale without counts to be sent as
										// fractional.
										if (deviceFwNumber < 50309)
										{
											isFractionalAmount = true;
										}

										fractionalNumerator = fractionalNumerator * 100;
										fractionalWholeNumber = fractionalWholeNumber * 100;
									}
									else if (goods.Ffd12.Unit == 0 && goods.Ffd12.AmountDenominator != null &&
									         goods.Ffd12.AmountNumerator != null)
									{
										fractionalNumerator = goods.Ffd12.AmountDenominator.Value * 100;
										fractionalWholeNumber = goods.Ffd12.AmountNumerator.Value * 100;
										fractionalPart = goods.Ffd12.AmountNumerator.Value;
									}
									else if (goods.Ffd12.Unit != 0)
									{
										isFractionalAmount = false;
										fractionalWholeNumber = fractionalWholeNumber * 100;
										fractionalNumerator = fractionalNumerator * 100;
									}

									

									fractionalUnitWeight = goods.Ffd12.Unit;
									// Quantity defaults to the sale's remaining Amount in
									// thousandths rather than one unit; a numeric tag 1023 still
									// replaces it.
									long unitFractionalVRU = (long) (goods.Amount.Value * Amount1000);
									if (!string.IsNullOrEmpty(generaltag2108))
									{
										fractionalUnitWeight = int.Parse(generaltag2108);
									}

									if (!string.IsNullOrEmpty(generaltag1023) &&
									    double.TryParse(generaltag1023, NumberStyles.Any, CultureInfo.InvariantCulture,
										    out double tag1023intmp))
									{
										unitFractionalVRU = (long) (tag1023intmp * 1000);
									}

									DateTime generaltag1263intmp = DateTime.Now;
									if (!string.IsNullOrEmpty(generaltag1263))
									{
										generaltag1263intmp = DateTime.ParseExact(generaltag1263, "dd.MM.yyyy",
											CultureInfo.InvariantCulture);
									}

									// The price is goods.Price in hundredths times fractionalPart;
									// for a split sale, goods.Price already holds
									// oldPriceInCustom.
									prirecitemlist.Add(new PrintRecItemClass(
										PasswordAdmin,
										itemType,
										prepaymentSign, //prepayment sign
										calculationSubject,
										paymentWay,
										paymentSubject,
										specailPositionIndex,
										unitFractionalVRU,
										(long) (goods.Price * Amount100 * fractionalPart),
										0,
										taxId,
										goods.Name,
										paymentSubject.ToString(),
										fs1212,
										patentFlag, //patentFlag; 
										markingCodeFee,
										increaseDiscount, // increase/discount
										increaseDiscountPart, // part/whole
										increaseDiscountType, // percent/sum
										percentOrSumValue, // increase/sum value
										unitOfMeasure,
										fractionPart,
										fractionMax,
										unitWeigth,
										CodeOfGoodsEnum.MarkedGoodsFfd12,
										countryCode,
										markingCode,
										printVat,
										discountCalcCheque,
										false,
										isFractionalAmount, // fractionalAttribute 
										isFSTaggIntag89,
										255, // Атрибут 
										markingCodeN.Length, // markingCode.Length, 
										markingCodeN, // markingCode, 
										255, // Тип вида маркировки = не требуется 
										255, // Секция Код (только формат bar) = не требуется 
										255, // Предыдущий штрих код(только формат bar) = не требуется 
										true, //fraction -> Дробь в количестве =Да
										fractionalUnitWeight,
										fractionalWholeNumber,
										fractionalNumerator,
										generaltag1262,
										generaltag1263intmp,
										generaltag1264,
										generaltag1265,
										isFSTaggIntag622,
										false
									));
								}
								else
								{
									// FFD 1.2 data without a marking code: an unmarked item that
									// carries Ffd12.Unit as its unit.
									prirecitemlist.Add(new PrintRecItemClass(
										PasswordAdmin,
										itemType,
										prepaymentSign, //prepayment sign
										calculationSubject,
										paymentWay,
										paymentSubject,
										specailPositionIndex,
										(long) (goods.Amount.Value * Amount1000),
										(long) (goods.Price * Amount100),
										0,
										taxId,
										goods.Name,
										paymentSubject.ToString(),
										isMarked,
										patentFlag, //patentFlag; 
										markingCodeFee,
										increaseDiscount, // increase/discount
										increaseDiscountPart, // part/whole
										increaseDiscountType, // percent/sum
										percentOrSumValue, // increase/sum value
										unitOfMeasure,
										fractionPart,
										fractionMax,
										unitWeigth,
										codeOfGoods,
										countryCode,
										markingCode,
										printVat,
										discountCalcCheque,
										false,
										false, // fractionalAttribute 
										false,
										255, // Атрибут 
										1,
										"1",
										255, // Тип вида маркировки = не требуется 
										255, // Секция Код (только формат bar) = не требуется 
										255, // Предыдущий штрих код(только формат bar) = не требуется 
										true, //fraction -> Дробь в количестве =Да
										goods.Ffd12.Unit,
										1,
										1,
										"",
										DateTime.Now,
										"",
										"",
										false,
										false
									));
								}
							}

							else
							{
								// No FFD 1.2 data at all: an unmarked item with unit 0.
								prirecitemlist.Add(new PrintRecItemClass(
									PasswordAdmin,
									itemType,
									prepaymentSign, //prepayment sign
									calculationSubject,
									paymentWay,
									paymentSubject,
									specailPositionIndex,
									(long) (goods.Amount.Value * Amount1000),
									(long) (goods.Price * Amount100),
									0,
									taxId,
									goods.Name,
									paymentSubject.ToString(),
									isMarked,
									patentFlag, //patentFlag; 
									markingCodeFee,
									increaseDiscount, // increase/discount
									increaseDiscountPart, // part/whole
									increaseDiscountType, // percent/sum
									percentOrSumValue, // increase/sum value
									unitOfMeasure,
									fractionPart,
									fractionMax,
									unitWeigth,
									codeOfGoods,
									countryCode,
									markingCode,
									printVat,
									discountCalcCheque,
									false,
									false, // fractionalAttribute 
									false,
									255, // Атрибут 
									1,
									"1",
									255, // Тип вида маркировки = не требуется 
									255, // Секция Код (только формат bar) = не требуется 
									255, // Предыдущий штрих код(только формат bar) = не требуется 
									true, //fraction -> Дробь в количестве =Да
									0,
									1,
									1,
									"",
									DateTime.Now,
									"",
									"",
									false,
									false
								));
							}
						}

						else
						{
							throw new DeviceException(-1000,
								"Ошибка при добавлении позиции в чек. Проверьте настройки ККТ, тип СН, версию ФФД");
						}
					}
				}

				// Items go to the device in the order they were added, so a split-off last unit
				// comes before the remaining units of the same sale. Each item's non-fiscal
				// string, when set, is printed right after it.
				if (indexVersionFFD.ToString() == "1.2")
				{ //FFD 1.2
					foreach (PrintRecItemClass item in prirecitemlist)
					{
						bool status = PrintRecItemFFD12Command(item);
						if (!string.IsNullOrEmpty(item.nonFiscalString))
							PrintNonFiscalData(item.nonFiscalString);
						braratroExtensions.Debug(PluginContext.Log, item, 2, "AddItemsToCheque", 973,
							"F:\\BuildAgent\\work\\4348d048327dc4e2\\Brarovo.Front.Api.CustomPlugin\\Custom\\FiscalOperation\\FiscalOperationInternalMethods\\AddItemsToCheque.cs");
					}
				}
				else
				{ // FFD 1.0.5
					foreach (PrintRecItemClass item in prirecitemlist)
					{
						// FFD 1.05 items use PrintRecItemCommand, with the same non-fiscal line
						// after each one.
						PrintRecItemCommand(item);
						if (!string.IsNullOrEmpty(item.nonFiscalString))
							PrintNonFiscalData(item.nonFiscalString);
						braratroExtensions.Debug(PluginContext.Log, item, 2, "AddItemsToCheque", 993,
							"F:\\BuildAgent\\work\\4348d048327dc4e2\\Brarovo.Front.Api.CustomPlugin\\Custom\\FiscalOperation\\FiscalOperationInternalMethods\\AddItemsToCheque.cs");
					}
				}

				// The closing text goes after all items and before the close command.
				if (!string.IsNullOrWhiteSpace(chequeTask.TextAfterCheque.ToString()))
				{
					PrintNonFiscalData(chequeTask.TextAfterCheque.Markup.ToString());
				}


				// Logs the payment slots in hundredths and the buyer contact: the email when it is
				// not empty, otherwise the phone number.
				PluginContext.Log.Info(string.Format(
					"{0} : Передаем данные на закрытие чека № {1}, Стол № {2} amountPaymentType1 : {3}, amountPaymentType2 : {4}, amountPaymentType3 : {5}, amountPaymentType4 : {6}, amountPaymentType5 : {7},  text :{8}",
					MethodBase.GetCurrentMethod().Name,
					chequeTask.BillNumber, chequeTask.TableNumber, (long) (amountPaymentType1 * Amount100),
					(long) (amountPaymentType2 * Amount100), (long) (amountPaymentType3 * Amount100),
					(long) (amountPaymentType4 * Amount100),
					(long) (amountPaymentType5 * Amount100),
					((chequeTask.OfdEmail.Length > 0) ? chequeTask.OfdEmail : chequeTask.OfdPhoneNumber)));


				PrepaymentModifier(chequeTask);

				bool CalculationSubject = false;
				RoundingEnum roundingEnum = RoundingEnum.NoRound;

				// The buyer contact is sent before closing, with the same email-or-phone choice as
				// the log line above.
				SendDataToOFDCommand(OFDDataTypeEnum.AddressOfBuyer,
					CustomEncoding.GetBytesFromString((chequeTask.OfdEmail.Length > 0) ? chequeTask.OfdEmail : chequeTask.OfdPhoneNumber));

				// Correction check: the task's ResultSum is compared with the device subtotal
				// divided by 100. For example, ResultSum 1234.56 against a subtotal of 123450
				// gives a difference of 6.06 and a correction.
				decimal requestStatusDataSum1 = (decimal) chequeTask.ResultSum;
				decimal requestStatusDataSum2 = (decimal) GetTicketTotalStatus().SubTotal / 100;
				decimal callCorrectionSum = requestStatusDataSum1 - requestStatusDataSum2;
				bool isCorrection = false;
				int roundingFractionPart = 0;
				if (requestStatusDataSum1 != requestStatusDataSum2)
				{
					if (callCorrectionSum > decimal.Zero)
					{
						long correctionSum = (long)(callCorrectionSum * Amount100);
						isCorrection = true;
						// For any difference, roundingFractionPart is the fractional part of
						// ResultSum in hundredths, so 1234.56 gives 56. The sign of the difference
						// does not change it, and a whole ResultSum gives 0.
						roundingFractionPart = (int) (Math.Round(requestStatusDataSum1 % 1, 2) * Amount100);
					}
					else if (callCorrectionSum < decimal.Zero)
					{
						long correctionSum = (long)(callCorrectionSum * Amount100);
						isCorrection = true;
						roundingFractionPart = (int) (Math.Round(requestStatusDataSum1 % 1, 2) * Amount100);
					}
					else
					{
						isCorrection = false;
						roundingFractionPart = 0;
					}
				}

				// The additional cheque attribute, if any, becomes the closing text; otherwise the
				// text is empty.
				string text = "";
				if (!string.IsNullOrEmpty(chequeTask.AdditionalChequeAttribute))
				{
					text = chequeTask.AdditionalChequeAttribute;
				}

				// Without a correction the cheque is closed with CloseFiscalChequeCommand; with
				// one, the same request with isCorrection true goes to CloseFiscalChequeCommand2.
				// Both send the payment slots in hundredths with no rounding mode, plus the
				// settlement address and place.
				if (!isCorrection)
				{
					return CloseFiscalChequeCommand(new CloseChequeDataRequest((long) (amountPaymentType1 * Amount100),
						(long) (amountPaymentType2 * Amount100), (long) (amountPaymentType3 * Amount100),
						(long) (amountPaymentType4 * Amount100), (long) (amountPaymentType5 * Amount100), 
						text, 
						"", ""
						, CalculationSubject, roundingEnum, isCorrection, roundingFractionPart, false, "", true, 
						chequeTask.SettlementAddress, chequeTask.SettlementPlace));
				}

				return CloseFiscalChequeCommand2(new CloseChequeDataRequest((long) (amountPaymentType1 * Amount100),
					(long) (amountPaymentType2 * Amount100), (long) (amountPaymentType3 * Amount100),
					(long) (amountPaymentType4 * Amount100), (long) (amountPaymentType5 * Amount100), text,
					"", "",
					CalculationSubject, roundingEnum, isCorrection, roundingFractionPart, false, "", true,
					chequeTask.SettlementAddress, chequeTask.SettlementPlace));
			}

			// No sales: the open cheque is cancelled and the caller receives null instead of a
			// result.
			PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Начата отмена чеке");
			ChequeCancelationCommand(true, "AddItemsToCheque");

			return null;

		}
	}
}
