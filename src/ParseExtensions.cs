using System;

namespace Brarovo.Front.Api.PrinterCustom
{
    static class ParseExtensions
    {
        /// <summary>
        /// Case is ignored; null or any text other than true or false returns defaultValue.
        /// </summary>
        public static bool ToBoolOrDefault(this string value, bool defaultValue = false)
        {
            bool autoTryParaValue;
            if (!bool.TryParse(value?.ToLower(), out autoTryParaValue))
            {
                return defaultValue;
            }

            return autoTryParaValue;
        }
    }
}
