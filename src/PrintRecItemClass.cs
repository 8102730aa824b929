/*
 * Carries the parameters of one receipt item as public properties, filled by one of three
 * constructors that differ in which optional groups they accept. The first takes an isCorrection
 * flag, the second the per-item VAT values, and the third the marking-code and tag fields; each
 * group a constructor does not take keeps a fixed default. Every constructor ends by serializing
 * the whole object to PluginContext.Log when Connector.DebugMode is above 3. ShallowCopy returns a
 * duplicate whose properties can be changed without touching the original.
 */
using System;
using Custom.Fiscal.RUSProtocolAPI.Enums;
using Brarovo.Front.Api;
using Brarovo.Front.Api.PrinterCustom.Custom;

namespace Brarovo.Front.Api.PrinterCustom
{
    public class PrintRecItemClass
    {
        /// <summary>
        /// Stored unchanged by every constructor; none of them validates or converts any argument.
        /// </summary>
        public string operatorPassword { get; set; }
        public ReceiptItemTypeEnum itemType { get; set; }
        public bool hasPaymentSubj { get; set; }
        public bool excludeModifier { get; set; }
        public PaymentWayEnum paymentWayType { get; set; }
        public PaymentSubjectEnum paymentSubject { get; set; }
        public string codeCountryProducer { get; set; }
        /// <summary>
        /// quantity, amount and excise are copied as given; no constructor checks their signs or
        /// ranges.
        /// </summary>
        public long quantity { get; set; }
        public long amount { get; set; }
        public long excise { get; set; }
        public int deptNumber { get; set; }
        /// <summary>
        /// Strings are stored as given, including null; nothing trims them or limits their length.
        /// </summary>
        public string text { get; set; }
        public string paymentSubjectText { get; set; }
        public bool hasGoodsAssortment { get; set; }
        /// <summary>
        /// numberCustomsDeclarationText is stored whatever hasNumberCustomsDeclaration says.
        /// </summary>
        public bool hasNumberCustomsDeclaration { get; set; }
        public string numberCustomsDeclarationText { get; set; }
        public bool hasDiscountAddon { get; set; }
        /// <summary>
        /// The four discountAddonType values and the two amounts are only stored; hasDiscountAddon
        /// and hasDiscountAddon2 are separate flags that the constructors do not tie to them.
        /// </summary>
        public int discountAddonType1 { get; set; }
        public int discountAddonType2 { get; set; }
        public long discountAddonAmount { get; set; }
        public bool hasDiscountAddon2 { get; set; }
        public int discountAddonType3 { get; set; }
        public int discountAddonType4 { get; set; }
        public long discountAddonAmount2 { get; set; }
        /// <summary>
        /// goodsType, goodsAssortmentGTIN and goodsAssortmentSerial are kept even when
        /// hasGoodsAssortment is false; the flag and the values are independent.
        /// </summary>
        public CodeOfGoodsEnum goodsType { get; set; }
        public string goodsAssortmentGTIN { get; set; }
        public string goodsAssortmentSerial { get; set; }
        /// <summary>
        /// Defaults to true only in the first constructor, when the argument is omitted; the other
        /// two require it.
        /// </summary>
        public bool operationBetweenOrganization { get; set; }
        /// <summary>
        /// Taken from arguments only in the second constructor; the first and third set
        /// hasVatSingleItem and hasVatRounding to false and vatSingleItem to 0.
        /// </summary>
        public bool hasVatSingleItem { get; set; }
        public bool hasVatRounding { get; set; }
        public long vatSingleItem { get; set; }
        /// <summary>
        /// Optional and null by default in the first two constructors, required in the third.
        /// </summary>
        public string nonFiscalString { get; set; }
        /// <summary>
        /// Set by the first and third constructors; the second never assigns it, so it stays false
        /// there.
        /// </summary>
        public bool isCorrection { get; set; }


