using System;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Критерий поиска: свойство описания объекта с заданным значением
    /// </summary>
    [Serializable]
    public class ObjectSearchCriteria
    {
        /// <summary>
        /// Имя свойства
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Значение свойства
        /// </summary>
        public string Value { get; set; }
    }
}
