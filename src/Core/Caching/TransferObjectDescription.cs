using System;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Описание объекта для передачи клиенту и от клиента (те же поля, что у описания в кэше)
    /// </summary>
    [Serializable]
    public class TransferObjectDescription : ObjectDescription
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
            Copy(description, this);
        }

        /// <summary>
        /// Возвращает описание объекта в кэше
        /// </summary>
        public ObjectDescription ObjectDescription()
        {
            return Copy(this, new ObjectDescription());
        }

        private static ObjectDescription Copy(ObjectDescription source, ObjectDescription target)
        {
            target.ObjectId = source.ObjectId;
            target.ObjectCode = source.ObjectCode;
            target.ObjectPath = source.ObjectPath;
            target.ObjectTypeName = source.ObjectTypeName;
            target.Properties = source.Properties;
            target.ExpirationTime = source.ExpirationTime;
            return target;
        }
    }
}
