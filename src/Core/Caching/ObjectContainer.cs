using System;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Контейнер объекта: данные и описание
    /// </summary>
    [Serializable]
    public class ObjectContainer
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="obj">Сериализованный объект</param>
        /// <param name="description">Описание объекта (хранится тот же экземпляр)</param>
        public ObjectContainer(byte[] obj, ObjectDescription description)
        {
            Data = obj;
            Description = description;
        }

        /// <summary>
        /// Сериализованный объект
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Описание объекта
        /// </summary>
        public ObjectDescription Description { get; set; }
    }
}
