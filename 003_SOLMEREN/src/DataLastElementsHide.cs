/*
 * Stores two strings in the document's extensible storage under one schema from LastElementsHide:
 * a list of element ids and a saved duplicate choice. Every read and write first looks for the
 * DataStorage element that already carries a valid entity of that schema. Writes create a new
 * DataStorage when none is found, and they merge into the stored entity so that the other field is
 * kept. Reads return null when no such storage or entity exists.
 */
using Autodesk.Revit.DB;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Windows.Forms;

namespace SOLMEREN
{
    internal class DataLastElementsHide
    {
        private readonly Document _document;
        
        public DataLastElementsHide(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Any earlier list is replaced, not appended to; the saved duplicate choice beside it is
        /// kept. Needs an open transaction, because it may create a DataStorage element.
        /// </summary>
        public void WriteListHide(string listHideId)
        {
            DataStorage ds = GetDataStorage(true);
            Entity entity = GetOrNewEntity(ds);
            entity.Set("ElementsHideLast", listHideId);
            ds.SetEntity(entity);
        }

        /// <summary>
        /// Works like WriteListHide but for the checkedSave field: the stored id list is kept, and
        /// an open transaction is needed.
        /// </summary>
        public void WriteCheckedDuplicate(string checkedSave)
        {
            DataStorage ds = GetDataStorage(true);
            Entity entity = GetOrNewEntity(ds);
            entity.Set("checkedSave", checkedSave);
            ds.SetEntity(entity);
        }

        /// <summary>
        /// Without creation, GetDataStorage returns only storage whose entity is valid, so a null
        /// result means nothing was ever written.
        /// </summary>
        public string ReadListHide()
        {
            DataStorage data = GetDataStorage();
            if (data == null)
                return null;

            Entity entity = data.GetEntity(LastElementsHide.GetSchemaHide());
            if (entity == null) return null;
            string id = entity.Get<string>("ElementsHideLast");
            return id;
        }

        /// <summary>
        /// Uses the same lookup as ReadListHide but reads the checkedSave field. With nothing
        /// stored it returns null, not the empty string it starts from.
        /// </summary>
        public string ReadCheckedDuplicate()
        {
            string id = string.Empty;
            DataStorage data = GetDataStorage();
            MessageBox.Show("12");
            if (data == null) return null;
            Entity entity = data.GetEntity(LastElementsHide.GetSchemaHide());
            MessageBox.Show("14");
            if (entity == null) return null;
            MessageBox.Show("15");
                id = entity.Get<string>("checkedSave");
            MessageBox.Show("16");
            return id;
        }
        /// <summary>
        /// The stored entity, so that a write keeps the other field, or a new one.
        /// </summary>
        private static Entity GetOrNewEntity(DataStorage ds)
        {
            Entity entity = ds.GetEntity(LastElementsHide.GetSchemaHide());
            return entity != null && entity.IsValid() ? entity : new Entity(LastElementsHide.GetSchemaHide());
        }

        /// <summary>
        /// Scans every DataStorage in the document and returns the first one whose entity for the
        /// schema is valid, so repeated writes reuse one element. When createIfNotExists is set and
        /// nothing matches, it creates a new empty DataStorage, which needs an open transaction.
        /// </summary>
        private DataStorage GetDataStorage(bool createIfNotExists = false)
        {
            var ds = new FilteredElementCollector(_document)
                .OfClass(typeof(DataStorage))
                .OfType<DataStorage>()
                .ToList();

            foreach (var dataStorage in ds)
            {
                Entity entity = dataStorage.GetEntity(LastElementsHide.GetSchemaHide());
                if (entity != null && entity.IsValid())
                    return dataStorage;
            }

            if (!createIfNotExists) return null;
            DataStorage data = DataStorage.Create(_document);
            return data;
        }
    }
}
