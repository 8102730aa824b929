// Stand-in for the Custom printer's protocol library (simulated printer), not the real library.
// The in-memory printer: one per endpoint (COM port name or address:port) for the life of the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Custom.Fiscal.RUSProtocolAPI.Enums;

namespace Custom.Fiscal.RUSProtocolAPI
{
    /// <summary>Answer codes of the simulated printer.</summary>
    internal static class Errors
    {
        internal const int NotConnected = 4;
        internal const int PortError = 5;
        internal const int BadParameters = 105;
        internal const int WrongPassword = 117;
        internal const int ShiftAlreadyOpen = 1101;
        internal const int ShiftClosed = 1102;
        internal const int DocumentOpen = 1201;
        internal const int NoDocument = 1202;
        internal const int NoItem = 1203;
        internal const int NotEnoughCash = 1301;
        internal const int NonCashOverpaid = 1302;
        internal const int MarkingNotConfirmed = 0x823;
        internal const int MarkingPending = 3501;

        internal static string Describe(int code)
        {
            switch (code)
            {
                case 0: return "OK";
                case NotConnected: return "Нет соединения с принтером";
                case PortError: return "Ошибка открытия порта принтера";
                case BadParameters: return "В команде указаны некорректные параметры";
                case WrongPassword: return "Неверный пароль администратора";
                case ShiftAlreadyOpen: return "Смена уже открыта";
                case ShiftClosed: return "Смена закрыта";
                case DocumentOpen: return "Уже открыт другой документ";
                case NoDocument: return "Нет открытого документа нужного типа";
                case NoItem: return "Позиция не найдена";
                case NotEnoughCash: return "Недостаточно наличных в денежном ящике";
                case NonCashOverpaid: return "Безналичная оплата превышает сумму чека";
                case MarkingNotConfirmed: return "Код маркировки не прошёл проверку, нужно подтверждение";
                case MarkingPending: return "Коды маркировки ждут подтверждения";
                default: return "Ошибка " + code;
            }
        }
    }

    /// <summary>
    /// State and rules of one simulated printer. Amounts are kopecks, quantities thousandths,
    /// percents hundredths. Callers hold a lock on the instance.
    /// </summary>
    internal sealed class SimulatedPrinter
    {
        private static readonly Dictionary<string, SimulatedPrinter> Printers =
            new Dictionary<string, SimulatedPrinter>(StringComparer.OrdinalIgnoreCase);

        private static readonly string[] ChequeKinds = { "ПРИХОД", "ВОЗВРАТ ПРИХОДА", "РАСХОД", "ВОЗВРАТ РАСХОДА" };
        private static readonly string[] TenderNames = { "НАЛИЧНЫМИ", "БЕЗНАЛИЧНЫМИ", "АВАНСОМ", "КРЕДИТОМ", "ВСТРЕЧНЫМ ПРЕДОСТАВЛЕНИЕМ" };
        private static readonly Regex MarkingCode = new Regex(@"^01\d{14}21[^\u001d]+");

        private enum DocKind
        {
            None,
            Fiscal,
            Correction,
            NonFiscal
        }

        private sealed class Line
        {
            public long Quantity;
            public long Price;
            public int Dept;
            public string Text;
            public long Sum;
        }

        private readonly List<Line> lines = new List<Line>();
        private readonly List<KeyValuePair<OFDDataTypeEnum, byte[]>> ofdData = new List<KeyValuePair<OFDDataTypeEnum, byte[]>>();
        private DocKind doc;
        private int docRow;
        private long subtotalAdjustment;
        private Line pending;
        private DateTime shiftOpenedAt;
        private List<string> docTape;
        private List<string> lastDocTape;

        private SimulatedPrinter(string endpoint)
        {
            Endpoint = endpoint;
            // The serial number and the fiscal drive number are made from a hash of the endpoint
            // text, so the same endpoint gets the same numbers on every run; a real printer
            // reports numbers stored in its own hardware.
            SerialNumber = (Hash("kkt|" + endpoint) % 10000000000UL).ToString("D10");
            FnNumber = "9999" + (Hash("fn|" + endpoint) % 1000000000000UL).ToString("D12");
            for (int row = 0; row < Operators.Length; row++)
            {
                Operators[row] = new APIOperator { Code = row, Description = "", TinCashier = "" };
            }
        }

        internal string Endpoint { get; }
        internal string AdminPassword { get; } = "888888";
        internal string SerialNumber { get; }
        internal string FnNumber { get; }
        internal bool ShiftOpen { get; private set; }

        /// <summary>Number of the open shift, or of the next one while closed.</summary>
        internal int ShiftNumber { get; private set; } = 1;
        internal long Cash { get; private set; }

