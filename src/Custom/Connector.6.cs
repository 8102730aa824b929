/*
 * Registers a receipt item on the fiscal device through printerCustomAPI.PrintRecItem, either from
 * a PrintRecItemClass bundle or from explicit arguments, and sends data blocks to the OFD. The two
 * class-based entry points unpack the bundle into one of two positional overloads: a 28-parameter
 * one for the basic item call, and a 46-parameter one that adds the marking-code and tag-numbered
 * fields. Each overload returns true on a zero error code and otherwise throws CustomException.
 * The longer overload also has a third outcome: it confirms a marking code and returns false.
 */
using System;
using Brarovo.Front.Api.Data.Device.Results;
using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Custom.Fiscal.RUSProtocolAPI.Enums;

namespace Brarovo.Front.Api.PrinterCustom.Custom
    {
    /// <summary>
    /// Печать товарной позиции с IsAddOn = 0 и IsPercentage = 0 и SubtotalAmountOfStrBfSum = 0
    /// </summary>
    internal partial class Connector
        {
        /// <summary>
        /// Forwards the bundle into the 28-parameter overload. That overload takes its flags in its
        /// own order, with hasPaymentSubj and excludeModifier near the start and the discount flag
        /// later, not in PrintRecItem order, so the arguments here follow that signature. Many
        /// neighbouring parameters are bool or int, so swapping two of them would still compile.
        /// </summary>
        internal bool PrintRecItemCommand(PrintRecItemClass printRecItem)
            {
            // At DebugMode 3 and above, this adds a line saying the bundle path is in use. It is
            // logged before unpacking, so it appears even when the device call then throws.
            if (DebugMode > 2)
                {
                PluginContext.Log.Info("PrintRecItemCommand :: Working via class PrintRecItemClass");
                }
                // The 28 arguments select the shorter overload by count. The last argument fills
                // operationBetweenOrganization explicitly, so that parameter's default of true
                // never applies on this path.
                return PrintRecItemCommand(printRecItem.operatorPassword, printRecItem.itemType, printRecItem.hasPaymentSubj, printRecItem.excludeModifier,
                                        printRecItem.paymentWayType, printRecItem.paymentSubject, printRecItem.codeCountryProducer, printRecItem.quantity,
                                        printRecItem.amount, printRecItem.excise, printRecItem.deptNumber, printRecItem.text, printRecItem.paymentSubjectText, 
                                        printRecItem.hasGoodsAssortment, printRecItem.hasNumberCustomsDeclaration, printRecItem.numberCustomsDeclarationText, 
                                        printRecItem.hasDiscountAddon, printRecItem.discountAddonType1, printRecItem.discountAddonType2, printRecItem.discountAddonAmount,
                                        printRecItem.hasDiscountAddon2, printRecItem.discountAddonType3, printRecItem.discountAddonType4, printRecItem.discountAddonAmount2,
                                        printRecItem.goodsType, printRecItem.goodsAssortmentGTIN, printRecItem.goodsAssortmentSerial, printRecItem.operationBetweenOrganization);
            }

        /// <summary>
        /// Besides the basic item fields, this passes every tag-numbered field of the bundle along
        /// with MKCodeLength, the two code-field positions, MKCodeNoOISM and GK. Its debug line has
        /// the same text as the shorter path, so the log alone does not show which path ran.
        /// </summary>
        internal bool PrintRecItemFFD12Command(PrintRecItemClass printRecItem)
            {
            if (DebugMode > 2)
                {
                PluginContext.Log.Info("PrintRecItemCommand :: Working via class PrintRecItemClass");
                }
            // These 46 arguments follow the longer overload, which is already in PrintRecItem
            // order, with hasDiscountAddon third. The bundle's MKCodeNoOISM fills the parameter
            // spelled MKCodeNoOism.
            return PrintRecItemCommand(printRecItem.operatorPassword,
                                    printRecItem.itemType,
                                    printRecItem.hasDiscountAddon,
                                    printRecItem.hasPaymentSubj,
                                    printRecItem.hasGoodsAssortment,
                                    printRecItem.hasNumberCustomsDeclaration,
                                    printRecItem.excludeModifier,
                                    printRecItem.paymentWayType,
                                    printRecItem.paymentSubject,
                                    printRecItem.codeCountryProducer,
                                    printRecItem.quantity,
                                    printRecItem.amount,
                                    printRecItem.excise,
                                    printRecItem.deptNumber,
                                    printRecItem.discountAddonType1,
                                    printRecItem.discountAddonType2,
                                    printRecItem.discountAddonAmount,
                                    printRecItem.text,
                                    printRecItem.paymentSubjectText,
                                    printRecItem.goodsType,
                                    printRecItem.goodsAssortmentGTIN,
                                    printRecItem.goodsAssortmentSerial,
                                    printRecItem.numberCustomsDeclarationText,
                                    printRecItem.hasDiscountAddon2,
                                    printRecItem.discountAddonType3,
                                    printRecItem.discountAddonType4,
                                    printRecItem.discountAddonAmount2,
                                    printRecItem.operationBetweenOrganization,
                                    printRecItem.subdividedMKGoods_tag1291,
                                    printRecItem.branchOfpaymentSubject_tag1260,
                                    printRecItem.MKCodeType_tag2100,
                                    printRecItem.MKCodeLength,
                                    printRecItem.MKCode_tag2000,
                                    printRecItem.CodeField91Position,
                                    printRecItem.CodeField92Position,
                                    printRecItem.CodeType_tag13XX,
                                    printRecItem.hasCodeMeasureType_tag2108,
                                    printRecItem.CodeMeasureType_tag2108,
                                    printRecItem.Numerator_tag1293,
                                    printRecItem.Denominator_tag1294,
                                    printRecItem.FOIV_tag1262,
                                    printRecItem.DateOfDocReason_tag1263,
                                    printRecItem.NumberOfDocReason_tag1264,
                                    printRecItem.ValueOfBrunchProperty_tag1265,
                                    printRecItem.MKCodeNoOISM,
                                    printRecItem.GK);
            }

        /// <summary>
        /// Reorders its arguments into the order PrintRecItem expects and maps the response to a
        /// result. Quantity, amount and excise are long values that this method passes on as given,
        /// with no scaling. operationBetweenOrganization defaults to true for direct callers that
        /// omit it.
        /// </summary>
        internal bool PrintRecItemCommand(string operatorPassword,
                                    ReceiptItemTypeEnum itemType,
                                    bool hasPaymentSubj,
                                    bool excludeModifier,
                                    PaymentWayEnum paymentWayType,
                                    PaymentSubjectEnum paymentSubject,
                                    string codeCountryProducer,
                                    long quantity,
                                    long amount,
                                    long excise,
                                    int deptNumber,
                                    string text,
                                    string paymentSubjectText,
                                    bool hasGoodsAssortment,
                                    bool hasNumberCustomsDeclaration,
                                    string numberCustomsDeclarationText,
                                    bool hasDiscountAddon,
                                    int discountAddonType1,
                                    int discountAddonType2,
                                    long discountAddonAmount,
                                    bool hasDiscountAddon2,
                                    int discountAddonType3,
                                    int discountAddonType4,
                                    long discountAddonAmount2,
                                    CodeOfGoodsEnum goodsType,
                                    string goodsAssortmentGTIN,
                                    string goodsAssortmentSerial,
                                    bool operationBetweenOrganization = true)
            {
            // The call gathers the five flags (discount, payment subject, assortment, customs
            // declaration, exclude modifier) right after itemType. It moves the discount types and
            // amount ahead of the text fields, and puts the customs-declaration text after the
            // GTIN and serial.
            var response = printerCustomAPI.PrintRecItem(operatorPassword, itemType, hasDiscountAddon, hasPaymentSubj, hasGoodsAssortment, hasNumberCustomsDeclaration, excludeModifier, paymentWayType,
                                    paymentSubject, codeCountryProducer, quantity, amount,excise,
                                    deptNumber, discountAddonType1, discountAddonType2, discountAddonAmount,
                                    text, paymentSubjectText, goodsType, goodsAssortmentGTIN, goodsAssortmentSerial, numberCustomsDeclarationText,
                                    hasDiscountAddon2, discountAddonType3, discountAddonType4, discountAddonAmount2, operationBetweenOrganization);

            // Any nonzero code, including the one the longer overload handles separately, is
            // thrown here, so this overload never returns false.
            if (response.ErrorCode.Equals(0))
                {
                return true;
                }
            else
                {
                throw new CustomException(response);
                }
            }

        /// <summary>
        /// Takes its parameters already in PrintRecItem order, so the call below passes them
        /// straight through, followed by the marking-code and tag fields in the same order.
        /// DateOfDocReason_tag1263 is a non-nullable DateTime, so callers always have to supply a
        /// value for it.
        /// </summary>
        internal bool PrintRecItemCommand(string operatorPassword,
                                    ReceiptItemTypeEnum itemType,
                                    bool hasDiscountAddon,
                                    bool hasPaymentSubj,
                                    bool hasGoodsAssortment,
                                    bool hasNumberCustomsDeclaration,
                                    bool excludeModifier,
                                    PaymentWayEnum paymentWayType,
                                    PaymentSubjectEnum paymentSubject,
                                    string codeCountryProducer,
                                    long quantity,
                                    long amount,
                                    long excise,
                                    int deptNumber,
                                    int discountAddonType1,
                                    int discountAddonType2,
                                    long discountAddonAmount,
                                    string text,
                                    string paymentSubjectText,
                                    CodeOfGoodsEnum goodsType,
                                    string goodsAssortmentGTIN,
                                    string goodsAssortmentSerial,
                                    string numberCustomsDeclarationText,
                                    bool hasDiscountAddon2,
                                    int discountAddonType3,
                                    int discountAddonType4,
                                    long discountAddonAmount2,
                                    bool operationBetweenOrganization,
                                    bool subdividedMKGoods_tag1291,
                                    bool branchOfpaymentSubject_tag1260,
                                    int MKCodeType_tag2100,
                                    int MKCodeLength,
                                    string MKCode_tag2000,
                                    int CodeField91Position,
                                    int CodeField92Position,
                                    int CodeType_tag13XX,
                                    bool hasCodeMeasureType_tag2108,
                                    int CodeMeasureType_tag2108,
                                    long Numerator_tag1293,
                                    long Denominator_tag1294,
                                    string FOIV_tag1262,
                                    DateTime DateOfDocReason_tag1263,
                                    string NumberOfDocReason_tag1264,
                                    string ValueOfBrunchProperty_tag1265,
                                    bool MKCodeNoOism,
                                    bool GK)
            {
            // Unlike the shorter overload, this call passes every argument in its declared order.
            // Adding a field therefore means changing the signature, this call and the FFD12
            // unpacking together.
            var response = printerCustomAPI.PrintRecItem(operatorPassword, itemType, hasDiscountAddon, hasPaymentSubj, hasGoodsAssortment, hasNumberCustomsDeclaration, excludeModifier, paymentWayType,
                                                        paymentSubject, codeCountryProducer, quantity, amount, excise,
                                                        deptNumber, discountAddonType1, discountAddonType2, discountAddonAmount,
                                                        text, paymentSubjectText, goodsType, goodsAssortmentGTIN, goodsAssortmentSerial, numberCustomsDeclarationText,
                                                        hasDiscountAddon2, discountAddonType3, discountAddonType4, discountAddonAmount2, operationBetweenOrganization,
                                                        subdividedMKGoods_tag1291,
                                                        branchOfpaymentSubject_tag1260,
                                                        MKCodeType_tag2100,
                                                        MKCodeLength,
                                                        MKCode_tag2000,
                                                        CodeField91Position,
                                                        CodeField92Position,
                                                        CodeType_tag13XX,
                                                        hasCodeMeasureType_tag2108,
                                                        CodeMeasureType_tag2108,
                                                        Numerator_tag1293,
                                                        Denominator_tag1294,
                                                        FOIV_tag1262,
                                                        DateOfDocReason_tag1263,
                                                        NumberOfDocReason_tag1264,
                                                        ValueOfBrunchProperty_tag1265,
                                                        MKCodeNoOism,
                                                        GK);

            // A zero error code means the device accepted the item, and the method returns true.
            if (response.ErrorCode.Equals(0))
                {
                return true;
                }
            else if(response.ErrorCode.Equals(0x823))
            {
                // Error code 0x823 is the only nonzero code here that does not throw.
                // ConfirmMKCodeCommand is sent with eUserConfirmation under the same operator
                // password, and false is returned. A caller therefore has to treat false as a
                // separate outcome, neither success nor an exception.
                ConfirmMKCodeCommand(operatorPassword, MCConfirmationEnum.eUserConfirmation);
                return false;
            }
            else
                {
                throw new CustomException(response);
                }
            }

        /// <summary>
        /// "Уведомление о реализации маркированного товара"
        /// </summary>
        /// <param name="ofdType">Documemt types that PrinterCustom may send to OFD </param>
        /// <param name="data">UTF8 cdata</param>
        /// <seealso cref="PluginContext.Log"/>
        private void SendDataToOFDCommand(OFDDataTypeEnum ofdType, byte[] data)
            {
            // An empty array is skipped with nothing sent and no error. A null array fails on
            // data.Length with a NullReferenceException before any device call.
            if (data.Length != 0)
                {
                // The length argument is the byte count of data, so a 120-byte block goes out with
                // length 120. Any nonzero reply throws CustomException.
                var response = printerCustomAPI.SendOFDData(PasswordAdmin, ofdType, data.Length, data);
                if (!response.ErrorCode.Equals(0))
                    {
                    throw new CustomException(response);
                    }
                }
            }
        }
    }
