using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
    /// <summary>
    /// The schema of the project's record of the last hidden or isolated elements, with the saved
    /// choice of the duplicate dialog beside it.
    /// </summary>
    public static class LastElementsHide
    {
        private static Guid schemaId = new Guid("B00707CD-BB06-47bC-88E0-705D0911F963");

        public static Schema GetSchemaHide()
        {
            Schema schema = Schema.Lookup(schemaId);
            if (schema != null) return schema;
            SchemaBuilder builder = new SchemaBuilder(schemaId);
            builder.SetSchemaName("LastElementsHide");
            builder.AddSimpleField("ElementsHideLast", typeof(String));
            builder.AddSimpleField("checkedSave", typeof(String));
            return builder.Finish();
        }
    }
}
