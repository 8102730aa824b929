/*
 * Reads the GTINCodeEmulation entry from CustomDriverParameters.CustomDriverParameterList into
 * GTINCode when LoadConfig runs; without a match, GTINCode keeps its previous value, which is null
 * before any successful load.
 */
using Custom.Fiscal.RUSProtocolAPI;
using System;
using System.Linq;
using Brarovo.Front.Api.PrinterCustom.AppConfig.Data;

namespace Brarovo.Front.Api.PrinterCustom.Custom
{
    public static class Configuration
    {
        public static void LoadConfig()
        {
            var code = CustomDriverParameters.CustomDriverParameterList.FirstOrDefault(cnl => cnl.Name.Equals("GTINCodeEmulation"));
            if (code != null)
            {
                GTINCode = code.Value;
            }
        }
        public static string GTINCode { get; private set; }
    }
}
