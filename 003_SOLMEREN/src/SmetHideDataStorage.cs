/*
 * Keeps a single string in the document's extensible storage under the SmetHide schema, on the
 * first DataStorage that holds a valid entity of that schema. Write replaces the stored string and
 * needs an open transaction. Read returns an empty string when nothing is stored.
 */
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    internal class SmetHideDataStorage
    {
        private readonly Document _document;

        public SmetHideDataStorage(Document document)
        {
            _document = document;
        }

        public void Write(string listId)
        {
            // Write builds a new entity, so the previous value is replaced rather than merged. A
            // DataStorage is created when none carries the schema.
            DataStorage ds = GetDataStorage(true);
            Entity entity = new Entity(SmetHide.GetSchema());
            entity.Set("smetElemen", listId);
            ds.SetEntity(entity);
        }

        public string Read()
        {
            DataStorage data = GetDataStorage();
            if (data == null)
                return string.Empty;

            Entity entity = data.GetEntity(SmetHide.GetSchema());
            if (entity == null) return string.Empty;
            string id = entity.Get<string>("smetElemen");
            return id;
        }
        /// <summary>
        /// Only storage with a valid entity counts as found, so Read never gets an entity that
        /// lacks the schema.
        /// </summary>
        private DataStorage GetDataStorage(bool createIfNotExists = false)
        {
            var ds = new FilteredElementCollector(_document)
                .OfClass(typeof(DataStorage))
                .OfType<DataStorage>()
                .ToList();

            foreach (var dataStorage in ds)
            {
                Entity entity = dataStorage.GetEntity(SmetHide.GetSchema());
                if (entity != null && entity.IsValid())
                    return dataStorage;
            }

            if (!createIfNotExists) return null;
            DataStorage data = DataStorage.Create(_document);
            return data;
        }

    }
}
