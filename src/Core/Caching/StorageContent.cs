using System;
using System.Collections.Generic;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Содержимое хранилища, прочитанное при восстановлении кэша
    /// </summary>
    public class StorageContent
    {
        /// <summary>
        /// Восстановленные объекты
        /// </summary>
        public List<CacheObjectInfo> Objects { get; } = new List<CacheObjectInfo>();

        /// <summary>
        /// Объекты хранилища, которые не удалось прочитать
        /// </summary>
        public Dictionary<CacheObjectInfo, Exception> ErrorObjects { get; } = new Dictionary<CacheObjectInfo, Exception>();
    }
}
