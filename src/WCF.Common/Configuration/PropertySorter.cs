using System;
using System.ComponentModel;
using System.Linq;

namespace Allabex.WCF.Common.Configuration
{
    /// <summary>
    /// Конвертер класса настроек: только свойства с PropertyOrder, в их порядке
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        /// <summary>
        /// Возвращает упорядоченные свойства настроек
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptor[] properties = TypeDescriptor.GetProperties(value, attributes).Cast<PropertyDescriptor>()
                .Where(property => property.Attributes[typeof(PropertyOrderAttribute)] != null)
                .OrderBy(property => ((PropertyOrderAttribute)property.Attributes[typeof(PropertyOrderAttribute)]).Order)
                .ToArray();

            return new PropertyDescriptorCollection(properties);
        }
    }
}
