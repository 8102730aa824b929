/*
 * Each test builds a register through the Host helpers on a port name no other test uses, drives
 * it through the plugin's interfaces as the cash-desk host would, and checks the returned results.
 * Printed output is checked through Host.Tape, which swaps Console.Out during the action and keeps
 * only lines starting with "[ККТ". The host's log is checked through Host.Output, which keeps
 * everything. Host.Screen, Host.Cashier and PluginContext are shared by all tests. The
 * assembly-wide attribute in Host.cs makes the tests run one at a time.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Devices;
using Xunit;
using static Brarovo.Front.Api.PrinterCustom.Tests.Host;

namespace Brarovo.Front.Api.PrinterCustom.Tests
{
    /// <summary>One test a job of ../shared/JOBS.md, through the plugin as the host joins it.</summary>
    public class JobTests
    {
        [Fact]
        public void LoadingThePluginIsRefusedForTheLicenceAndAsksForShutdown()
        {
            CustomCashRegisterPlugin plugin = null;
            // The refusal happens inside the constructor, so the constructor call itself has to
            // run inside Output for its log lines to be captured.
            var log = Output(() => plugin = new CustomCashRegisterPlugin());

            Assert.Contains("wasn't registered", log);
            Assert.Contains("21034701", log);
            Assert.True(PluginContext.ShutdownRequested);
            // The refused plugin is disposed but still used below. LoadSuff and the resolver are
            // expected to keep working on a disposed instance.
            plugin.Dispose();

            plugin.LoadSuff(typeof(PluginContext).Assembly.Location);
            // AssemblyResolve is an event, so its handlers sit in a private delegate field of
            // AppDomain. The lookup matches that field by delegate type and by name, ignoring
            // leading underscores, and Single fails if there is not exactly one match.
            var resolvers = (ResolveEventHandler)typeof(AppDomain).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(field => field.FieldType == typeof(ResolveEventHandler) && field.Name.TrimStart('_') == "AssemblyResolve")
                .GetValue(AppDomain.CurrentDomain);
            // Other code may also subscribe to AssemblyResolve, so only the handler whose target
            // is this plugin instance is taken. Single requires LoadSuff to have added exactly one
            // such handler.
            var resolver = resolvers.GetInvocationList().Single(handler => handler.Target == plugin);
            // A request for the plugin's own assembly name with a version that differs from the
            // loaded one still returns the loaded plugin assembly.
            Assert.Same(typeof(CustomCashRegisterPlugin).Assembly, resolver.DynamicInvoke(null, new ResolveEventArgs("Brarovo.Front.Api.PrinterCustom, Version=9.9.9.9")));
            // A name the plugin does not own must return null, so the runtime can go on with its
            // normal search.
            Assert.Null(resolver.DynamicInvoke(null, new ResolveEventArgs("Brarovo.Front.Api")));
        }

        [Fact]
        public void DefaultSettingsAndNewDevice()
        {
            var factory = new CustomCashRegisterFactory();
            var settings = (CashRegisterSettings)factory.DefaultDeviceSettings;

            // Host.Replace maps entries one-to-one, so the tests' settings also keep these 12
            // entries.
            Assert.Equal(12, settings.Settings.Count);
            Assert.Equal(42, settings.Font0Width.Value);
            Assert.Equal("1.05", settings.OfdProtocolVersion.Values.Single(value => value.IsDefault).Name);
            Assert.Equal(5, settings.FiscalRegisterPaymentTypes.Count);
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, settings.FiscalRegisterTaxItems.Select(tax => tax.TaxId));
            // Create keeps the id it is given, even Guid.Empty.
            Assert.Equal(Guid.Empty, factory.Create(Guid.Empty, settings).DeviceId);
            Assert.Throws<ArgumentNullException>(() => factory.Create(Guid.NewGuid(), null));
        }

        [Fact]
        public void DeviceLifeCycle()
        {
            // Create alone does not start the device. Before Start, the info comment reads
            // "Остановлено".
            var register = (ICashRegister)new CustomCashRegisterFactory().Create(Guid.NewGuid(), Settings("COM101"));
            Assert.Equal("Остановлено", register.GetDeviceInfo().Comment);

            register.Start();
            Assert.Equal(State.Started, register.GetDeviceInfo().State);
            Assert.Equal("Работает", register.GetDeviceInfo().Comment);

            register.Stop();
            // Setup is called only between Stop and Start here, with a different port, and the
            // register must start again on the new settings.
            register.Setup(Settings("COM102"));
            register.Start();
            Assert.Equal(State.Started, register.GetDeviceInfo().State);
            register.RemoveDevice();
        }

        [Fact]
        public void OpeningAShift()
        {
            var register = Register("COM103");
            // A fresh View is used so that the progress message checked below can only come from
            // this call.
            var view = new View();

            var tape = Tape(() => register.DoOpenSession(new OpenSessionTask(), Cashier, view));

            Assert.Contains("ОТЧЁТ ОБ ОТКРЫТИИ СМЕНЫ", tape);
            Assert.Contains("Кассир: Иванова 500100732259", tape);
            Assert.Equal(1, register.GetCashRegisterStatus(new GetCashRegisterStatusTask()).SessionStatus);
            Assert.Contains("Открываем день...", view.Messages);
            // A second opening on an already open shift must not throw. It is reported instead as
            // a notification through PluginContext.Operations.
            register.DoOpenSession(new OpenSessionTask(), Cashier, view);
            Assert.Contains(PluginContext.Operations.NotificationMessages, message => message.Text.EndsWith("уже открыта."));
        }

        [Fact]
        public void FiscalCheque()
        {
            var register = Open("COM104");
            // Price 150 × amount 2 gives 300. The explicit sum of 290 reflects DiscountSum 10, so
            // the cheque total is 290.
            var sale = Sale("Кофе", 150m, 2m, sum: 290m);
            sale.DiscountSum = 10m;

            var before = register.GetCashRegisterData();

            var result = register.DoCheque(Cheque(300m, sale), Screen, null, null);

            Assert.True(result.Success);
            // Cash tendered is 300, but CashSum is 290. The register counts the cheque's sum, not
            // the money handed over.
            Assert.Equal(290m, result.CashSum);
            Assert.Equal(290m, result.TotalIncomeSum);
            // Each cheque raises the document number by exactly one and gives a new fiscal sign.
            Assert.Equal(int.Parse(before.DocumentNumber) + 1, int.Parse(result.DocumentNumber));
            Assert.NotEqual(before.FiscalSign, result.FiscalSign);
        }

        [Fact]
        public void XReport()
        {
            var register = Open("COM105");
            register.DoCheque(Cheque(100m, Sale("Чай", 100m, 1m)), Screen, null, null);

            // The result is assigned inside the lambda, because Tape only returns the captured
            // text.
            CashRegisterResult result = null;
            var tape = Tape(() => result = register.DoXReport(new XReportTask(), Cashier, Screen));

            Assert.True(result.Success);
            Assert.Equal(100m, result.TotalIncomeSum);
            Assert.Contains("X-ОТЧЁТ", tape);
        }

        [Fact]
        public void ZReport()
        {
            var register = Open("COM106");
            register.DoCheque(Cheque(100m, Sale("Чай", 100m, 1m)), Screen, null, null);
            var shift = register.GetCashRegisterData().SessionNumber;

            // The first argument is passed as null, and the report still succeeds.
            var result = register.DoZReport(null, new ZReportTask(), Cashier, Screen);

            Assert.True(result.Success);
            Assert.Contains("Смена закрыта", result.Message);
            Assert.Equal(0, register.GetCashRegisterStatus(new GetCashRegisterStatusTask()).SessionStatus);
            Assert.NotEqual(shift, result.SessionNumber);
            // A Z report with the shift already closed still returns a result, but its Message is
            // null rather than the closing text.
            Assert.Null(register.DoZReport(null, new ZReportTask(), Cashier, Screen).Message);
        }

        [Fact]
        public void PayInAndPayOut()
        {
            var register = Open("COM107");

            // CashSum is the running cash total of the shift: paying in 100 gives 100, and paying
            // out 40 then leaves 60.
            Assert.Equal(100m, register.DoPayIn(new PayInTask { Sum = 100m }, Cashier, Screen).CashSum);
            Assert.Equal(60m, register.DoPayOut(new PayOutTask { Sum = 40m }, Cashier, Screen).CashSum);

            // The cashier line comes from the user passed to the call, not from Host.Cashier.
            var tape = Tape(() => register.DoPayIn(new PayInTask { Sum = 10m }, new User("Петров", "7701234567"), Screen));
            Assert.Contains("Кассир: Петров 7701234567", tape);
        }

        [Fact]
        public void PrintingATextDocument()
        {
            var register = Register("COM108");
            // Markup wraps the lines in a "doc" element. The check below makes sure that wrapper
            // is not printed as text.
            var task = new PrintTextTask { Document = Markup(new XElement("f1", "Привет"), new XElement("barcode", "4601234567890")) };

            var tape = Tape(() => register.PrintText(task, Cashier, Screen));

            Assert.Contains("(Font10) Привет", tape);
            Assert.Contains("ШТРИХКОД CODE128, Center] 4601234567890", tape);
            Assert.DoesNotContain("doc", tape);
        }

        [Fact]
        public void OpeningTheCashDrawer()
        {
            var register = Register("COM109");

            var tape = Tape(() => register.OpenDrawer(Cashier, Screen));

            Assert.Contains("ОТКРЫТ ДЕНЕЖНЫЙ ЯЩИК", tape);
            // The simulated drawer reports itself closed right after being opened.
            Assert.False(register.IsDrawerOpened());
        }

        [Fact]
        public void RegisterDataAndStatus()
        {
            var register = Open("COM110");
            // The sale is 120, paid with 200 in cash.
            var cheque = register.DoCheque(Cheque(200m, Sale("Сок", 120m, 1m)), Screen, null, null);

            var data = register.GetCashRegisterData();
            var status = register.GetCashRegisterStatus(new GetCashRegisterStatusTask());

            Assert.Equal(cheque.DocumentNumber, data.DocumentNumber);
            // Data CashSum is 120, the sale's sum, not the 200 tendered.
            Assert.Equal(120m, data.CashSum);
            Assert.False(string.IsNullOrEmpty(data.SerialNumber));
            Assert.False(string.IsNullOrEmpty(data.FnSerialNumber));
            // OfdChequeSum is a double, hence 120.0.
            Assert.Equal(120.0, status.OfdChequeSum);
            Assert.Equal(1, status.SessionStatus);
            // At least two documents wait for the OFD: the shift opening report and the cheque.
            Assert.True(status.OfdBufferedDocuments >= 2);
            // A bill is not a fiscal document, so the document number stays the same.
            Assert.Equal(data.DocumentNumber, register.DoBillCheque(new BillTask(), Screen).DocumentNumber);
        }

        [Fact]
        public void DirectQueries()
        {
            var register = Open("COM111");
            var codes = register.GetQueryInfo().SupportedCommands.Select(command => command.Code).ToList();

            Assert.Equal(5, codes.Count);
            foreach (var code in codes)
            {
                // Every advertised command code must return a document from a started register.
                Assert.NotNull(register.DirectIo(new DirectIoTask { CommandCode = code }, Cashier, Screen).Document);
            }

            // This register is never started. DirectIo on it returns a document saying the printer
            // is not connected instead of throwing.
            var unconnected = new CustomCashRegisterFactory().Create(Guid.NewGuid(), Settings("COM112"));
            var document = unconnected.DirectIo(new DirectIoTask { CommandCode = codes[0] }, Cashier, Screen).Document;
            Assert.Contains("не подключена", document.Value);
        }

        [Fact]
        public void Ffd11Correction()
        {
            var register = Open("COM113");
            var plain = Sale("Кофе", 100m, 1m);
            // The marked sale's sum of 100 is set on its own rather than derived from 50 × 1.
            // Together with the plain 100, Fill makes ResultSum 200, which matches the cash of
            // 200.
            var marked = Sale("Сигареты", 50m, 1m, sum: 100m);
            marked.Ffd12 = new ChequeSaleFfd12 { MarkingCode = "###2000:0104601234567890215AbCdEfGhIjKl|||1023:2" };
            var task = Fill(new Ffd11CorrectionTask { DocumentDate = DateTime.Today, DocumentNumber = "7", CorrectionReason = CorrectionReason.SelfEmployed }, 200m, plain, marked);

            var tape = Tape(() => Assert.True(register.DoFfd11Correction(task, Cashier, Screen).Success));

            Assert.Contains("ЧЕК КОРРЕКЦИИ", tape);
            // The marking code here carries extra segments around the code used in
            // Ffd12MarkingCheck. The correction must still pass its check.
            Assert.DoesNotContain("не прошёл проверку", tape);
            // After the correction, the shift's cash total is 200, the full sum of both sales.
            Assert.Equal(200m, register.GetCashRegisterData().CashSum);
        }

        [Fact]
        public void Ffd12MarkingCheck()
        {
            // Marking checks run on a started register without an open shift.
            var register = Register("COM114");
            var sale = Sale("Сигареты", 200m, 1m);
            sale.Ffd12 = new ChequeSaleFfd12 { MarkingCode = "0104601234567890215AbCdEfGhIjKl" };

            var passed = register.CheckFfd12Marking(new CheckFfd12MarkingTask { ChequeSale = sale }, Cashier);
            sale.Ffd12.MarkingCode = "not a marking code";
            var failed = register.CheckFfd12Marking(new CheckFfd12MarkingTask { ChequeSale = sale }, Cashier);

            Assert.NotEqual(passed.OnlineValidateResult, failed.OnlineValidateResult);
            Assert.False(passed.IsOnlineValidationError);

            // A fractional amount of 0.5 with the valid code must give the same result as one
            // whole piece.
            sale.Amount = 0.5m;
            sale.Ffd12.MarkingCode = "0104601234567890215AbCdEfGhIjKl";
            Assert.Equal(passed.OnlineValidateResult, register.CheckFfd12Marking(new CheckFfd12MarkingTask { ChequeSale = sale }, Cashier).OnlineValidateResult);
        }

        [Fact]
        public void DriverParameters()
        {
            var parameters = Register("COM115").GetCashRegisterDriverParameters();

            Assert.True(parameters.IsCancellationSupported);
            Assert.False(parameters.ZeroCashOnClose);
            // The driver reports a width of 44, while the default settings hold 42 for Font0Width,
            // so the two values are separate.
            Assert.Equal(44, parameters.Font0Width);
        }

        [Fact]
        public void WhatThePrinterDoesNotSupport()
        {
            var register = Register("COM116");

            Assert.Throws<NotSupportedException>(() => register.DoFfd10Correction(new Ffd10CorrectionTask(), Cashier, Screen));
            Assert.Throws<NotSupportedException>(() => register.GetDocumentFiscalTags(new GetFiscalTagsTask(), Cashier));
            // The customer display calls must not throw. Their only trace is a log line that names
            // the method.
            var log = Output(() =>
            {
                register.CustomerDisplayIdle(TimeSpan.FromSeconds(5));
                register.CustomerDisplayText(new CustomerDisplayTextTask());
            });
            Assert.Contains("CustomerDisplayText", log);
        }
    }
}
