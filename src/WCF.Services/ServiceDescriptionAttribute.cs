using System;

namespace Allabex.WCF.Services
{
    /// <summary>
    /// Описание сервиса, которое показывает программа-хост
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceDescriptionAttribute : Attribute
    {
        /// <summary>
        /// Имя сервиса
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Отображаемое имя сервиса
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Описание сервиса
        /// </summary>
        public string Description { get; set; }
    }
}
