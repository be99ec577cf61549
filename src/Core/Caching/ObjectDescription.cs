using System;
using System.Collections.Generic;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Описание объекта в кэше
    /// </summary>
    [Serializable]
    public class ObjectDescription
    {
        /// <summary>
        /// Идентификатор объекта (назначается кэшем, если не задан)
        /// </summary>
        public Guid ObjectId { get; set; }

        /// <summary>
        /// Код объекта
        /// </summary>
        public string ObjectCode { get; set; }

        /// <summary>
        /// Путь к объекту
        /// </summary>
        public string ObjectPath { get; set; }

        /// <summary>
        /// Имя типа объекта
        /// </summary>
        public string ObjectTypeName { get; set; }

        /// <summary>
        /// Свойства объекта (имя - значение), по ним ищут критерии поиска
        /// </summary>
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Время истечения срока хранения (null - хранится до удаления)
        /// </summary>
        public DateTime? ExpirationTime { get; set; }
    }
}
