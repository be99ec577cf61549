namespace Allabex.WCF.Common
{
    /// <summary>
    /// Общие константы сервисов
    /// </summary>
    public static class CommonServiceConstants
    {
        /// <summary>
        /// Пространство имен контрактов сервисов
        /// </summary>
        public const string TargetNamespace = "http://allabex.ru";
    }
}
