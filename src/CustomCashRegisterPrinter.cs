/*
 * Keeps a process-wide list of printer records, each pairing a device id and its settings with a
 * Connector. The device id and settings are fixed at construction, while the connector can be
 * swapped later through setConnector.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.PrinterCustom;

namespace Brarovo.Front.Api.PrinterCustom
{
    using Brarovo.Front.Api.Data.Device.Settings;
    using Brarovo.Front.Api.PrinterCustom.Custom;

    static class CustomCashRegisterPrinter
    {
        
        /// <summary>
        /// Static and public, so any code in the assembly shares and can change this one list.
        /// </summary>
        public static List<Printers> listOfPrinters = new List<Printers>();

        public class Printers
        {
            private Guid deviceid;
            private Connector connector;
            private CashRegisterSettings cashregistersettings;

            public Guid DeviceId => deviceid;
            public Connector Connector => connector;
            public CashRegisterSettings CashRegisterSettings => cashregistersettings;
            public Printers(Guid deviceId, Connector connector, CashRegisterSettings cashRegisterSettings)
            {
                this.connector = connector;
                this.deviceid = deviceId;
                this.deviceid = deviceId;
                cashregistersettings = cashRegisterSettings;

            }

            public void setConnector(Connector connector)
            {
                this.connector = connector;
            }
        }
    }
}
