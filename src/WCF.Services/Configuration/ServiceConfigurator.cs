using Allabex.WCF.Common.Configuration;

namespace Allabex.WCF.Services.Configuration
{
    /// <summary>
    /// Конфигуратор сервера: его настройки
    /// </summary>
    public class ServiceConfigurator
    {
        /// <summary>
        /// Настройки сервера
        /// </summary>
        public ConfigurationSettingsBase Settings { get; set; }
    }
}
