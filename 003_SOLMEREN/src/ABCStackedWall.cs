using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
    /// <summary>
    /// Keeps the estimate property of a stacked wall, or of one of its member walls, on that wall
    /// under its own schema.
    /// </summary>
    class ABCStackedWall
    {
        private Guid schemaId = new Guid("B07083CD-BB06-47AC-88E0-717D5412F920");

        public Schema GetABCStackedWall()
        {
            Schema schema = Schema.Lookup(schemaId);
            if (schema == null)
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetSchemaName("ABCStackedWall")
                             .AddSimpleField("ABC", typeof(string));
                schema = schemaBuilder.Finish();
            }
            return schema;
        }

        /// <summary>
        /// The caller must have a transaction open on the wall's document.
        /// </summary>
        public bool StoreDataInWall(Wall wall, string dataToStore)
        {
            Schema schema = GetABCStackedWall();
            Entity entity = new Entity(schema);
            entity.Set<string>(schema.GetField("ABC"), dataToStore);
            wall.SetEntity(entity);
            return GetTextABC(wall) == dataToStore;
        }

        /// <summary>
        /// Returns an empty string for no element or no stored text.
        /// </summary>
        public string GetTextABC(Element elem)
        {
            if (elem == null) return string.Empty;
            Schema schema = GetABCStackedWall();
            Entity entity = elem.GetEntity(schema);
            if (!entity.IsValid()) return string.Empty;
            return entity.Get<string>(schema.GetField("ABC"));
        }
    }
}
