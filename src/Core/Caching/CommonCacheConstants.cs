using System;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Общие константы кэша
    /// </summary>
    public static class CommonCacheConstants
    {
        /// <summary>
        /// Каталог кэша по умолчанию (относительно каталога программы)
        /// </summary>
        public const string DefaultCacheDir = "Cache";

        /// <summary>
        /// Период сканирования кэша на объекты с истекшим сроком хранения
        /// </summary>
        public static readonly TimeSpan CacheScanPeriod = TimeSpan.FromSeconds(5);
    }
}
