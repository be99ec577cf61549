namespace Allabex.Core.Caching
{
    /// <summary>
    /// Тип хранилища закэшированных объектов
    /// </summary>
    public enum StorageType
    {
        /// <summary>
        /// Файлы в каталоге кэша
        /// </summary>
        File
    }
}
