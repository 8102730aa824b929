/*
 * Provides two extension helpers for logging: ByteToString renders a byte array as space-separated
 * hex pairs, and Debug writes any object to the log as JSON when Connector.DebugMode exceeds a
 * given level.
 */
using System;
using System.Security.Policy;

namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    /// <summary>
    /// ByteToString turns {0x0A, 0xFF} into "0A FF" by replacing the dashes that BitConverter
    /// inserts; an empty array gives an empty string.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Конвертировать byte[] в String
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static String ByteToString(this Byte[] bytes) => BitConverter.ToString(bytes).Replace("-", " ");

    }

    internal static class braratroExtensions
    {
        /// <summary>
        /// Запись в лог данных объекта
        /// </summary>
        /// <param name="log"></param>
        /// <param name="data"></param>
        /// <param name="logLevel"></param>
        /// <param name="className"></param>
        /// <param name="lineNumber"></param>
        /// <param name="filename"></param>
        public static void Debug(this ILog log, object data, int logLevel = 2, [System.Runtime.CompilerServices.CallerMemberName] string className = "", [System.Runtime.CompilerServices.CallerLineNumber] long lineNumber = 0, [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            // With the default logLevel of 2, output appears only at DebugMode 3 or higher.
            // className, lineNumber and filename are filled in at the call site with the caller's
            // member name, line and source path.
            if (Connector.DebugMode > logLevel)
            {
                string serialized = Newtonsoft.Json.JsonConvert.SerializeObject(data, jsonSerializerSettings);
                log.Info($"(DEBUG) {className} (file:{System.IO.Path.GetFileName(filename)} , line {lineNumber}) :: {serialized}");
            }
        }
        /// <summary>
        /// Ignoring reference loops lets objects that refer back to themselves be serialized
        /// instead of throwing.
        /// </summary>
        private static readonly Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore };
    }
}
