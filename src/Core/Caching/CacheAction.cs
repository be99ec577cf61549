namespace Allabex.Core.Caching
{
    /// <summary>
    /// Действие над кэшем
    /// </summary>
    public enum CacheAction
    {
        /// <summary>
        /// Добавление объекта
        /// </summary>
        Adding,
        /// <summary>
        /// Обновление объекта
        /// </summary>
        Updating,
        /// <summary>
        /// Чтение объекта
        /// </summary>
        Reading,
        /// <summary>
        /// Удаление объекта клиентом
        /// </summary>
        Deleting,
        /// <summary>
        /// Поиск объектов
        /// </summary>
        Searching,
        /// <summary>
        /// Удаление объекта сервисом (срок хранения истек, файл поврежден)
        /// </summary>
        Removing
    }
}
