using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
  /// <summary>
  /// Keeps the project's estimate structure (its XML text) in a DataStorage element of the
  /// document, as UserParamsStorage keeps the user-parameters path.
  /// </summary>
  public class SettingsDataStorage
  {
    private readonly Document _document;
    private readonly Guid _schemaId;
    private readonly string _name;

    public SettingsDataStorage(Document document)
      : this(document, new Guid("A27047CD-BB06-47bC-88E0-705D5411F970"), "Settings")
    {
    }

    protected SettingsDataStorage(Document document, Guid schemaId, string name)
    {
      _document = document;
      _schemaId = schemaId;
      _name = name;
    }

    /// <summary>
    /// Replaces the stored text. Creates the DataStorage element when none exists, so the caller
    /// has to have a transaction open.
    /// </summary>
    public void Write(string text)
    {
      DataStorage dataStorage = GetDataStorage(true);
      Entity entity = new Entity(GetSchema());
      entity.Set(_name, text);
      dataStorage.SetEntity(entity);
    }

    /// <summary>
    /// The stored text, or an empty string when nothing is stored.
    /// </summary>
    public string Read()
    {
      DataStorage dataStorage = GetDataStorage();
      if (dataStorage == null) return string.Empty;
      return dataStorage.GetEntity(GetSchema()).Get<string>(_name);
    }

    private Schema GetSchema()
    {
      Schema schema = Schema.Lookup(_schemaId);
      if (schema != null) return schema;
      SchemaBuilder schemaBuilder = new SchemaBuilder(_schemaId);
      schemaBuilder.SetSchemaName(_name).AddSimpleField(_name, typeof(string));
      return schemaBuilder.Finish();
    }

    private DataStorage GetDataStorage(bool createIfNotExists = false)
    {
      List<DataStorage> storages = new FilteredElementCollector(_document)
          .OfClass(typeof(DataStorage))
          .OfType<DataStorage>()
          .ToList();
      foreach (var dataStorage in storages)
      {
        if (dataStorage.GetEntity(GetSchema()).IsValid()) return dataStorage;
      }
      if (!createIfNotExists) return null;
      return DataStorage.Create(_document);
    }
  }

  /// <summary>
  /// Keeps the choices of the duplicate dialog's check boxes in the document.
  /// </summary>
  public class StorageForCopyCheckBox : SettingsDataStorage
  {
    public StorageForCopyCheckBox(Document document)
      : base(document, new Guid("A27047CD-BB06-47bC-88E0-705D5411F971"), "CopyCheckBox")
    {
    }
  }
}
