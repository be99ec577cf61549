using System.Configuration;
using System.Reflection;

namespace Allabex.WCF.Common.Configuration
{
    /// <summary>
    /// Базовый класс настроек: раздел конфигурационного файла программы
    /// </summary>
    public abstract class ConfigurationSettingsBase : ConfigurationSection
    {
        #region Поля
        private readonly ConfigurationPropertyCollection m_Properties = new ConfigurationPropertyCollection();
        private System.Configuration.Configuration m_Configuration;
        private string m_RefreshedSectionName;
        #endregion

        #region Конструктор
        /// <summary>
        /// Конструктор: наследник объявляет свойства в Init (Properties.Add); Mono сам Init не вызывает
        /// </summary>
        protected ConfigurationSettingsBase()
        {
            Init();
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Свойства настроек (собственные у каждого экземпляра)
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get { return m_Properties; }
        }

        /// <summary>
        /// Конфигурация, в которой хранятся настройки
        /// </summary>
        public System.Configuration.Configuration Configuration
        {
            get
            {
                if (m_Configuration == null)
                {
                    // В Mono нет ConfigurationElement.CurrentConfiguration: конфигурация раздела хранится в его внутреннем свойстве Configuration
                    PropertyInfo property = typeof(ConfigurationElement).GetProperty("CurrentConfiguration")
                        ?? typeof(ConfigurationElement).GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic);
                    m_Configuration = (System.Configuration.Configuration)property.GetValue(this, null);
                }

                return m_Configuration;
            }
            set { m_Configuration = value; }
        }
        #endregion

        #region Методы
        /// <summary>
        /// Сохранение настроек в конфигурационном файле
        /// </summary>
        public virtual void Save()
        {
            // После Refresh раздел конфигурации - другой объект: в него копируются эти настройки
            if (m_RefreshedSectionName != null)
                CopyTo(GetSettingsFromConfiguration(Configuration, m_RefreshedSectionName));

            Configuration.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Обновление настроек с диска
        /// </summary>
        public abstract void Refresh();

        /// <summary>
        /// Перечитывает конфигурационный файл в Configuration
        /// </summary>
        /// <param name="sectionName">Наименование раздела с настройками</param>
        protected void Refresh(string sectionName)
        {
            m_RefreshedSectionName = sectionName;
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = Configuration.FilePath };
            Configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Устанавливает значения по умолчанию и сохраняет их
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Копирует настройки в другой объект
        /// </summary>
        public abstract void CopyTo(ConfigurationSettingsBase settings);

        /// <summary>
        /// Возвращает копию настроек
        /// </summary>
        public abstract ConfigurationSettingsBase Copy();

        /// <summary>
        /// Возвращает настройки со значениями по умолчанию
        /// </summary>
        public abstract ConfigurationSettingsBase GetDefaultValues();

        /// <summary>
        /// Возвращает настройки из раздела конфигурации
        /// </summary>
        public static ConfigurationSettingsBase GetSettingsFromConfiguration(System.Configuration.Configuration configuration, string sectionName)
        {
            return configuration.GetSection(sectionName) as ConfigurationSettingsBase;
        }

        /// <summary>
        /// Возвращает конфигурационный файл программы
        /// </summary>
        public static System.Configuration.Configuration GetDefaultConfiguration()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }
        #endregion
    }
}
