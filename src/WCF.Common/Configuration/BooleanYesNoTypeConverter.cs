using System;
using System.ComponentModel;
using System.Globalization;

namespace Allabex.WCF.Common.Configuration
{
    /// <summary>
    /// Конвертер логического значения в «Да» / «Нет» и обратно
    /// </summary>
    public class BooleanYesNoTypeConverter : BooleanConverter
    {
        private const string Yes = "Да";
        private const string No = "Нет";

        /// <summary>
        /// Логическое значение в строку «Да» / «Нет»
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is bool && destinationType == typeof(string))
                return (bool)value ? Yes : No;

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Строка «Да» / «Нет» в логическое значение
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (Yes.Equals(value))
                return true;
            if (No.Equals(value))
                return false;

            return base.ConvertFrom(context, culture, value);
        }
    }
}
