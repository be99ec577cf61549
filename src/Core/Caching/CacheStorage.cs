using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Хранилище кэша: каждый объект (описание и данные) в своем файле каталога кэша
    /// </summary>
    public class CacheStorage
    {
        #region Поля
        /// <summary>
        /// Расширение файлов объектов
        /// </summary>
        private const string FileExtension = ".cache";

        private readonly StorageType m_StorageType;
        private readonly string m_CacheDir;
        #endregion

        #region Конструктор
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="storageType">Тип хранилища</param>
        /// <param name="cacheDir">Каталог кэша</param>
        public CacheStorage(StorageType storageType, string cacheDir)
        {
            m_StorageType = storageType;
            m_CacheDir = cacheDir;
        }
        #endregion

        #region Методы
        /// <summary>
        /// Возвращает тип хранилища
        /// </summary>
        public StorageType GetStorageType()
        {
            return m_StorageType;
        }

        /// <summary>
        /// Записывает объект в его файл
        /// </summary>
        public void Write(ObjectContainer container)
        {
            using (FileStream stream = new FileStream(GetFilePath(container.Description.ObjectId), FileMode.Create))
                new BinaryFormatter().Serialize(stream, container);
        }

        /// <summary>
        /// Читает объект из его файла
        /// </summary>
        public ObjectContainer Read(Guid objectId)
        {
            return ReadFile(GetFilePath(objectId));
        }

        /// <summary>
        /// Удаляет файл объекта
        /// </summary>
        public void Delete(CacheObjectInfo objInfo)
        {
            File.Delete(GetFilePath(objInfo.ObjectId));
        }

        /// <summary>
        /// Читает описания всех объектов каталога кэша; файл, который не удалось прочитать, удаляется
        /// </summary>
        public StorageContent ReadAll()
        {
            StorageContent content = new StorageContent();
            foreach (string filePath in Directory.GetFiles(m_CacheDir, "*" + FileExtension))
            {
                try
                {
                    ObjectDescription description = ReadFile(filePath).Description;
                    content.Objects.Add(new CacheObjectInfo() { ObjectId = description.ObjectId, Description = description });
                }
                catch (Exception exc)
                {
                    Guid objectId;
                    Guid.TryParse(Path.GetFileNameWithoutExtension(filePath), out objectId);
                    content.ErrorObjects.Add(new CacheObjectInfo() { ObjectId = objectId }, exc);
                    File.Delete(filePath);
                }
            }

            return content;
        }

        private string GetFilePath(Guid objectId)
        {
            return Path.Combine(m_CacheDir, objectId.ToString() + FileExtension);
        }

        private static ObjectContainer ReadFile(string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                return (ObjectContainer)new BinaryFormatter().Deserialize(stream);
        }
        #endregion
    }
}
