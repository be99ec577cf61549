using System;
using System.Collections.Generic;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Описание объекта для передачи клиенту и от клиента
    /// </summary>
    [Serializable]
    public class TransferObjectDescription
    {
        /// <summary>
        /// Конструктор (описание заполняет клиент)
        /// </summary>
        public TransferObjectDescription()
        {
        }

        /// <summary>
        /// Конструктор по описанию объекта в кэше
        /// </summary>
        public TransferObjectDescription(ObjectDescription description)
        {
            ObjectId = description.ObjectId;
            ObjectCode = description.ObjectCode;
            ObjectPath = description.ObjectPath;
            ObjectTypeName = description.ObjectTypeName;
            Properties = description.Properties;
            ExpirationTime = description.ExpirationTime;
        }

        /// <summary>
        /// Идентификатор объекта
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
        /// Свойства объекта (имя - значение)
        /// </summary>
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Время истечения срока хранения (null - хранится до удаления)
        /// </summary>
        public DateTime? ExpirationTime { get; set; }

        /// <summary>
        /// Возвращает описание объекта в кэше
        /// </summary>
        public ObjectDescription ObjectDescription()
        {
            return new ObjectDescription()
            {
                ObjectId = ObjectId,
                ObjectCode = ObjectCode,
                ObjectPath = ObjectPath,
                ObjectTypeName = ObjectTypeName,
                Properties = Properties,
                ExpirationTime = ExpirationTime
            };
        }
    }
}