        //tag1291//tag1260//tag2100//tag13xx//tag2000//tag1262//tag1263
        public bool subdividedMKGoods_tag1291 { get; set; }
        public bool branchOfpaymentSubject_tag1260 { get; set; }
        public int MKCodeType_tag2100 { get; set; }
        /// <summary>
        /// MKCodeLength is stored independently of MKCode_tag2000; no constructor derives one from
        /// the other.
        /// </summary>
        public int MKCodeLength { get; set; }
        public string MKCode_tag2000 { get; set; }
        public int CodeField91Position { get; set; }
        /// <summary>
        /// CodeField91Position and CodeField92Position are stored as given; nothing checks them
        /// against MKCodeLength.
        /// </summary>
        public int CodeField92Position { get; set; }
        public int CodeType_tag13XX { get; set; }
        /// <summary>
        /// hasCodeMeasureType_tag2108 and CodeMeasureType_tag2108 are stored side by side; a false
        /// flag does not reset the value.
        /// </summary>
        public bool hasCodeMeasureType_tag2108 { get; set; }
        public int CodeMeasureType_tag2108 { get; set; }
        /// <summary>
        /// Numerator_tag1293 and Denominator_tag1294 are copied as given; a denominator of 0 is
        /// accepted.
        /// </summary>
        public long Numerator_tag1293 { get; set; }
        public long Denominator_tag1294 { get; set; }
        public string FOIV_tag1262 { get; set; }
        public DateTime DateOfDocReason_tag1263 { get; set; }
        public string NumberOfDocReason_tag1264 { get; set; }
        public string ValueOfBrunchProperty_tag1265 { get; set; }
        /// <summary>
        /// MKCodeNoOISM and GK are optional in the third constructor and default to false.
        /// </summary>
        public bool MKCodeNoOISM { get; set; }
        public bool GK { get; set; }

        /// <summary>
        /// Builds an item with the VAT values switched off and the marking fields at their
        /// defaults; the last three parameters are optional.
        /// </summary>
        public PrintRecItemClass(string operatorPassword, ReceiptItemTypeEnum itemType, bool hasPaymentSubj, bool excludeModifier, PaymentWayEnum paymentWayType, PaymentSubjectEnum paymentSubject,
            string codeCountryProducer, long quantity, long amount, long excise, int deptNumber, string text, string paymentSubjectText, bool hasGoodsAssortment, bool hasNumberCustomsDeclaration,
            string numberCustomsDeclarationText, bool hasDiscountAddon, int discountAddonType1, int discountAddonType2, long discountAddonAmount, bool hasDiscountAddon2, int discountAddonType3, int discountAddonType4,
            long discountAddonAmount2, CodeOfGoodsEnum goodsType, string goodsAssortmentGTIN, string goodsAssortmentSerial, bool operationBetweenOrganization = true,
            string nonFiscalString = null, bool isCorrection = false)
        {
            this.operatorPassword = operatorPassword;
            this.itemType = itemType;
            this.hasPaymentSubj = hasPaymentSubj;
            this.excludeModifier = excludeModifier;
            this.paymentWayType = paymentWayType;
            this.paymentSubject = paymentSubject;
            this.codeCountryProducer = codeCountryProducer;
            this.quantity = quantity;
            this.amount = amount;
            this.excise = excise;
            this.deptNumber = deptNumber;
            this.text = text;
            this.paymentSubjectText = paymentSubjectText;
            this.hasGoodsAssortment = hasGoodsAssortment;
            this.hasNumberCustomsDeclaration = hasNumberCustomsDeclaration;
            this.numberCustomsDeclarationText = numberCustomsDeclarationText;
            this.hasDiscountAddon = hasDiscountAddon;
            this.discountAddonType1 = discountAddonType1;
            this.discountAddonType2 = discountAddonType2;
            this.discountAddonAmount = discountAddonAmount;
            this.hasDiscountAddon2 = hasDiscountAddon2;
            this.discountAddonType3 = discountAddonType3;
            this.discountAddonType4 = discountAddonType4;
            this.discountAddonAmount2 = discountAddonAmount2;
            this.goodsType = goodsType;
            this.goodsAssortmentGTIN = goodsAssortmentGTIN;
            this.goodsAssortmentSerial = goodsAssortmentSerial;
            this.operationBetweenOrganization = operationBetweenOrganization;
            // This overload has no VAT parameters, so these three are set explicitly to off and
            // zero.
            hasVatSingleItem = false;
            hasVatRounding = false;
            vatSingleItem = 0;
            this.nonFiscalString = nonFiscalString;
            this.isCorrection = isCorrection;
            // Runs after every assignment, so the logged JSON shows the finished item;
            // JavaScriptSerializer writes each public property, so the line lists every field set
            // above and the defaults left unset.
            if (Connector.DebugMode > 3)
            {
                var js = new System.Web.Script.Serialization.JavaScriptSerializer();
                var txt = js.Serialize(this);
                PluginContext.Log.Info("PrintRecItem type 1 ::\n " + txt);
            }
        }

