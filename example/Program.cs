// The host's part of loading the plugin, and no more: the plugin's configuration comes from
// src/App.config (copied beside this program as Example.exe.config), the plugin is created as the
// cash-desk program creates it, then disposed.
using System;
using Brarovo.Front.Api;
using Brarovo.Front.Api.PrinterCustom;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            using (var plugin = new CustomCashRegisterPlugin())
            {
                Console.WriteLine($"Плагин создан; завершение работы запрошено: {PluginContext.ShutdownRequested}");
            }
        }
    }
}
