using System.Reflection;

namespace Allabex.WCF.Common
{
    /// <summary>
    /// Сведения о программе, в которой работает сервис
    /// </summary>
    public static class AppHostInfo
    {
        /// <summary>
        /// Версия программы
        /// </summary>
        public static string ExeVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString(); }
        }
    }
}
