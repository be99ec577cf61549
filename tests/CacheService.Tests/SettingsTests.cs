/*
 * Checks the cache service settings in the configuration file at TestService.ConfigPath, and how
 * the settings dialog shows them. The first test changes the shared CacheServiceSettings.Current
 * object in turn through Save, a direct edit of the file with Refresh, and Reset, checking both
 * the object and the file text after each step. The other two read the type descriptors: the order
 * of the four settings and the Yes/No converter of LogEventsEnable.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using Allabex.WCF.CacheService.Configuration;
using Xunit;

namespace Allabex.WCF.CacheService.Tests
{
    /// <summary>
    /// Настройки сервиса в конфигурационном файле и правила окна настроек
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreWrittenSavedRefreshedAndReset()
        {
            // The test requires the shared server to exist before it reads the configuration file.
            Assert.NotNull(TestService.Server);
            CacheServiceSettings settings = CacheServiceSettings.Current;
            string path = TestService.ConfigPath;
            Assert.Contains("MaxLogEvents=\"500\"", File.ReadAllText(path));

            settings.MaxLogEvents = 42;
            settings.Save();
            Assert.Contains("MaxLogEvents=\"42\"", File.ReadAllText(path));

            // The file is edited directly, so Refresh must read the new value 77 from disk.
            File.WriteAllText(path, File.ReadAllText(path).Replace("MaxLogEvents=\"42\"", "MaxLogEvents=\"77\""));
            settings.Refresh();
            Assert.Equal(77, settings.MaxLogEvents);
            settings.LogEventsEnable = false;
            settings.Save();
            Assert.Contains("LogEventsEnable=\"False\"", File.ReadAllText(path));

            // Reset restores the defaults of 500 and True and writes them back to the file.
            settings.Reset();
            Assert.Equal(500, settings.MaxLogEvents);
            Assert.True(settings.LogEventsEnable);
            Assert.Contains("MaxLogEvents=\"500\"", File.ReadAllText(path));
            Assert.Contains("LogEventsEnable=\"True\"", File.ReadAllText(path));
            // CacheDir is pointed back at the test cache directory after Reset, for the other
            // tests that use it.
            settings.CacheDir = TestService.CacheDir;
        }

        [Fact]
        public void DialogListsTheFourSettingsInPropertyOrder()
        {
            // The properties come from the type's converter, which sets the order the settings
            // dialog shows.
            PropertyDescriptorCollection properties = TypeDescriptor.GetConverter(typeof(CacheServiceSettings)).GetProperties(new CacheServiceSettings());

            Assert.Equal(new[] { "StorageType", "CacheDir", "LogEventsEnable", "MaxLogEvents" }, properties.Cast<PropertyDescriptor>().Select(property => property.Name));
        }

        [Fact]
        public void LogEventsEnableShowsAsYesOrNo()
        {
            // The converter is taken from the property itself, so it is the one the dialog uses
            // for this setting.
            TypeConverter converter = TypeDescriptor.GetProperties(typeof(CacheServiceSettings))["LogEventsEnable"].Converter;

            // True is shown as "Да" and false as "Нет", and the same strings convert back to the
            // boolean values.
            Assert.Equal("Да", converter.ConvertToString(true));
            Assert.Equal("Нет", converter.ConvertToString(false));
            Assert.Equal(true, converter.ConvertFromString("Да"));
            Assert.Equal(false, converter.ConvertFromString("Нет"));
        }
    }
}
