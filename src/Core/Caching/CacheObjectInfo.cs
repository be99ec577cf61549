using System;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Запись кэша об объекте
    /// </summary>
    [Serializable]
    public class CacheObjectInfo
    {
        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        public Guid ObjectId { get; set; }

        /// <summary>
        /// Описание объекта
        /// </summary>
        public ObjectDescription Description { get; set; }
    }
}
