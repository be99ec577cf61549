namespace Allabex.WCF.Services
{
    /// <summary>
    /// Базовый класс сервиса
    /// </summary>
    public abstract class BaseService
    {
        /// <summary>
        /// Формат сообщения об ошибке в обработчике события ({0} - имя события)
        /// </summary>
        protected internal const string errEventHandlerStringFormat = "Ошибка в обработчике события '{0}'.";

        /// <summary>
        /// Признак запущенного сервиса
        /// </summary>
        public static bool Initialized { get; set; }

        /// <summary>
        /// Признак идущего запуска сервиса
        /// </summary>
        public static bool Initializing { get; set; }
    }
}
