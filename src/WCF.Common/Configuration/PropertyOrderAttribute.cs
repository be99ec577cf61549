using System;

namespace Allabex.WCF.Common.Configuration
{
    /// <summary>
    /// Порядок свойства в окне настроек
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyOrderAttribute : Attribute
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="order">Порядковый номер свойства</param>
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        /// <summary>
        /// Порядковый номер свойства
        /// </summary>
        public int Order { get; private set; }
    }
}
