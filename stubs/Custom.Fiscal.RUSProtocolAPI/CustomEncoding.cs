// Stand-in for the Custom printer's protocol library (simulated printer), not the real library.
using System.Text;

namespace Custom.Fiscal.RUSProtocolAPI.PrinterCodePages
{
    public static class CustomEncoding
    {
        /// <summary>UTF-8 bytes of the text; null gives an empty array.</summary>
        public static byte[] GetBytesFromString(string text)
        {
            return text == null ? new byte[0] : Encoding.UTF8.GetBytes(text);
        }
    }
}
