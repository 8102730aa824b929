// Stand-in for the Brarovo Front cash-desk program's API (the host that loads the plugin), not the
// real host: it only lets the plugin's code run. It holds no licence.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public interface IFrontPlugin
    {
    }

    public interface IOperationDataContext
    {
    }

    public interface IOperationService
    {
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
    }

    public static class PluginContext
    {
        public static ILog Log { get; } = new ConsoleLog();
        public static Operations Operations { get; } = new Operations();
        public static Notifications Notifications { get; } = new Notifications();

        /// <summary>Set once the plugin has asked the host to unload it.</summary>
        public static bool ShutdownRequested { get; private set; }

        public static void Shutdown()
        {
            ShutdownRequested = true;
            Log.Warn("Плагин запросил завершение работы.");
        }
    }

    /// <summary>Writes each entry with its level to the console.</summary>
    public sealed class ConsoleLog : ILog
    {
        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));
        public void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message) => Console.WriteLine($"[{level}] {message}");
    }

    public sealed class Operations
    {
        public List<(string Text, string Source, TimeSpan? Timeout)> NotificationMessages { get; } = new List<(string, string, TimeSpan?)>();
        public List<(string Text, string Source, TimeSpan? Timeout)> WarningMessages { get; } = new List<(string, string, TimeSpan?)>();

        /// <summary>
        /// The host's licence check for the module the plugin declares. This stand-in holds no
        /// licence, so it always refuses.
        /// </summary>
        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory)
        {
            var module = factory.GetType().Assembly.GetTypes()
                .Select(type => type.GetCustomAttribute<PluginLicenseModuleIdAttribute>())
                .FirstOrDefault(attribute => attribute != null);
            throw new LicenseRestrictionException($"Нет лицензии на модуль {module?.ModuleId}.");
        }

        public void AddNotificationMessage(string text, string source, TimeSpan? timeout = null)
        {
            NotificationMessages.Add((text, source, timeout));
            PluginContext.Log.Info($"Уведомление ({source}): {text}");
        }

        public void AddWarningMessage(string text, string source, TimeSpan timeout)
        {
            WarningMessages.Add((text, source, timeout));
            PluginContext.Log.Warn($"Предупреждение ({source}): {text}");
        }

        /// <summary>The stand-in has no orders.</summary>
        public IOrder TryGetOrderById(Guid orderId) => null;
    }

    public sealed class Notifications
    {
        public Notification<(IReceiptPrinter, IViewManager)> CafeSessionOpening { get; } = new Notification<(IReceiptPrinter, IViewManager)>();
        public Notification<(IReceiptPrinter, IViewManager)> CafeSessionClosing { get; } = new Notification<(IReceiptPrinter, IViewManager)>();
    }

    public sealed class Notification<T>
    {
        private readonly List<Action<T>> handlers = new List<Action<T>>();

        public IDisposable Subscribe(Action<T> handler)
        {
            handlers.Add(handler);
            return new Subscription(() => handlers.Remove(handler));
        }

        private sealed class Subscription : IDisposable
        {
            private readonly Action unsubscribe;

            public Subscription(Action unsubscribe) => this.unsubscribe = unsubscribe;

            public void Dispose() => unsubscribe();
        }
    }
}
