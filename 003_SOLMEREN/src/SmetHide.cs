/*
 * Supplies the extensible-storage schema, with one string field, that SmetHideDataStorage reads
 * and writes.
 */
using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
    public static class SmetHide
    {
        private static Guid schemaId = new Guid("B00707CD-BB06-47bC-88E0-705D0911F962");

        public static Schema GetSchema()
        {
            // Lookup finds the schema once it is registered in the session; otherwise Finish
            // builds and registers it under the same fixed GUID.
            Schema schema = Schema.Lookup(schemaId);
            if (schema != null) return schema;
            SchemaBuilder builder = new SchemaBuilder(schemaId);
            builder.SetSchemaName("SmetShem")
                    .AddSimpleField("smetElemen", typeof(String));
            return builder.Finish();
        }
    }
}
