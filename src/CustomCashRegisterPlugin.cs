/*
 * Connects the cash-register factory to the host. Constructing the plugin registers the factory
 * and subscribes to the cafe session opening and closing notifications, keeping each returned
 * handle in subscriptions. A license, payment-system or device registration error is logged, the
 * plugin asks the host to shut it down, and the constructor stops. Dispose releases those handles
 * and detaches the assembly resolver that LoadSuff may have attached. LoadSuff loads an assembly
 * from a file while the resolver maps requests for this plugin's assembly name onto the copy
 * already loaded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.PrinterCustom
{
    [PluginLicenseModuleId(21034701)]
    [UsedImplicitly]
    public sealed class CustomCashRegisterPlugin : IFrontPlugin, IDisposable
    
    {
        /// <summary>
        /// Filled in registration order; after an early failure it holds only the handles obtained
        /// before the failing call.
        /// </summary>
        private readonly List<IDisposable> subscriptions;

        public void Dispose()
        {
            // Removing a handler that was never added does nothing, so Dispose works whether or
            // not LoadSuff was called.
            AppDomain.CurrentDomain.AssemblyResolve -= this.CurrentDomain_AssemblyResolve;
            if (this.subscriptions != null)
            {
                // Null handles are skipped, and the rest are disposed in the order they were
                // registered.
                foreach (var v in subscriptions)
                {
                    if (v == null) continue;
                    v.Dispose();
                }
            }
        }

        #region 1

        public void LoadSuff(string _assemblyFile)
        {
            // The resolver is attached once, before LoadFrom, so references to this assembly made
            // while loading resolve to the copy already in memory; Dispose detaches it.
            AppDomain.CurrentDomain.AssemblyResolve -= this.CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.AssemblyResolve += this.CurrentDomain_AssemblyResolve;
            // Errors from LoadFrom reach the caller, and the resolver stays attached until
            // Dispose.
            Assembly.LoadFrom(_assemblyFile);
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only the simple name is compared, so a request for this assembly with any version,
            // culture or key token resolves to the loaded copy; other names return null and
            // resolution goes on elsewhere.
            var name1 = new AssemblyName(args.Name);
            if (name1.Name == "Brarovo.Front.Api.PrinterCustom")
                return typeof(CustomCashRegisterPlugin).Assembly;
            return null;
        }

        #endregion

        public CustomCashRegisterPlugin()
        {
            this.subscriptions = new List<IDisposable>();
            var cashRegisterFactory = new CustomCashRegisterFactory();

            try
            {
                // Registration runs first, so if it fails no notification handler is subscribed.
                subscriptions.Add(
                    PluginContext
                        .Operations
                        .RegisterCashRegisterFactory(cashRegisterFactory));
                subscriptions.Add(
                    PluginContext
                        .Notifications
                        .CafeSessionOpening
                        .Subscribe(CafeSessionOpeningSubscribe));
                subscriptions.Add(
                    PluginContext
                        .Notifications
                        .CafeSessionClosing
                        .Subscribe(CafeSessionClosingSubscribe));
            }
            catch (LicenseRestrictionException ex)
            {
                // Any of the three handled exceptions ends the same way: the message is logged,
                // shutdown is requested and the return skips the success log; other exception
                // types leave the constructor.
                PluginContext
                    .Log
                    .Error(
                        $"{MethodBase.GetCurrentMethod().Name}:: Custom Q3X-F cash register factory: '{cashRegisterFactory.CodeName}' wasn't registered. Reason: {ex.Message}");
                PluginContext.Shutdown();

                return;
            }
            catch (PaymentSystemRegistrationException psEx)
            {
                PluginContext
                    .Log
                    .Error(
                        $"{MethodBase.GetCurrentMethod().Name} :: Custom Q3X-F cash register factory: '{cashRegisterFactory.CodeName}' wasn't registered. Reason: {psEx.Message}");
                PluginContext.Shutdown();

                return;
            }
            catch (DeviceRegistrationException drEx)
            {
                PluginContext
                    .Log
                    .Error(
                        $"{MethodBase.GetCurrentMethod().Name} :: Custom Q3X-F cash register factory: '{cashRegisterFactory.CodeName}' wasn't registered. Reason: {drEx.Message}");
                PluginContext.Shutdown();

                return;
            }
            PluginContext
                .Log
                .Info(
                    $"Custom Q3X-F cash register factory: '{cashRegisterFactory.CodeName}' was successfully registered on server.");
        }

        /// <summary>
        /// Both session handlers ignore the printer and only replace the progress bar text shown by
        /// the view manager.
        /// </summary>
        private void CafeSessionClosingSubscribe(
            (IReceiptPrinter, IViewManager) obj)
        {
            obj.Item2.ChangeProgressBarMessage("А если так закрыть");
        }

        private void CafeSessionOpeningSubscribe(
            (IReceiptPrinter, IViewManager) obj)
        {
            obj.Item2.ChangeProgressBarMessage("А если так открыть");
        }
    }
}