        /// <summary>[cheque kind: sale, sale return, purchase, purchase return, tender: cash, card, advance, credit, counter-representation].</summary>
        internal long[,] DayTotals { get; } = new long[4, 5];
        internal int LastDocumentNumber { get; private set; }
        internal long LastFiscalSign { get; private set; }
        internal int LastReceiptNumber { get; private set; }
        internal long LastReceiptAmount { get; private set; }
        internal DateTime LastReceiptDate { get; private set; }

        /// <summary>Fiscal documents (number, date) not sent: the OFD is never reachable.</summary>
        internal List<KeyValuePair<int, DateTime>> Unsent { get; } = new List<KeyValuePair<int, DateTime>>();

        /// <summary>Operator table, rows 1-10 (row 0 unused).</summary>
        internal APIOperator[] Operators { get; } = new APIOperator[11];

        /// <summary>The cashier of operator row 2, as documents print it.</summary>
        private string CashierLine => ("Кассир: " + Operators[2].Description + " " + Operators[2].TinCashier).TrimEnd();

        internal APITkRow[] Header { get; set; } = new APITkRow[0];

        internal int ShiftStatus => !ShiftOpen ? 0 : DateTime.Now - shiftOpenedAt > TimeSpan.FromHours(24) ? 2 : 1;
        internal bool FiscalInProgress => doc == DocKind.Fiscal || doc == DocKind.Correction;
        internal bool NonFiscalInProgress => doc == DocKind.NonFiscal;
        internal int ReceiptStep => !FiscalInProgress ? 0 : lines.Count == 0 ? 1 : 2;
        internal long Subtotal => FiscalInProgress ? lines.Sum(l => l.Sum) + subtotalAdjustment : 0;

        internal static SimulatedPrinter For(string endpoint)
        {
            lock (Printers)
            {
                if (!Printers.TryGetValue(endpoint, out SimulatedPrinter printer))
                {
                    printer = new SimulatedPrinter(endpoint);
                    Printers.Add(endpoint, printer);
                }
                return printer;
            }
        }

        internal static bool MarkingCodePasses(string code)
        {
            // In this stub, a marking code passes only a local pattern check: it must start with
            // 01 and 14 digits, then 21 and at least one character other than the group separator.
            // Nothing is sent to the fiscal drive or to the marking system, as a real check does.
            return code != null && MarkingCode.IsMatch(code);
        }

        /// <summary>One line of paper tape, written to standard output.</summary>
        internal void Print(string text)
        {
            Console.WriteLine("[ККТ " + Endpoint + "] " + text);
            docTape?.Add(text);
        }

        internal int OpenShift()
        {
            if (ShiftOpen) return Errors.ShiftAlreadyOpen;
            if (doc != DocKind.None) return Errors.DocumentOpen;
            ShiftOpen = true;
            shiftOpenedAt = DateTime.Now;
            BeginDocument("ОТЧЁТ ОБ ОТКРЫТИИ СМЕНЫ");
            FinishFiscalDocument(0);
            return 0;
        }

        internal int CloseShift(bool cashDrawerInfo)
        {
            if (!ShiftOpen) return Errors.ShiftClosed;
            if (doc != DocKind.None) return Errors.DocumentOpen;
            BeginDocument("ОТЧЁТ О ЗАКРЫТИИ СМЕНЫ");
            PrintTotals(cashDrawerInfo);
            FinishFiscalDocument(0);
            ShiftOpen = false;
            ShiftNumber++;
            Array.Clear(DayTotals, 0, DayTotals.Length);
            return 0;
        }

