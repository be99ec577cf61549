using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Allabex.WCF.CacheService
{
    /// <summary>
    /// Допускает в параметрах метода, выполняемого по имени, только типы данных сервиса:
    /// типы его сборки, строки, Guid, даты и коллекции из них
    /// </summary>
    internal class MethodParamsBinder : SerializationBinder
    {
        #region Поля
        /// <summary>
        /// Generic entries are open definitions, so their arguments are checked separately. The
        /// string comparer's definition is listed because a serialized dictionary carries its
        /// comparer.
        /// </summary>
        private static readonly Type[] s_AllowedTypes =
        {
            typeof(object), typeof(string), typeof(Guid), typeof(DateTime), typeof(Nullable<>), typeof(List<>),
            typeof(Dictionary<,>), typeof(KeyValuePair<,>), EqualityComparer<string>.Default.GetType().GetGenericTypeDefinition()
        };
        #endregion

        #region Методы
        /// <summary>
        /// Тип десериализуемого объекта; недопустимый тип прерывает десериализацию
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // A type that does not resolve yields null and is rejected like a disallowed one.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException(string.Format("Тип '{0}' не допускается в параметрах метода сервиса.", typeName));

            return type;
        }

        private static bool IsAllowed(Type type)
        {
            // Arrays are judged by their element type, recursively for nested arrays.
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            // Both the definition and every argument must pass. List<Guid> passes, but List<int>
            // fails because int is not listed.
            if (type.IsGenericType)
                return s_AllowedTypes.Contains(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);

            // Any type from this assembly is allowed. Other non-generic types must appear in the
            // list exactly.
            return type.Assembly == typeof(MethodParamsBinder).Assembly || s_AllowedTypes.Contains(type);
        }
        #endregion
    }
}
