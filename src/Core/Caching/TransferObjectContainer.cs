using System;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Контейнер объекта для передачи клиенту
    /// </summary>
    [Serializable]
    public class TransferObjectContainer
    {
        /// <summary>
        /// Конструктор по контейнеру объекта в кэше
        /// </summary>
        public TransferObjectContainer(ObjectContainer container)
        {
            Data = container.Data;
            Description = new TransferObjectDescription(container.Description);
        }

        /// <summary>
        /// Сериализованный объект
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Описание объекта
        /// </summary>
        public TransferObjectDescription Description { get; set; }
    }
}
