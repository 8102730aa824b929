namespace Brarovo.Front.Api.PrinterCustom
{
    /// <summary>
    /// Конфигурация драйвера для Custom Q3X
    /// </summary>
    internal class CustomCashRegisterConfiguration
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public CustomCashRegisterConfiguration()
        {

        }
    }
}
