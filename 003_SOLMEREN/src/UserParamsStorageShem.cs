using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Linq;

namespace SOLMEREN
{
  /// <summary>
  /// Схема для записи и чтения пути к файлу с последеми настройками параметров пользователя
  /// </summary>
  public class UserParamsStorageShem
  {
    #region Свойства
    /// <summary>
    /// Идентификатор Схемы
    /// </summary>
    private static readonly Guid schemaId = new Guid("A27047CD-BB06-47bC-88E0-705D5411F962");
    #endregion Свойства

    #region Методы
    /// <summary>
    /// Получить схему для чтения и записи пути к файлу
    /// </summary>
    /// <returns>Схема</returns>
    public static Schema GetSchema()
    {
      // The schema is registered once per session. Lookup returns the existing one, because
      // building the same GUID again would fail.
      Schema schema = Schema.Lookup(schemaId);
      if (schema != null) return schema;

      // The field name must match the "PathUserParams" used by UserParamsStorage for reading and
      // writing.
      SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
      schemaBuilder.SetSchemaName("UserParams")
          .AddSimpleField("PathUserParams", typeof(string));

      schema = schemaBuilder.Finish();
      return schema;
    }
    #endregion
  }
}
