using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Xunit;

// The plugin keeps static state (debug level, transport, firmware number) and the host stand-in
// one message list, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Front.Api.PrinterCustom.Tests
{
    /// <summary>The host's side of the plugin, as the cash-desk program joins it.</summary>
    internal static class Host
    {
        public const string Password = "888888";

        public static readonly IUser Cashier = new User("Иванова", "500100732259");

        public static readonly View Screen = new View();

        /// <summary>The factory's defaults with the test's own port, so each test gets its own printer.</summary>
        public static CashRegisterSettings Settings(string comPort, string password = Password, string ffd = "1.05")
        {
            var settings = (CashRegisterSettings)new CustomCashRegisterFactory().DefaultDeviceSettings;
            settings.OfdProtocolVersion.Values.ForEach(value => value.IsDefault = value.Name == ffd);
            return Replace(settings,
                new DeviceStringSetting { Name = "ComPortPrinterStringSetting", Value = comPort },
                new DeviceStringSetting { Name = "PasswordAdminStringSetting", Value = password });
        }

        /// <summary>The settings with the named entries replaced; the shared default entries stay untouched.</summary>
        public static CashRegisterSettings Replace(CashRegisterSettings settings, params DeviceSetting[] replacements)
        {
            settings.Settings = settings.Settings.Select(setting => replacements.FirstOrDefault(replacement => replacement.Name == setting.Name) ?? setting).ToList();
            return settings;
        }

        public static IFfdCashRegister Register(string comPort, string password = Password, string ffd = "1.05")
        {
            var register = (IFfdCashRegister)new CustomCashRegisterFactory().Create(Guid.NewGuid(), Settings(comPort, password, ffd));
            register.Start();
            return register;
        }

        /// <summary>A started register on its own printer with the shift open.</summary>
        public static IFfdCashRegister Open(string comPort, string ffd = "1.05")
        {
            var register = Register(comPort, ffd: ffd);
            register.DoOpenSession(new OpenSessionTask(), Cashier, Screen);
            return register;
        }

        public static ChequeSale Sale(string name, decimal price, decimal amount, decimal? sum = null, string taxId = "1")
        {
            return new ChequeSale
            {
                Name = name,
                Price = price,
                Amount = amount,
                Sum = sum ?? price * amount,
                TaxId = taxId,
                Vat = 20m,
                IsTaxable = true,
                ItemCategory = "Goods",
                TransferType = ChequeTransferType.Cash,
            };
        }

        public static ChequeTask Cheque(decimal cash, params ChequeSale[] sales)
        {
            return Fill(new ChequeTask(), cash, sales);
        }

        public static T Fill<T>(T task, decimal cash, params ChequeSale[] sales) where T : ChequeTask
        {
            task.CashierName = Cashier.Name;
            task.Sales = sales.ToList();
            task.ResultSum = sales.Sum(sale => sale.Sum.Value);
            task.CashPayment = cash;
            task.OfdEmail = "";
            task.TableNumberLocalized = "Стол 1";
            task.TextBeforeCheque = Markup();
            task.TextAfterCheque = Markup();
            return task;
        }

        public static Document Markup(params XElement[] lines) => new Document { Markup = new XElement("doc", lines) };

        /// <summary>What the simulated printer put on its paper tape during the action.</summary>
        public static string Tape(Action action)
        {
            return string.Join("\n", Output(action).Split('\n').Where(line => line.StartsWith("[ККТ")));
        }

        /// <summary>All the action wrote to the console: the host's log and the printer's tape.</summary>
        public static string Output(Action action)
        {
            var output = Console.Out;
            var tape = new StringWriter();
            Console.SetOut(tape);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(output);
            }
            return tape.ToString();
        }

        public sealed class User : IUser
        {
            public User(string name, string taxpayerId)
            {
                Name = name;
                TaxpayerId = taxpayerId;
            }

            public string Name { get; }
            public string TaxpayerId { get; }
        }

        public sealed class View : IViewManager
        {
            public List<string> Messages { get; } = new List<string>();

            public void ChangeProgressBarMessage(string message) => Messages.Add(message);
        }
    }
}
