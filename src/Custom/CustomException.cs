/*
 * Turns printer driver failures into DeviceException. The first constructor gets a fixed text for
 * the error code from GetResultByErrorCode and picks detail lines based on the response's runtime
 * type. It can log all of this with the caller's location, then throws a DeviceException that
 * carries the code, the description and the details. The second constructor logs only the caller's
 * location and throws a DeviceException that wraps a plain message. Both constructors end in a
 * throw statement.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    [Serializable]
    public sealed class CustomException : DeviceException
    {
        /// <summary>
        /// This constructor never returns an instance. It logs and then throws a DeviceException
        /// carrying the printer error code, so callers see DeviceException. The caller attributes
        /// fill in method, file and line for the log entry.
        /// </summary>
        public CustomException(APIBaseResponse responseCode, bool writeLog = true, [CallerMemberName] string calledMethod = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // This text goes only into the log line, not into the thrown message. For example,
            // code 117 maps to the administrator-password text, and any unmapped code gives an
            // empty string, which leaves a blank line in the log.
            var error = GetResultByErrorCode(responseCode.ErrorCode);
            var message = new List<string>();

            // Code 2083 gets its detail lines from the marking-code check response below.
            switch (responseCode.ErrorCode)
            {
                case 2083:
                    break;
            }

            // Details are chosen by comparing the runtime type's simple name with nameof, so only
            // exact types match. A subclass has its own name and gets no detail lines.
            string responseCodeType = responseCode.GetType().Name;

            switch (responseCodeType)
            {
                case nameof(APICheckMKResponse):
                    var response = (APICheckMKResponse) responseCode;
                    // Only code 2083 adds lines: a marking-code check heading and the string form
                    // of AdditionalErrorReason.
                    if (response.ErrorCode == 2083)
                    {
                        message.Add("Ошибка проверки Кода Маркировки");
                        message.Add(response.AdditionalErrorReason.ToString());
                    }
                    break;
                case nameof(APIPrinterStatusResponse):
                    APIPrinterStatusResponse statusResponse = (APIPrinterStatusResponse) responseCode;
                    // The flags are read only when PrinterError is set; otherwise the detail list
                    // stays empty. For example, PrinterError, CoverOpen and PaperPresent=false
                    // give three entries: printer error, cover open and no paper.
                    if (statusResponse.PrinterError)
                    {
                        message.Add("Ошибка принтера");
                        if (statusResponse.CoverOpen)
                        {
                            message.Add("Крышка открыта");
                        }
                        if (statusResponse.CutterError)
                        {
                            message.Add("Сбой ножа");
                        }
                        if (statusResponse.DateNotSet)
                        {
                            message.Add("Не установлена дата");
                        }
                        // DayOpen, PaperPresent and Serialized report a good state when true, so
                        // these lines are added when the flags are false.
                        if (statusResponse.DayOpen == false) 
                        {
                            message.Add("Смена не открыта");
                        }
                        if (statusResponse.FWUpdateWaiting)
                        {
                            message.Add("Ожидание обновления");
                        }
                        if (statusResponse.HWInitJumperOn)
                        {
                            message.Add("Требуется инициализация ККТ");
                        }
                        if (statusResponse.PaperJam)
                        {
                            message.Add("Замятие бумаги");
                        }
                        if (statusResponse.PaperNearEnd)
                        {
                            message.Add("Бумага почти закончилась");
                        }
                        if (!statusResponse.PaperPresent)
                        {
                            message.Add("Отсутствует бумага");
                        }
                        if (statusResponse.PrinterIdle)
                        {
                            message.Add("Состояние ожидания");
                        }
                        if (statusResponse.Printing)
                        {
                            message.Add("Идёт печать");
                        }
                        if (statusResponse.ResetNeeded)
                        {
                            message.Add("Требуется сброс");
                        }
                        if (!statusResponse.Serialized)
                        {
                            message.Add("Не установлен заводской номер");
                        }
                    }
                    break;
            }

            // With writeLog false, logging is skipped but the exception is still thrown.
            if (writeLog)
            {
                PluginContext.Log.Error($"Метод : {calledMethod}, строка {sourceLineNumber}, файл {sourceFilePath}\r\n{error}\r\nКод ошибки : {responseCode.ErrorCode}\r\nСообщение : {responseCode.ErrorDescription}\r\n{string.Join(", ", message.ToArray())}");
            }

            // The details are joined with ", " and followed by a space; with no details the
            // message ends in a quote, a newline and a space.
            throw new DeviceException(responseCode.ErrorCode, "Сбой в работе принтера. Ошибка '" + responseCode.ErrorDescription + "'.\n" + string.Join(", ", message.ToArray()) + " ");
        }

        public CustomException(string errorMessage, [CallerMemberName] string calledMethod = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            // errorMessage is not logged here; it appears only in the thrown exception, which
            // carries no error code.
            PluginContext.Log.Error($"Сбой в методе {calledMethod}, строка {line}, {file}");
            throw new DeviceException("Сбой в работе плагина.\n" + errorMessage);
        }

        /// <summary>
        /// Only codes 5, 101, 105 and 117 have texts; any other code returns the initial empty
        /// string.
        /// </summary>
        private string GetResultByErrorCode(int errorCode)
        {
            string e = "";

            switch (errorCode)
            {
                case 5:
                    e = "Ошибка открытия порта принтера";
                    break;
                case 101:
                    e = "Не могу посчитать НДС";
                    break;
                case 105:
                    e = "В команде указаны некорректные параметры";
                    break;
                case 117:
                    e = "Неверный пароль администратора";
                    break;
            }

            return e;
        }
    }
}