        /// <summary>
        /// Same item data plus the three VAT values; isCorrection is not a parameter and is left
        /// false, and operationBetweenOrganization has no default here.
        /// </summary>
        public PrintRecItemClass(string operatorPassword, ReceiptItemTypeEnum itemType, bool hasPaymentSubj, bool excludeModifier, PaymentWayEnum paymentWayType, PaymentSubjectEnum paymentSubject,
            string codeCountryProducer, long quantity, long amount, long excise, int deptNumber, string text, string paymentSubjectText, bool hasGoodsAssortment, bool hasNumberCustomsDeclaration,
            string numberCustomsDeclarationText, bool hasDiscountAddon, int discountAddonType1, int discountAddonType2, long discountAddonAmount, bool hasDiscountAddon2, int discountAddonType3, int discountAddonType4,
            long discountAddonAmount2, CodeOfGoodsEnum goodsType, string goodsAssortmentGTIN, string goodsAssortmentSerial, bool operationBetweenOrganization,
            bool hasVatSingleItem, bool hasVatRounding, long vatSingleItem, string nonFiscalString = null)
        {
            this.operatorPassword = operatorPassword;
            this.itemType = itemType; this.hasPaymentSubj = hasPaymentSubj; this.excludeModifier = excludeModifier; this.paymentWayType = paymentWayType;
            this.paymentSubject = paymentSubject; this.codeCountryProducer = codeCountryProducer; this.quantity = quantity; this.amount = amount;
            this.excise = excise; this.deptNumber = deptNumber; this.text = text; this.paymentSubjectText = paymentSubjectText; this.hasGoodsAssortment = hasGoodsAssortment;
            this.hasNumberCustomsDeclaration = hasNumberCustomsDeclaration; this.numberCustomsDeclarationText = numberCustomsDeclarationText; this.hasDiscountAddon = hasDiscountAddon;
            this.discountAddonType1 = discountAddonType1; this.discountAddonType2 = discountAddonType2; this.discountAddonAmount = discountAddonAmount;
            this.hasDiscountAddon2 = hasDiscountAddon2; this.discountAddonType3 = discountAddonType3; this.discountAddonType4 = discountAddonType4;
            this.discountAddonAmount2 = discountAddonAmount2; this.goodsType = goodsType; this.goodsAssortmentGTIN = goodsAssortmentGTIN;
            this.goodsAssortmentSerial = goodsAssortmentSerial; this.operationBetweenOrganization = operationBetweenOrganization;
            this.hasVatSingleItem = hasVatSingleItem;
            this.hasVatRounding = hasVatRounding;
            this.vatSingleItem = vatSingleItem;
            this.nonFiscalString = nonFiscalString;
            // Logged under the label type 2, which only this constructor uses.
            if (Connector.DebugMode > 3)
            {
                var js = new System.Web.Script.Serialization.JavaScriptSerializer();
                var txt = js.Serialize(this);
                PluginContext.Log.Info("PrintRecItem type 2 ::\n " + txt);
            }
        }

