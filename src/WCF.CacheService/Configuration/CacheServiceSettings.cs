using System;
using System.Collections.Generic;
using System.Linq;
using Allabex.WCF.Common.Configuration;
using Allabex.Core.Caching;
using System.ComponentModel;
using System.IO;
using System.Configuration;
using System.Drawing.Design;

namespace Allabex.WCF.CacheService.Configuration
{
    /// <summary>
    /// Настройки сервера кэша
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public sealed class CacheServiceSettings : ConfigurationSettingsBase
    {
        /// <summary>
        /// Наименование раздела с настройками
        /// </summary>
        public static readonly string SectionName = "CacheServiceSettings";

        /// <summary>
        /// Категория для свойств сервиса
        /// </summary>
        private const string CategoryCacheService = "1. Сервис кэша";

        /// <summary>
        /// Категория для свойств протокола
        /// </summary>
        private const string CategoryProtocol = "2. Протокол";

        /// <summary>
        /// Хранит экземпляр
        /// </summary>
        private static CacheServiceSettings m_Current = null;

        /// <summary>
        /// Конструктор
        /// </summary>
        public CacheServiceSettings()
        {
        }

        /// <summary>
        /// Инициализация свойств
        /// </summary>
        protected override void Init()
        {
            // Defaults for a section that is absent or new: file storage, the shared default cache
            // folder, logging on, and at most 500 log records.
            Properties.Add(new ConfigurationProperty("StorageType", typeof(StorageType), StorageType.File));
            Properties.Add(new ConfigurationProperty("CacheDir", typeof(string), CommonCacheConstants.DefaultCacheDir));
            Properties.Add(new ConfigurationProperty("LogEventsEnable", typeof(bool), true));
            Properties.Add(new ConfigurationProperty("MaxLogEvents", typeof(int), 500));
        }

        /// <summary>
        /// Тип хранилища для кэшируемых объектов
        /// </summary>
        [DisplayName("Тип хранилища")]
        [ReadOnly(true)]
        [Browsable(true)]
        [PropertyOrder(10)]
        [Category(CategoryCacheService)]
        [Description("Тип хранилища для объектов в кэше.")]
        public StorageType StorageType
        {
            get { return (StorageType)this["StorageType"]; }
            set { this["StorageType"] = value; }
        }

        /// <summary>
        /// Путь к каталогу с кэшем
        /// </summary>
        [Browsable(true)]
        [DisplayName("Каталог кэша")]
        [Editor(typeof(SelectFolderTypeEditor), typeof(UITypeEditor))]
        [Category(CategoryCacheService)]
        [Description("Путь к каталогу c кэшем.")]
        [PropertyOrder(20)]
        public string CacheDir
        {
            get
            {
                string value = this["CacheDir"] as string;
                if (string.IsNullOrEmpty(value))
                    value = CommonCacheConstants.DefaultCacheDir;

                // A value with no drive separator is treated as relative to the application base
                // folder. For example, "Cache" becomes BaseDirectory + "Cache". A rooted path
                // without a drive letter passes through unchanged, because Path.Combine returns a
                // rooted second argument as it is.
                if (!value.Contains(Path.VolumeSeparatorChar))
                    value = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, value);

                return value;
            }
            set
            {
                // Null or empty is never stored. It is replaced by the default folder, so the
                // getter always has a value to resolve.
                if (string.IsNullOrEmpty(value))
                    this["CacheDir"] = CommonCacheConstants.DefaultCacheDir;
                else
                    this["CacheDir"] = value;
            }
        }

        /// <summary>
        /// Включение и отключение протоколирования событий 
        /// </summary>
        [Browsable(true)]
        [Category(CategoryProtocol)]
        [DisplayName("Протоколировать события сервиса")]
        [PropertyOrder(30)]
        [Description("Включение/отключение протоколирования событий сервиса.")]
        [TypeConverter(typeof(BooleanYesNoTypeConverter))]
        public bool LogEventsEnable
        {
            get { return (bool)this["LogEventsEnable"]; }
            set { this["LogEventsEnable"] = value; }
        }

