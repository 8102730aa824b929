/*
 * Maps front-side document type codes and correction reasons onto the fiscal library's correction
 * enums and a label string. Each mapper starts from a default and overwrites it only for a
 * matching case, so unknown or null input returns the default instead of throwing.
 */
using System;
using Brarovo.Front.Api.UI;
using Custom.Fiscal.RUSProtocolAPI;
using Custom.Fiscal.RUSProtocolAPI.Enums;


namespace Brarovo.Front.Api.PrinterCustom.Custom
    {
    /// <summary>
    /// Коннектор (драйвер) ККТ
    /// </summary>
    internal sealed partial class Connector : MarshalByRefObject, IDisposable
        {
        #region Common
        /// <summary>
        /// Payment and Refund map to the type-1 corrections, and Deposit and Withdrawal to the
        /// type-2 ones. Payment and Deposit map to prihod, and Refund and Withdrawal to rashod.
        /// Null or an unlisted type falls back to rtPrihodCorrection2, the same value Deposit gets.
        /// Example: Refund, as its int value, gives rtRashodCorrection1.
        /// </summary>
        CorrectionReceiptTypeEnum ConvertCorrectionDocumentCorrectionReceiptType(int? documentType)
            {
            CorrectionReceiptTypeEnum resultCorrectionReceiptType = CorrectionReceiptTypeEnum.rtPrihodCorrection2;

            if (documentType.HasValue)
                {
                switch (documentType)
                    {
                    case (int)Data.Common.DocumentType.Payment:
                        resultCorrectionReceiptType = CorrectionReceiptTypeEnum.rtPrihodCorrection1;
                        break;

                    case (int)Data.Common.DocumentType.Refund:
                        resultCorrectionReceiptType = CorrectionReceiptTypeEnum.rtRashodCorrection1;
                        break;

                    case (int)Data.Common.DocumentType.Deposit:
                        resultCorrectionReceiptType = CorrectionReceiptTypeEnum.rtPrihodCorrection2;
                        break;

                    case (int)Data.Common.DocumentType.Withdrawal:
                        resultCorrectionReceiptType = CorrectionReceiptTypeEnum.rtRashodCorrection2;
                        break;
                    }
                }

            return resultCorrectionReceiptType;
            }

        /// <summary>
        /// Only Deposit and Withdrawal produce a label. Payment, Refund, any other code and null
        /// all return the initial empty string.
        /// </summary>
        string ConvertCorrectionDocumentString(int? documentType)
            {

            string resultCorrectionString = "";

            if (documentType.HasValue)
                {
                switch (documentType)
                    {
                    case (int)Data.Common.DocumentType.Deposit:
                        resultCorrectionString = resultCorrectionString = "Коррекция прихода";
                        break;

                    case (int)Data.Common.DocumentType.Withdrawal:
                        resultCorrectionString = "Коррекция расхода";
                        break;
                    }
                }

            return resultCorrectionString;
            }

        /// <summary>
        /// SelfEmployed gives Type_0 and Instruction gives Type_1. Any other reason also falls to
        /// Type_0, so the result alone cannot tell it apart from SelfEmployed.
        /// </summary>
        CorrectionTypeEnum ConvertCorrectionReasonToCorrectionTypeEnum(Brarovo.Front.Api.Data.Device.Tasks.CorrectionReason correctionReason)
            {
            var returnValue = CorrectionTypeEnum.Type_0;

            switch (correctionReason)
                {
                case (Brarovo.Front.Api.Data.Device.Tasks.CorrectionReason.SelfEmployed):
                    returnValue = CorrectionTypeEnum.Type_0;
                    break;
                case (Brarovo.Front.Api.Data.Device.Tasks.CorrectionReason.Instruction):
                    returnValue = CorrectionTypeEnum.Type_1;
                    break;
                }

            return returnValue;
            }

        #endregion
        }
    }
