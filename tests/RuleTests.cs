/*
 * Drives the custom cash register plugin through its public jobs and checks the counters, the
 * printed tape, the log or the thrown error. The Host helpers build a register on a port name,
 * make cheques and sale lines, and supply the screen and the cashier. Tape and Output run an
 * action and return what it printed or logged, so text assertions come after the call they wrap.
 * Open is used where cheques must go through, and Register where the test looks at start-up or a
 * closed shift. No two tests share a port name.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Corporation;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.PrinterCustom.Extensions;
using Xunit;
using static Brarovo.Front.Api.PrinterCustom.Tests.Host;

namespace Brarovo.Front.Api.PrinterCustom.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Each row gets its own port. When DocumentType is set it decides the receipt type and the
        /// flags are ignored: COM204 has IsRefund set, yet it still acts as a buy-return, adding
        /// 100 cash and no income. When the type is null, the flags pick it: none means a sale,
        /// refund alone a return, buy alone a buy, and both a buy-return.
        /// </summary>
        [Theory]
        [InlineData("COM201", FfdDocumentType.Sale, false, false, 100, 100)]
        [InlineData("COM202", FfdDocumentType.Returning, false, false, -100, -100)]
        [InlineData("COM203", FfdDocumentType.Buy, false, false, -100, 0)]
        [InlineData("COM204", FfdDocumentType.BuyReturning, true, false, 100, 0)]
        [InlineData("COM205", null, false, false, 100, 100)]
        [InlineData("COM206", null, true, false, -100, -100)]
        [InlineData("COM207", null, false, true, -100, 0)]
        [InlineData("COM208", null, true, true, 100, 0)]
        public void ReceiptTypeComesFromDocumentTypeElseFromRefundAndBuyFlags(string port, FfdDocumentType? type, bool isRefund, bool isBuy, int cash, int income)
        {
            var register = Open(port);
            // Puts 1000 in the drawer so rows that take 100 cash out start with enough cash.
            register.DoPayIn(new PayInTask { Sum = 1000m }, Cashier, Screen);
            var cheque = Cheque(100m, Sale("Хлеб", 100m, 1m));
            cheque.DocumentType = type;
            cheque.IsRefund = isRefund;
            cheque.IsBuy = isBuy;

            // The counters add up over time, so the change from this snapshot is what gets
            // checked, not the absolute values.
            var before = register.GetCashRegisterData();
            var result = register.DoCheque(cheque, Screen, null, null);

            Assert.Equal(cash, result.CashSum - before.CashSum);
            Assert.Equal(income, result.TotalIncomeSum - before.TotalIncomeSum);
        }

        /// <summary>
        /// Row one uses the explicit id "2" even though its rate is 20. Row two's id is not a
        /// number, so, as in row three with no id, the rate decides: 10% gives tax 2 and 18% gives
        /// tax 4.
        /// </summary>
        [Theory]
        [InlineData("COM331", "2", 20, 2)]
        [InlineData("COM332", "НДС", 10, 2)]
        [InlineData("COM333", null, 18, 4)]
        public void TaxIdComesFromTheTaskElseFromTheTaxTable(string port, string taxId, int vat, int expected)
        {
            var register = Open(port);
            var sale = Sale("Хлеб", 100m, 1m, taxId: taxId);
            sale.Vat = vat;

            var tape = Tape(() => register.DoCheque(Cheque(100m, sale), Screen, null, null));

            Assert.Contains("налог №" + expected, tape);
        }

        /// <summary>
        /// The f0 and f2 tags print in Font9 and Font11. Contractor name and taxpayer id print as
        /// the seller fields, and OfdEmail prints as the buyer address.
        /// </summary>
        [Fact]
        public void TextsAndAgentDataGoWithTheCheque()
        {
            var register = Open("COM334");
            var sale = Sale("Цветы", 500m, 1m);
            sale.Contractor = new Contractor { Name = "ООО Флора", TaxpayerId = "7701234567", PhoneNumber = "+79990000000" };
            var cheque = Cheque(500m, sale);
            cheque.OfdEmail = "guest@example.com";
            cheque.TextBeforeCheque = Markup(new XElement("f0", "Добро пожаловать"));
            cheque.TextAfterCheque = Markup(new XElement("f2", "Спасибо"));

            var tape = Tape(() => register.DoCheque(cheque, Screen, null, null));

            Assert.Contains("(Font9) Добро пожаловать", tape);
            Assert.Contains("(Font11) Спасибо", tape);
            Assert.Contains("SellerName: ООО Флора", tape);
            Assert.Contains("SellerTIN: 7701234567", tape);
            Assert.Contains("AddressOfBuyer: guest@example.com", tape);
        }

        /// <summary>
        /// The price 33.333 times 3 can't be printed as one line that adds up to 100. It is split
        /// into 1 x 33.34 and 2 x 33.33, so 33.34 + 66.66 gives exactly 100. The rows cover FFD
        /// 1.05, FFD 1.2 with plain and marked FFD 1.2 data, and FFD 1.2 with no such data.
        /// </summary>
        [Theory]
        [InlineData("COM301", "1.05", false, false)]
        [InlineData("COM302", "1.2", true, false)]
        [InlineData("COM303", "1.2", true, true)]
        [InlineData("COM305", "1.2", false, false)]
        public void ALineWhoseSumDoesNotDivideIsSplitSoTheTotalMatches(string port, string ffd, bool ffd12Data, bool marked)
        {
            var register = Open(port, ffd);
            var sale = Sale("Пирожное", 33.333m, 3m, sum: 100m);
            sale.Ffd12 = ffd12Data ? new ChequeSaleFfd12 { MarkingCode = marked ? "0104601234567890215AbCdEfGhIjKl" : null } : null;

            // The assertion runs inside Tape so the income check and the tape capture cover the
            // same DoCheque call.
            var tape = Tape(() => Assert.Equal(100m, register.DoCheque(Cheque(100m, sale), Screen, null, null).TotalIncomeSum));

            Assert.Contains("1 x 33.34 = 33.34", tape);
            Assert.Contains("2 x 33.33 = 66.66", tape);
        }

        /// <summary>
        /// Price 100 with a markup of 5 and a discount of 10 ends at 105, not 95, so the discount
        /// is dropped when a markup is present.
        /// </summary>
        [Fact]
        public void AnItemMarkupWinsOverItsDiscount()
        {
            var register = Open("COM304");
            var sale = Sale("Торт", 100m, 1m, sum: 105m);
            sale.IncreaseSum = 5m;
            sale.DiscountSum = 10m;

            Assert.Equal(105m, register.DoCheque(Cheque(105m, sale), Screen, null, null).TotalIncomeSum);
        }

        /// <summary>
        /// Each row sets one adjustment on a 100 cheque: a 10 discount, by sum or percent, gives
        /// 90, and a 10 markup gives 110. The payment and ResultSum are set to that total.
        /// </summary>
        [Theory]
        [InlineData("COM311", 10, null, null, null, 90)]
        [InlineData("COM312", null, 10, null, null, 90)]
        [InlineData("COM313", null, null, 10, null, 110)]
        [InlineData("COM314", null, null, null, 10, 110)]
        public void AChequeDiscountOrMarkupAppliesToTheTotal(string port, int? discountSum, int? discountPercent, int? increaseSum, int? increasePercent, int total)
        {
            var register = Open(port);
            var cheque = Cheque(total, Sale("Ужин", 100m, 1m));
            cheque.DiscountSum = discountSum;
            cheque.DiscountPercent = discountPercent;
            cheque.IncreaseSum = increaseSum;
            cheque.IncreasePercent = increasePercent;
            cheque.ResultSum = total;

            Assert.Equal(total, register.DoCheque(cheque, Screen, null, null).TotalIncomeSum);
        }

        /// <summary>
        /// The 300 total is covered by card, prepayment and credit at 100 each, so no cash is taken
        /// and the cash counter reads 0.
        /// </summary>
        [Fact]
        public void TendersAreKeptApart()
        {
            var register = Open("COM320");
            var cheque = Cheque(0m, Sale("Банкет", 300m, 1m));
            cheque.CardPayments.Add(new ChequePayment { Sum = 100m });
            cheque.PrepaymentSum = 100m;
            cheque.CreditSum = 100m;

            var result = register.DoCheque(cheque, Screen, null, null);

            Assert.True(result.Success);
            Assert.Equal(0m, result.CashSum);
        }

        /// <summary>
        /// One cheque mixes four lines: no FFD 1.2 data, a tagged marking code, empty FFD 1.2 data,
        /// and a bare code. Income is 50 x 2 + 400 + 30 + 70 = 600.
        /// </summary>
        [Fact]
        public void Ffd12ItemsPlainAndMarked()
        {
            var register = Open("COM321", ffd: "1.2");
            var plain = Sale("Вода", 50m, 2m);
            var marked = Sale("Сигареты", 200m, 1m, sum: 400m);
            marked.Ffd12 = new ChequeSaleFfd12 { MarkingCode = "###2000:0104601234567890215AbCdEfGhIjKl|||1023:2" };
            var noCode = Sale("Хлеб", 30m, 1m);
            noCode.Ffd12 = new ChequeSaleFfd12();
            var plainCode = Sale("Молоко", 70m, 1m);
            plainCode.Ffd12 = new ChequeSaleFfd12 { MarkingCode = "0104601234567890215MlKo" };

            var result = register.DoCheque(Cheque(600m, plain, marked, noCode, plainCode), Screen, null, null);

            Assert.True(result.Success);
            Assert.Equal(600m, result.TotalIncomeSum);
        }

        /// <summary>
        /// A string without ### is taken whole as tag2000. In tag form, values are split by |||
        /// into number:value pairs, and a tag that is absent comes back as an empty string. When
        /// tag 2000 is absent, the text before the ### that starts the list becomes tag2000, as
        /// "X###Y" shows. A ### not followed by pairs, as in "A###B", leaves the string whole.
        /// </summary>
        [Fact]
        public void MarkingCodeForms()
        {
            Assert.Equal("010460123", GetMarkingDataExtension.GetMarkingData("010460123").tag2000);

            var tagged = GetMarkingDataExtension.GetMarkingData("###2000:ABC|||1023:0.5|||1263:01.02.2024");
            Assert.Equal(new[] { "ABC", "0.5", "01.02.2024", "" }, new[] { tagged.tag2000, tagged.tag1023, tagged.tag1263, tagged.tag2108 });

            var prefixed = GetMarkingDataExtension.GetMarkingData("X###Y###2108:0|||1262:030");
            Assert.Equal(new[] { "X###Y", "0", "030" }, new[] { prefixed.tag2000, prefixed.tag2108, prefixed.tag1262 });
            Assert.Equal("A###B", GetMarkingDataExtension.GetMarkingData("A###B").tag2000);
        }

        [Fact]
        public void AClosedShiftRefusesChequesAndCorrections()
        {
            var register = Register("COM322");
            // Clearing first makes the count below include only the two refusals.
            PluginContext.Operations.NotificationMessages.Clear();

            Assert.ThrowsAny<DeviceException>(() => register.DoCheque(Cheque(10m, Sale("Чай", 10m, 1m)), Screen, null, null));
            Assert.ThrowsAny<DeviceException>(() => register.DoFfd11Correction(new Ffd11CorrectionTask { CashierName = Cashier.Name }, Cashier, Screen));
            // Each refusal posts its own notice, so two failed calls give exactly two messages.
            Assert.Equal(2, PluginContext.Operations.NotificationMessages.Count(message => message.Text.Contains("закрыта")));
        }

        [Fact]
        public void PaymentShortOfTheTotalCancelsTheCheque()
        {
            var register = Open("COM323");
            var before = register.GetCashRegisterData();

            // 60 paid against 100 leaves 40 owed, and the message states it.
            var error = Assert.ThrowsAny<DeviceException>(() => register.DoCheque(Cheque(60m, Sale("Обед", 100m, 1m)), Screen, null, null));

            Assert.Contains("Необходимо внести: 40", error.Message);
            // The unchanged document number shows the short cheque was cancelled, not completed.
            // The next full payment then succeeds, so no open cheque is left behind.
            Assert.Equal(before.DocumentNumber, register.GetCashRegisterData().DocumentNumber);
            Assert.True(register.DoCheque(Cheque(100m, Sale("Обед", 100m, 1m)), Screen, null, null).Success);
        }

        [Fact]
        public void StartEndsStoppedWhenThePrinterCannotBeReached()
        {
            // With this password, start-up fails and logs error code 117, and the device ends
            // Stopped. The empty port name below also ends Stopped.
            var log = Output(() => Assert.Equal(State.Stopped, Register("COM324", password: "123456").GetDeviceInfo().State));
            Assert.Contains("Код ошибки : 117", log);
            Assert.Equal(State.Stopped, Register("").GetDeviceInfo().State);

            // Replace swaps the named settings for these, turning on Ethernet with a local IP
            // address. A register built from them is started directly after Create.
            var ethernet = Replace(Settings("COM325"),
                new DeviceBooleanSetting { Name = "EthernetEnableBooleanSetting", Value = true },
                new DeviceStringSetting { Name = "IpAddressPrinterStringSetting", Value = "127.0.0.1" });
            var overEthernet = new CustomCashRegisterFactory().Create(Guid.NewGuid(), ethernet);
            overEthernet.Start();
            Assert.Equal(State.Started, overEthernet.GetDeviceInfo().State);
            Assert.Equal(State.Started, Register("COM325").GetDeviceInfo().State);
        }

        [Fact]
        public void TextMarkupTags()
        {
            var register = Register("COM335");
            var task = new PrintTextTask
            {
                Document = Markup(
                    new XElement("f2", "Итого"),
                    new XElement("text", new XAttribute("style", "not a word"), "как есть"),
                    new XElement("f0", "Обычный"),
                    new XElement("qrcode", new XAttribute("size", "small"), "https://example.com/?a=1&b=2"),
                    new XElement("logo", "3"),
                    new XElement("bell"),
                    new XElement("pagecut"),
                    new XElement("papercut"))
            };

            // The f2 font stays in force for the next element: the text tag with an unknown style
            // value prints as raw markup in Font11. The small QR code prints as size 1 with its
            // ampersand unescaped. The pagecut and papercut tags each print one cut line, two in
            // all.
            var tape = Tape(() => register.PrintText(task, Cashier, Screen));

            Assert.Contains("(Font11) Итого", tape);
            Assert.Contains("(Font11)   <text style=\"not a word\">как есть</text>", tape);
            Assert.Contains("(Font9) Обычный", tape);
            Assert.Contains("[QR-КОД, размер 1] https://example.com/?a=1&b=2", tape);
            Assert.Contains("[ЛОГОТИП №3]", tape);
            Assert.Contains("ЗВУКОВОЙ СИГНАЛ", tape);
            Assert.Equal(2, tape.Split('\n').Count(line => line.Contains("отрез")));
        }

        [Fact]
        public void AZReportNeedsAStartedDevice()
        {
            var register = new CustomCashRegisterFactory().Create(Guid.NewGuid(), Settings("COM326"));

            // Create alone does not start the device, so the Z report is refused before any
            // printing.
            Assert.Throws<DeviceNotStartedException>(() => register.DoZReport(null, new ZReportTask(), Cashier, Screen));
        }
    }
}