        /// <summary>
        /// Максимальное число записей в протоколе
        /// </summary>
        [Browsable(true)]
        [Category(CategoryProtocol)]
        [PropertyOrder(40)]
        [DisplayName("Максимальное число записей в протоколе")]
        [Description("После превышения заданного значения, первые записи будут утеряны.")]
        public int MaxLogEvents
        {
            get { return (int)this["MaxLogEvents"]; }
            set { this["MaxLogEvents"] = value; }
        }

        //-----------------------------
        // Методы
        //-----------------------------
        /// <summary>
        /// Сохранение настроек сервиса в конфигурационном файле
        /// </summary>
        public override void Save()
        {
            try
            {
                base.Save();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Обновление настроек сервиса с диска
        /// </summary>
        public override void Refresh()
        {
            try
            {
                // Reloads the section from disk first, so the object copied below holds the file's
                // current values rather than the cached ones.
                base.Refresh(SectionName);

                CacheServiceSettings settings = GetSettingsFromConfiguration(Configuration, SectionName) as CacheServiceSettings;
                settings.CopyTo(this);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при обновлении настроек сервиса.", ex);
            }
        }

        /// <summary>
        /// Устанавливает для свойств значения по умолчанию
        /// </summary>
        public override void Reset()
        {
            try
            {
                // A fresh instance carries only the defaults registered in Init.
                CacheServiceSettings setting = GetDefaultValues() as CacheServiceSettings;
                setting.CopyTo(this);
                // Reset persists immediately. The defaults replace what is in the configuration
                // file, not just the values in memory.
                Save();
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при установке настроек сервиса на значения по умолчанию.", ex);
            }
        }

        /// <summary>
        /// Копирует объект
        /// </summary>
        /// <param name="settings">Объект в который копируются настройки</param>
        public override void CopyTo(ConfigurationSettingsBase settings)
        {
            try
            {
                if (settings is CacheServiceSettings)
                {
                    CacheServiceSettings setting = settings as CacheServiceSettings;
                    setting.StorageType = this.StorageType;
                    // This copies the resolved absolute path from the getter, so the target stores
                    // an absolute folder even when this instance holds a relative one.
                    setting.CacheDir = this.CacheDir;
                    setting.LogEventsEnable = this.LogEventsEnable;
                    setting.MaxLogEvents = this.MaxLogEvents;
                }
                else
                {
                    // This exception is wrapped by the catch below, so callers see the general
                    // copy error with this one as its inner exception.
                    throw new ArgumentException("Параметр должен иметь тип 'CacheServiceSettings'.", "settings");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при копировании настроек.", ex);
            }
        }

        /// <summary>
        /// Возвращает копию объекта
        /// </summary>
        /// <returns>Объект - копия</returns>
        public override ConfigurationSettingsBase Copy()
        {
            CacheServiceSettings setting = new CacheServiceSettings();
            this.CopyTo(setting);

            return setting;
        }

        /// <summary>
        /// Получить настройки сервера со значениями по умолчанию
        /// </summary>
        /// <returns>Объект с настройками сервера</returns>
        public override ConfigurationSettingsBase GetDefaultValues()
        {
            return new CacheServiceSettings();
        }

        /// <summary>
        /// Производит проверку на равенство двух объектов настроек сервиса
        /// </summary>
        /// <param name="settings">Объект для сравнения	с данным</param>
        /// <returns>Результат сравнения</returns>
        public override bool Equals(object settings)
        {
            if (settings == null)
                return false;

            if (!(settings is CacheServiceSettings))
                return false;

            // If the base comparison already reports equality, the field-by-field comparison is
            // skipped.
            if (base.Equals(settings))
                return true;

            CacheServiceSettings setting = settings as CacheServiceSettings;

            // Folders are compared after resolution and ignore case under the current culture. A
            // relative value and its absolute equivalent therefore compare as equal.
            if (setting.StorageType != this.StorageType ||
                !setting.CacheDir.Equals(this.CacheDir, StringComparison.CurrentCultureIgnoreCase) ||
                setting.LogEventsEnable != this.LogEventsEnable ||
                setting.MaxLogEvents != this.MaxLogEvents)
                return false;

            return true;
        }

        /// <summary>
        /// Возвращает строку, которая описывает объект
        /// </summary>
        /// <returns>Строка описывающая объект</returns>
        public override string ToString()
        {
            return "";
        }

        //-----------------------------
        // Статические методы
        //-----------------------------
        /// <summary>
        /// Возвращает текущий экземпляр настроек сервиса
        /// </summary>
        public static CacheServiceSettings Current
        {
            get
            {
                // Initialization is lazy, on the first read. Once m_Current is set, neither this
                // property nor Initialize reloads it. Refresh is the way to pick up changes from
                // the file.
                if (m_Current == null)
                {
                    // попытка инициализации настроек во время обращения к свойству
                    Initialize();
                }

                return m_Current;
            }
        }

        /// <summary>
        /// Инициализация сервиса
        /// </summary>
        public static void Initialize()
        {
            // инициализация
            Initialize(GetConfiguration());
        }

        /// <summary>
        /// Инициализация конфигурационными настройками
        /// </summary>
        /// <remarks>
        /// Загружает настройки сервиса из конфигурационного файла в свойства класса
        /// </remarks>
        public static void Initialize(System.Configuration.Configuration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration", "Не задана конфигурация.");

            if (m_Current == null)
            {
                try
                {
                    // GetSection returns null when the file has no such section. The cast throws
                    // if the section is registered with another type.
                    m_Current = (CacheServiceSettings)configuration.GetSection(SectionName);

                    // если в конфигурационном файле нет настроек сервиса в свойство будет содержаться объект со значением null
                    if (m_Current == null)
                    {
                        // Создание настроек 
                        InitDefaultSettings(configuration);
                    }
                }
                catch (Exception ex)
                {
                    // Defaults are installed before the rethrow, so m_Current is set even after a
                    // failed load and later reads do not retry. If writing the defaults fails,
                    // that error replaces the original one.
                    InitDefaultSettings(configuration);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Возвращает конфигурационный файл содержащий настройки сервиса
        /// </summary>
        /// <returns>Конфигурационный файл</returns>
        public static System.Configuration.Configuration GetConfiguration()
        {
            return GetDefaultConfiguration();
        }

        /// <summary>
        /// Метод записывает во временный объект настройки сервиса по умолчанию (с последующим сохранением в конфигурационном файле)
        /// </summary>
        private static void InitDefaultSettings(System.Configuration.Configuration configuration)
        {
            // если экземпляр сервиса не создан
            if (m_Current == null)
            {
                // создание настроек в памяти со значениями по умолчанию
                m_Current = new CacheServiceSettings();
                // Binding the configuration lets the Save and Refresh methods of the in-memory
                // defaults work against the same file.
                m_Current.Configuration = configuration;

                string configFilePath = configuration.FilePath;
                string configFileName = Path.GetFileName(configFilePath);

                // если это не пользовательский Web-конфигурационный файл, то добавляем настройки
                if (!configFileName.Equals("Web.config", StringComparison.CurrentCultureIgnoreCase))
                {
                    try
                    {
                        // добавление настроек сервиса в конфигурационный файл
                        configuration.Sections.Add(SectionName, m_Current);
                        // Full mode writes every property, including those equal to defaults, so
                        // the new section lists all settings explicitly.
                        configuration.Save(ConfigurationSaveMode.Full, false);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Ошибка при создании настроек в конфигурационном файле \"{0}\".", configFilePath), ex);
                    }
                }
            }
        }
    }
}