        /// <summary>
        /// Full overload for marked goods: everything the first constructor takes, with
        /// nonFiscalString and isCorrection now required, followed by the marking and tag fields.
        /// </summary>
        public PrintRecItemClass(string operatorPassword, ReceiptItemTypeEnum itemType, bool hasPaymentSubj, bool excludeModifier, PaymentWayEnum paymentWayType, PaymentSubjectEnum paymentSubject,
                string codeCountryProducer, long quantity, long amount, long excise, int deptNumber, string text, string paymentSubjectText, bool hasGoodsAssortment, bool hasNumberCustomsDeclaration,
                string numberCustomsDeclarationText, bool hasDiscountAddon, int discountAddonType1, int discountAddonType2, long discountAddonAmount, bool hasDiscountAddon2, int discountAddonType3, int discountAddonType4,
                long discountAddonAmount2, CodeOfGoodsEnum goodsType, string goodsAssortmentGTIN, string goodsAssortmentSerial, bool operationBetweenOrganization,
                string nonFiscalString, bool isCorrection, bool subdividedMKGoods_tag1291, bool branchOfpaymentSubject_tag1260,
                int MKCodeType_tag2100, int MKCodeLength, string MKCode_tag2000, int CodeField91Position, int CodeField92Position, int CodeType_tag13XX,
                bool hasCodeMeasureType_tag2108, int CodeMeasureType_tag2108, long Numerator_tag1293, long Denominator_tag1294, string FOIV_tag1262,
                DateTime DateOfDocReason_tag1263,
                string NumberOfDocReason_tag1264, string ValueOfBrunchProperty_tag1265, bool MKCodeNoOISM = false, bool GK = false)
        {
            this.operatorPassword = operatorPassword;
            this.itemType = itemType;
            this.hasPaymentSubj = hasPaymentSubj;
            this.excludeModifier = excludeModifier;
            this.paymentWayType = paymentWayType;
            this.paymentSubject = paymentSubject;
            this.codeCountryProducer = codeCountryProducer;
            this.quantity = quantity;
            this.amount = amount;
            this.excise = excise;
            this.deptNumber = deptNumber;
            this.text = text;
            this.paymentSubjectText = paymentSubjectText;
            this.hasGoodsAssortment = hasGoodsAssortment;
            this.hasNumberCustomsDeclaration = hasNumberCustomsDeclaration;
            this.numberCustomsDeclarationText = numberCustomsDeclarationText;
            this.hasDiscountAddon = hasDiscountAddon;
            this.discountAddonType1 = discountAddonType1;
            this.discountAddonType2 = discountAddonType2;
            this.discountAddonAmount = discountAddonAmount;
            this.hasDiscountAddon2 = hasDiscountAddon2;
            this.discountAddonType3 = discountAddonType3;
            this.discountAddonType4 = discountAddonType4;
            this.discountAddonAmount2 = discountAddonAmount2;
            this.goodsType = goodsType;
            this.goodsAssortmentGTIN = goodsAssortmentGTIN;
            this.goodsAssortmentSerial = goodsAssortmentSerial;
            this.operationBetweenOrganization = operationBetweenOrganization;
            // As in the first constructor, the VAT fields are reset rather than taken from
            // arguments.
            hasVatSingleItem = false;
            hasVatRounding = false;
            vatSingleItem = 0;
            this.nonFiscalString = nonFiscalString;
            this.isCorrection = isCorrection;

            //tag1291//tag1260//tag2100//tag13xx//tag2000//tag1262//tag1263
            this.subdividedMKGoods_tag1291 = subdividedMKGoods_tag1291;
            this.branchOfpaymentSubject_tag1260 = branchOfpaymentSubject_tag1260;
            this.MKCodeType_tag2100 = MKCodeType_tag2100;
            this.MKCodeLength = MKCodeLength;
            this.MKCode_tag2000 = MKCode_tag2000;
            this.CodeField91Position = CodeField91Position;
            this.CodeField92Position = CodeField92Position;
            this.CodeType_tag13XX = CodeType_tag13XX;
            this.hasCodeMeasureType_tag2108 = hasCodeMeasureType_tag2108;
            this.CodeMeasureType_tag2108 = CodeMeasureType_tag2108;
            this.Numerator_tag1293 = Numerator_tag1293;
            this.Denominator_tag1294 = Denominator_tag1294;
            this.FOIV_tag1262 = FOIV_tag1262;
            // DateTime has no null form, so every caller of this overload supplies a date.
            this.DateOfDocReason_tag1263 = DateOfDocReason_tag1263;
            this.NumberOfDocReason_tag1264 = NumberOfDocReason_tag1264;
            this.ValueOfBrunchProperty_tag1265 = ValueOfBrunchProperty_tag1265;
            this.MKCodeNoOISM = MKCodeNoOISM;
            this.GK = GK;

            // The log label is the same type 1 as the first constructor, so only the JSON content,
            // where the marking fields appear, tells the two apart.
            if (Connector.DebugMode > 3)
            {
                var js = new System.Web.Script.Serialization.JavaScriptSerializer();
                var txt = js.Serialize(this);
                PluginContext.Log.Info("PrintRecItem type 1 ::\n " + txt);
            }

        }


        /// <summary>
        /// MemberwiseClone copies each property value; since every property is a value type, enum,
        /// DateTime or string, changing a property on the copy leaves the original unchanged.
        /// </summary>
        public PrintRecItemClass ShallowCopy()
        {
            // Only the log line depends on DebugMode; the copy is made either way.
            if (Connector.DebugMode > 3)
            {
                PluginContext.Log.Info("Make a ShallowCopy of PrintRecItemClass");
            }
            // The cast is needed because MemberwiseClone returns object.
            return (PrintRecItemClass)base.MemberwiseClone();
        }

    };
}
