using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace SOLMEREN
{
    /// <summary>
    /// Keeps the full estimate property of each element in extensible storage, as
    /// WBSForDataStorage keeps the work codes, under its own schema.
    /// </summary>
    class ABCForDataStorage
    {
        private readonly Guid schemaId;
        private readonly string schemaName;

        public ABCForDataStorage() : this(new Guid("B07083CD-BB06-47AC-88E0-717D5412F910"), "ABC") { }

        protected ABCForDataStorage(Guid schemaId, string schemaName)
        {
            this.schemaId = schemaId;
            this.schemaName = schemaName;
        }

        public Schema GetABC()
        {
            Schema schema = Schema.Lookup(schemaId);
            if (schema == null)
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetSchemaName(schemaName)
                             .AddSimpleField("ABC", typeof(string));
                schema = schemaBuilder.Finish();
            }
            return schema;
        }

        /// <summary>
        /// The caller must have a transaction open on the element's document.
        /// </summary>
        public bool StoreABC(Element elem, string dataToStore)
        {
            Schema schema = GetABC();
            Entity entity = new Entity(schema);
            entity.Set<string>(schema.GetField("ABC"), dataToStore);
            elem.SetEntity(entity);
            return GetTextABC(elem) == dataToStore;
        }

        public bool StoreABCForList(Document doc, IList<ElementId> elemIdList, string dataToStore)
        {
            SubTransaction tx = new SubTransaction(doc);
            tx.Start();
            foreach (ElementId elemId in elemIdList)
                StoreABC(doc.GetElement(elemId), dataToStore);
            return tx.Commit() == TransactionStatus.Committed;
        }

        /// <summary>
        /// Returns an empty string for no element or when it has no estimate-property entity.
        /// </summary>
        public string GetTextABC(Element elem)
        {
            try
            {
                Schema schema = GetABC();
                Entity entity = elem.GetEntity(schema);
                if (!entity.IsValid()) return string.Empty;
                return entity.Get<string>(schema.GetField("ABC"));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
