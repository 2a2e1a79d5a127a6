/*
 * Stores one string per Revit element in extensible storage under its own schema GUID, in a field
 * named parameters. The private GetABC looks the schema up and builds it only when it is absent.
 * Set writes the string and reports success as a bool, and Get reads it back. Both catch every
 * exception, so failures show only as false or as an empty string.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
    class StorageCollectedParameterWBS
    {
        private Guid schemaId = new Guid("A27041CD-BB06-47AC-88E0-717D5412F956");

        private Schema GetABC()
        {
            Schema schema = Schema.Lookup(schemaId);

            if (schema == null)
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetSchemaName("CollectParameters")
                             .AddSimpleField("parameters", typeof(string));

                schema = schemaBuilder.Finish();
            }

            return schema;
        }

        public bool Set(Element elem, string dataToStore)
        {

            try
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

                // Set changes the document, so it needs a transaction that the caller has already
                // opened.
                Schema schema = GetABC();
                Entity entity = new Entity(GetABC());
                Field field = schema.GetField("parameters");
                entity.Set<string>(field, dataToStore);
                elem.SetEntity(entity);
                //Проверка
                Entity entityTest = elem.GetEntity(schema);
                string testBool = entityTest.Get<string>(schema.GetField("parameters"));

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public string Get(Element elem)
        {
            string parameters = string.Empty;

            try
            {
                Autodesk.Revit.DB.ExtensibleStorage.Schema schemaABC = null;
                Autodesk.Revit.DB.ExtensibleStorage.Entity entityABC = null;

                schemaABC = GetABC();
                entityABC = elem.GetEntity(schemaABC);

                // An element without this entity yields an empty string, so an empty result cannot
                // tell a missing value from a stored empty one or from a failure.
                if (!entityABC.IsValid())
                {
                    return parameters;
                }

                parameters = entityABC.Get<string>(schemaABC.GetField("parameters"));
            }
            catch (Exception ex)
            {
                return parameters;
            }

            return parameters;
        }
    }
}