        internal int XReport(bool cashDrawerInfo)
        {
            if (doc != DocKind.None) return Errors.DocumentOpen;
            Print("X-ОТЧЁТ, смена №" + ShiftNumber + (ShiftOpen ? " открыта" : " закрыта"));
            PrintTotals(cashDrawerInfo);
            Print(DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
            return 0;
        }

        internal int SettlementReport()
        {
            if (doc != DocKind.None) return Errors.DocumentOpen;
            BeginDocument("ОТЧЁТ О ТЕКУЩЕМ СОСТОЯНИИ РАСЧЁТОВ");
            PrintUnsent();
            FinishFiscalDocument(0);
            return 0;
        }

        internal int OpenCheque(ReceiptTypeEnum type, TaxCodeEnum tax)
        {
            // ReceiptTypeEnum is declared in the order of ChequeKinds.
            if (type < ReceiptTypeEnum.Sale || type > ReceiptTypeEnum.PurchaseReturn) return Errors.BadParameters;
            return OpenFiscal(DocKind.Fiscal, (int)type, "КАССОВЫЙ ЧЕК, " + ChequeKinds[(int)type], tax);
        }

        internal int OpenCorrection(CorrectionReceiptTypeEnum type, TaxCodeEnum tax, CorrectionTypeEnum kind, string number, DateTime date)
        {
            bool income = type == CorrectionReceiptTypeEnum.rtPrihodCorrection1 || type == CorrectionReceiptTypeEnum.rtPrihodCorrection2
                || type == CorrectionReceiptTypeEnum.IncomeIndependentCalculation;
            int row = income ? 0 : 2;
            int code = OpenFiscal(DocKind.Correction, row, "ЧЕК КОРРЕКЦИИ, " + ChequeKinds[row], tax);
            if (code == 0)
            {
                Print((kind == CorrectionTypeEnum.Type_1 ? "По предписанию" : "Самостоятельно") + ", документ " + number + " от " + date.ToString("dd.MM.yyyy"));
            }
            return code;
        }

        internal int OpenNonFiscal()
        {
            if (doc != DocKind.None) return Errors.DocumentOpen;
            doc = DocKind.NonFiscal;
            docTape = null;
            Print("--- НЕФИСКАЛЬНЫЙ ДОКУМЕНТ ---");
            return 0;
        }

        internal int CloseNonFiscal()
        {
            if (doc != DocKind.NonFiscal) return Errors.NoDocument;
            doc = DocKind.None;
            Print("--- КОНЕЦ НЕФИСКАЛЬНОГО ДОКУМЕНТА ---");
            return 0;
        }

        /// <summary>
        /// Adds a line: quantity x price / 1000, then up to two discounts/markups (part 1 markup,
        /// 0 discount; type 1 percent, 0 sum). A marked line whose code fails the local check is
        /// held until MCConfirmationForMC.
        /// </summary>
        internal int AddItem(string text, long quantity, long price, int dept,
            bool modifier1, int part1, int type1, long amount1,
            bool modifier2, int part2, int type2, long amount2,
            bool marked, string markingCode)
        {
            if (!FiscalInProgress) return Errors.NoDocument;
            if (pending != null) return Errors.MarkingPending;
            if (quantity <= 0 || price < 0) return Errors.BadParameters;
            var notes = new List<string>();
            var line = new Line { Quantity = quantity, Price = price, Dept = dept, Text = text ?? "", Sum = Divide(quantity * price, 1000) };
            notes.Add("  " + Amount(quantity) + " x " + Money(price) + " = " + Money(line.Sum) + "  налог №" + dept);
            long sum = line.Sum;
            if (modifier1)
            {
                sum = Modify(sum, part1 == 1, type1 == 1, amount1, notes);
            }
            if (modifier2)
            {
                sum = Modify(sum, part2 == 1, type2 == 1, amount2, notes);
            }
            if (sum < 0) return Errors.BadParameters;
            line.Sum = sum;
            Print(line.Text);
            notes.ForEach(Print);
            if (modifier1 || modifier2)
            {
                Print("  = " + Money(sum));
            }
            if (marked && !MarkingCodePasses(markingCode))
            {
                pending = line;
                Print("  КМ не прошёл проверку, ждёт подтверждения: " + markingCode);
                return Errors.MarkingNotConfirmed;
            }
            lines.Add(line);
            return 0;
        }

        internal int ConfirmMarking(MCConfirmationEnum action)
        {
            if (pending == null) return action == MCConfirmationEnum.Reset ? 0 : Errors.NoItem;
            if (action == MCConfirmationEnum.eUserConfirmation)
            {
                lines.Add(pending);
                Print("  КМ подтверждён, позиция принята");
            }
            else
            {
                Print("  Позиция с КМ сброшена");
            }
            pending = null;
            return 0;
        }

        internal int ModifyLastItem(bool markup, bool percent, long amount)
        {
            if (!FiscalInProgress) return Errors.NoDocument;
            if (lines.Count == 0) return Errors.NoItem;
            Line last = lines[lines.Count - 1];
            var notes = new List<string>();
            long sum = Modify(last.Sum, markup, percent, amount, notes);
            if (sum < 0) return Errors.BadParameters;
            last.Sum = sum;
            notes.ForEach(Print);
            Print("  = " + Money(sum));
            return 0;
        }

        internal int ModifySubtotal(bool markup, bool percent, long amount, bool printSubtotal)
        {
            if (!FiscalInProgress) return Errors.NoDocument;
            long subtotal = Subtotal;
            var notes = new List<string>();
            long total = Modify(subtotal, markup, percent, amount, notes);
            if (total < 0) return Errors.BadParameters;
            if (printSubtotal)
            {
                Print("ПОДИТОГ " + Money(subtotal));
            }
            Print("НА ЧЕК: " + notes[0].Trim());
            subtotalAdjustment += total - subtotal;
            return 0;
        }

        internal int Reverse(long quantity, long price, int dept, string text)
        {
            if (!FiscalInProgress) return Errors.NoDocument;
            int index = lines.FindLastIndex(l => l.Quantity == quantity && l.Price == price && l.Dept == dept && l.Text == (text ?? ""));
            if (index < 0) return Errors.NoItem;
            Print("СТОРНО " + lines[index].Text + " -" + Money(lines[index].Sum));
            lines.RemoveAt(index);
            return 0;
        }

        internal int CheckSubtotal(bool print)
        {
            if (!FiscalInProgress) return Errors.NoDocument;
            if (print)
            {
                Print("ПОДИТОГ " + Money(Subtotal));
            }
            return 0;
        }

        internal int KeepOfdData(OFDDataTypeEnum type, int length, byte[] data)
        {
            if (!FiscalInProgress) return Errors.NoDocument;
            if (data == null || length != data.Length) return Errors.BadParameters;
            ofdData.Add(new KeyValuePair<OFDDataTypeEnum, byte[]>(type, data));
            return 0;
        }

        /// <summary>
        /// Closes the open cheque when the tenders cover the total; change = paid - total (negative:
        /// the cheque stays open). Change is given from cash.
        /// </summary>
        internal int Close(long[] tenders, bool kopecksRounding, int kopecksSum, string address, string place, out long change)
        {
            change = 0;
            if (!FiscalInProgress) return Errors.NoDocument;
            if (pending != null) return Errors.MarkingPending;
            if (tenders.Any(t => t < 0)) return Errors.BadParameters;
            if (kopecksRounding && (kopecksSum < 0 || kopecksSum > 99)) return Errors.BadParameters;
            long subtotal = Subtotal;
            long total = kopecksRounding ? subtotal - subtotal % 100 + kopecksSum : subtotal;
            change = tenders.Sum() - total;
            if (change < 0) return 0;
            if (change > tenders[0]) return Errors.NonCashOverpaid;
            if (total != subtotal)
            {
                Print("ОКРУГЛЕНИЕ " + Money(total - subtotal));
            }
            Print("ИТОГ " + Money(total));
            for (int t = 0; t < tenders.Length; t++)
            {
                if (tenders[t] != 0)
                {
                    Print("  " + TenderNames[t] + " " + Money(tenders[t]));
                }
            }
            Print("  СДАЧА " + Money(change));
            tenders[0] -= change;
            for (int t = 0; t < tenders.Length; t++)
            {
                DayTotals[docRow, t] += tenders[t];
            }
            Cash += docRow == 0 || docRow == 3 ? tenders[0] : -tenders[0];
            foreach (var item in ofdData)
            {
                Print(item.Key + ": " + (item.Key == OFDDataTypeEnum.AgentType ? BitConverter.ToString(item.Value) : Encoding.UTF8.GetString(item.Value)));
            }
            if (!string.IsNullOrEmpty(address))
            {
                Print("Адрес расчётов: " + address);
            }
            if (!string.IsNullOrEmpty(place))
            {
                Print("Место расчётов: " + place);
            }
            LastReceiptDate = FinishFiscalDocument(total);
            LastReceiptNumber = LastDocumentNumber;
            LastReceiptAmount = total;
            return 0;
        }

        internal int Cancel()
        {
            if (pending != null) return Errors.MarkingPending;
            if (!FiscalInProgress) return Errors.NoDocument;
            Print("ЧЕК АННУЛИРОВАН");
            doc = DocKind.None;
            docTape = null;
            return 0;
        }

        internal int MoveCash(long amount, bool deposit)
        {
            if (amount <= 0) return Errors.BadParameters;
            if (doc != DocKind.None) return Errors.DocumentOpen;
            if (!deposit && amount > Cash) return Errors.NotEnoughCash;
            Cash += deposit ? amount : -amount;
            Print((deposit ? "ВНЕСЕНИЕ " : "ВЫПЛАТА ") + Money(amount) + ", в ящике " + Money(Cash) + "  " + CashierLine);
            return 0;
        }

        internal int Repeat(RepeatDocumentEnum what)
        {
            if (what == RepeatDocumentEnum.SuOFDExchangeStatus)
            {
                Print("СТАТУС ОБМЕНА С ОФД: нет связи с ОФД");
                PrintUnsent();
                return 0;
            }
            if (lastDocTape == null) return Errors.NoDocument;
            Print("*** КОПИЯ ***");
            lastDocTape.ForEach(line => Console.WriteLine("[ККТ " + Endpoint + "] " + line));
            return 0;
        }

        /// <summary>FN answer on the OFD exchange, in the layout APIFMOFDStatusResponse reads.</summary>
        internal byte[] OfdStatusData()
        {
            var data = new byte[13];
            BitConverter.GetBytes((ushort)Math.Min(Unsent.Count, ushort.MaxValue)).CopyTo(data, 2);
            if (Unsent.Count > 0)
            {
                BitConverter.GetBytes(Unsent[0].Key).CopyTo(data, 4);
                DateTime date = Unsent[0].Value;
                data[8] = (byte)(date.Year - 2000);
                data[9] = (byte)date.Month;
                data[10] = (byte)date.Day;
                data[11] = (byte)date.Hour;
                data[12] = (byte)date.Minute;
            }
            return data;
        }

        private int OpenFiscal(DocKind kind, int row, string title, TaxCodeEnum tax)
        {
            if (doc != DocKind.None) return Errors.DocumentOpen;
            if (!ShiftOpen) return Errors.ShiftClosed;
            doc = kind;
            docRow = row;
            lines.Clear();
            ofdData.Clear();
            subtotalAdjustment = 0;
            pending = null;
            BeginDocument(title);
            Print("СНО: " + tax);
            return 0;
        }

        private void BeginDocument(string title)
        {
            docTape = new List<string>();
            foreach (APITkRow row in Header)
            {
                if (!string.IsNullOrWhiteSpace(row?.Text))
                {
                    Print(row.Text);
                }
            }
            Print(title);
            Print("Смена №" + ShiftNumber + "  " + CashierLine);
        }

        /// <summary>Numbers and signs the document, leaves it unsent, and ends it.</summary>
        private DateTime FinishFiscalDocument(long amount)
        {
            DateTime now = DateTime.Now;
            LastDocumentNumber++;
            // The fiscal sign is a hash of the endpoint, document number, amount and clock ticks,
            // cut to 32 bits by the modulus. It is not computed by a fiscal drive, so it changes
            // from run to run even for the same document.
            LastFiscalSign = (long)(Hash(Endpoint + "|" + LastDocumentNumber + "|" + amount + "|" + now.Ticks) % 4294967296UL);
            Unsent.Add(new KeyValuePair<int, DateTime>(LastDocumentNumber, now));
            Print("ФН " + FnNumber + "  ФД №" + LastDocumentNumber + "  ФП " + LastFiscalSign);
            Print(now.ToString("dd.MM.yyyy HH:mm") + "  ЗН ККТ " + SerialNumber);
            lastDocTape = docTape;
            docTape = null;
            doc = DocKind.None;
            return now;
        }

        private void PrintTotals(bool cashDrawerInfo)
        {
            for (int kind = 0; kind < ChequeKinds.Length; kind++)
            {
                long total = 0;
                for (int t = 0; t < TenderNames.Length; t++)
                {
                    total += DayTotals[kind, t];
                }
                Print(ChequeKinds[kind] + ": " + Money(total) + " (нал. " + Money(DayTotals[kind, 0]) + ", безнал. " + Money(DayTotals[kind, 1]) + ")");
            }
            if (cashDrawerInfo)
            {
                Print("НАЛИЧНЫХ В ЯЩИКЕ: " + Money(Cash));
            }
            PrintUnsent();
        }

        private void PrintUnsent()
        {
            Print("НЕ ПЕРЕДАНО В ОФД: " + Unsent.Count
                + (Unsent.Count > 0 ? ", первый ФД №" + Unsent[0].Key + " от " + Unsent[0].Value.ToString("dd.MM.yyyy HH:mm") : ""));
        }

        private static long Modify(long sum, bool markup, bool percent, long amount, List<string> notes)
        {
            long delta = percent ? Divide(sum * amount, 10000) : amount;
            notes.Add("  " + (markup ? "НАДБАВКА " : "СКИДКА ") + (percent ? Amount(amount * 10) + "% " : "") + Money(delta));
            return markup ? sum + delta : sum - delta;
        }

        private static long Divide(long value, long divisor)
        {
            return (long)Math.Round((decimal)value / divisor, MidpointRounding.AwayFromZero);
        }

        private static string Money(long kopecks)
        {
            return (kopecks / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string Amount(long thousandths)
        {
            return (thousandths / 1000m).ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static ulong Hash(string text)
        {
            ulong hash = 14695981039346656037UL;
            foreach (char c in text)
            {
                hash ^= c;
                hash *= 1099511628211UL;
            }
            return hash;
        }
    }
}
