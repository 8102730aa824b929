using System;
using System.Collections.Generic;
using System.Linq;
using Custom.Fiscal.RUSProtocolAPI.CustomRU;
using Custom.Fiscal.RUSProtocolAPI.Enums;
using Custom.Fiscal.RUSProtocolAPI;


namespace Brarovo.Front.Api.PrinterCustom.Custom
    {
    internal sealed partial class Connector
        {
        /// <seealso cref="PluginContext.Log"/>
        private void WriteSettlementAddressAndPlace()
            {
            // Five header rows with empty text and font 10 are written, so any existing header
            // lines are replaced with blanks.
            List<APITkRow> cheqHead = new List<APITkRow>
                    {
                    new APITkRow
                    {
                    Font = 10,     // Шрифт заголовка
                    LayoutType = 0, // Горизонтальное позиционирование (0 по ширине чека, 1 по левому краю, 2 по правому краю, 3 по центру)
                    Text = ""         // Строка заголовка
                    },
                    new APITkRow
                    {
                    Font = 10,     // Шрифт заголовка
                    LayoutType = 0, // Горизонтальное позиционирование (0 по ширине чека, 1 по левому краю, 2 по правому краю, 3 по центру)
                    Text = ""         // Строка заголовка
                    },
                    new APITkRow
                    {
                    Font = 10,     // Шрифт заголовка
                    LayoutType = 0, // Горизонтальное позиционирование (0 по ширине чека, 1 по левому краю, 2 по правому краю, 3 по центру)
                    Text = ""         // Строка заголовка
                    },
                    new APITkRow
                    {
                    Font = 10,     // Шрифт заголовка
                    LayoutType = 0, // Горизонтальное позиционирование (0 по ширине чека, 1 по левому краю, 2 по правому краю, 3 по центру)
                    Text = ""         // Строка заголовка
                    },
                    new APITkRow
                    {
                    Font = 10,     // Шрифт заголовка
                    LayoutType = 0, // Горизонтальное позиционирование (0 по ширине чека, 1 по левому краю, 2 по правому краю, 3 по центру)
                    Text = ""         // Строка заголовка
                    }
                    };
            // The rows are sent as an array in list order, which is the order of the header lines.
            APIBaseResponse response = printerCustomAPI.SetHeaderConfiguration_V2(PasswordAdmin, cheqHead.ToArray());
            if (response.ErrorCode.Equals(0))
                {
                if (DebugMode > 3)
                    {
                    // This formats the list object itself, not the row texts.
                    PluginContext.Log.Info(string.Format("ConnectorDoCheque :: Записана шапка чека {0}", cheqHead));
                    }
                return;
                }
            else
                {
                throw new CustomException(response);
                }
            }
        }
    }
