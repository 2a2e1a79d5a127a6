using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Collections.Generic;
using System.Linq;

namespace SOLMEREN
{
  /// <summary>
  /// Работа с областью хранения пути к файлу с последними настройками
  /// </summary>
  public class UserParamsStorage
  {
    #region Поля

    /// <summary>
    /// Проект
    /// </summary>
    private readonly Document _document;
    #endregion Поля

    #region Конструкторы

    /// <summary>
    /// Конструктор по проекту
    /// </summary>
    /// <param name="document">Проект</param>
    public UserParamsStorage(Document document)
    {
      _document = document;
    }
    #endregion Конструкторы

    #region Методы
    /// <summary>
    /// Записать в область хранения пути к файлу последних настроект
    /// </summary>
    /// <param name="path"></param>
    public void Write(string path)
    {
      // This creates a DataStorage element when none exists, so the caller has to have a
      // transaction open.
      DataStorage dataStorage = GetDataStorage(true);
      Entity entityToWrite = new Entity(UserParamsStorageShem.GetSchema());
      entityToWrite.Set("PathUserParams", path);
      // Setting the entity replaces any earlier path, so only the most recent path is kept.
      dataStorage.SetEntity(entityToWrite);
    }

    /// <summary>
    /// Прочитать из области хранения путь к файлу последней настройки
    /// </summary>
    /// <returns>Путь к файлу последней настройки</returns>
    public string Read()
    {
      DataStorage dataStorage = GetDataStorage();
      // With no storage or no entity, the method returns an empty string rather than null.
      if (dataStorage == null) return string.Empty;
      Entity entityToRead = dataStorage.GetEntity(UserParamsStorageShem.GetSchema());
      if (entityToRead == null) return string.Empty;
      string stringRead = entityToRead.Get<string>("PathUserParams");
      return stringRead;
    }

    /// <summary>
    /// Получить область хранения пути к файлу
    /// </summary>
    /// <param name="createIfNotExists">Создать если отсутствует</param>
    /// <returns>Область хранения пути к файлу последней настройки</returns>
    private DataStorage GetDataStorage(bool createIfNotExists = false)
    {
      // Scans all DataStorage elements and returns the first one that carries this schema.
      // Storages that belong to other schemas are ignored.
      List<DataStorage> storages = new FilteredElementCollector(_document)
          .OfClass(typeof(DataStorage))
          .OfType<DataStorage>()
          .ToList();
      foreach (var dataStorage in storages)
      {
        Entity existingEntity = dataStorage.GetEntity(UserParamsStorageShem.GetSchema());
        if (existingEntity != null && existingEntity.IsValid()) return dataStorage;
      }
      if (!createIfNotExists) return null;

      // The new storage has no entity yet. Write sets one, so lookups will find it afterwards.
      DataStorage newDataStorage = DataStorage.Create(_document);
      return newDataStorage;
    }
    #endregion Методы
  }

}
