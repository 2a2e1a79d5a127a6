/*
 * Stores one string per Revit element in extensible storage under a schema with a single field
 * named WBS, and reads it back. GetWBS looks the schema up by its GUID and builds it only when it
 * is absent. StoreWBS and both StoreWBSForList overloads wrap their writes in a SubTransaction,
 * which Revit allows only inside a Transaction the caller has already opened, and they report
 * whether it committed. StoreABCWithoutTrans writes straight into the caller's transaction. None
 * of the store methods catch exceptions, while GetTextWBS turns any failure into an empty string.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using System.Reflection;

namespace SOLMEREN
{
    class WBSForDataStorage
    {
        /// <summary>
        /// Values stored earlier are found by this GUID, so changing it leaves them unread.
        /// </summary>
        private Guid schemaId = new Guid("B09117CD-BB06-47AC-88E0-717D5412F934");

        public Schema GetWBS()
        {
            Schema schema = Schema.Lookup(schemaId);

            if (schema == null)
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetSchemaName("WBS")
                             .AddSimpleField("WBS", typeof(string));

                schema = schemaBuilder.Finish();
            }

            return schema;
        }

        #region Файл ABC
        public bool StoreWBS(Element elem, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            // Start throws if no Transaction is open on the element's document.
            SubTransaction tx = new SubTransaction(elem.Document);
            tx.Start();
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

            Schema schema = GetWBS();
            Entity entity = new Entity(GetWBS());
            Field fieldWBS = schema.GetField("WBS");
            entity.Set<string>(fieldWBS, dataToStore);
            elem.SetEntity(entity);
            //Проверка
            Entity entityTest = elem.GetEntity(schema);
            string outPutFromWB = entityTest.Get<string>(schema.GetField("WBS"));
         
            // Returns true only when the sub-transaction commits; any exception thrown before this
            // point reaches the caller instead.
            if (tx.Commit() == TransactionStatus.Committed)
                return true;
            else
                return false;
        }
        public bool StoreABCWithoutTrans(Element elem, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

            Schema schema = GetWBS();
            Entity entity = new Entity(GetWBS());
            Field fieldWBS = schema.GetField("WBS");
            entity.Set<string>(fieldWBS, dataToStore);
            elem.SetEntity(entity);
            //Проверка
            Entity entityTest = elem.GetEntity(schema);
            string outPutFromWB = entityTest.Get<string>(schema.GetField("WBS"));

            // Success is judged by reading the field back: a non-null string gives true.
            if (outPutFromWB != null)
                return true;
            else
                return false;
        }
        public bool StoreWBSForList(IList<Element> elemList, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            // The document comes from the first element, so an empty list throws
            // InvalidOperationException before anything starts, and every element is assumed to
            // share that document.
            SubTransaction tx = new SubTransaction(elemList.First().Document);
            tx.Start();
            // All elements are written inside one sub-transaction, so the single commit below
            // covers the whole list.
            foreach (Element elem in elemList)
            {
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

                Schema schema = GetWBS();
                Entity entity = new Entity(GetWBS());
                Field fieldWBS = schema.GetField("WBS");
                entity.Set<string>(fieldWBS, dataToStore);

                elem.SetEntity(entity);
                //Проверка
                Entity entityTest = elem.GetEntity(schema);
                string outPutFromWB = entityTest.Get<string>(schema.GetField("WBS"));
            }
            
            if (tx.Commit() == TransactionStatus.Committed)
                return true;
            else
                return false;
        }
        public bool StoreWBSForList(Document doc, IList<ElementId> elemIdList, string dataToStore)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
            // An empty id list starts and commits the sub-transaction without writing anything.
            SubTransaction tx = new SubTransaction(doc);
            tx.Start();
            foreach(ElementId elemId in elemIdList)
            {
                // An id with no element gives null here, and the SetEntity below then throws out
                // of this method.
                Element elem = doc.GetElement(elemId);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

                Schema schema = GetWBS();
                Entity entity = new Entity(GetWBS());
                Field fieldWBS = schema.GetField("WBS");
                entity.Set<string>(fieldWBS, dataToStore);

                elem.SetEntity(entity);
                //Проверка
                Entity entityTest = elem.GetEntity(schema);
                string outPutFromWB = entityTest.Get<string>(schema.GetField("WBS"));
            }

            if (tx.Commit() == TransactionStatus.Committed)
                return true;
            else
                return false;
        }

        public string GetTextWBS(Element elem)
        {

            string textWBS = string.Empty;

            try
            {
                Autodesk.Revit.DB.ExtensibleStorage.Schema schemaWBS = null;
                Autodesk.Revit.DB.ExtensibleStorage.Entity entityWBS = null;

                schemaWBS = GetWBS();
               
                entityWBS = elem.GetEntity(schemaWBS);

                // An element with no WBS entity returns an empty string, the same result as a
                // failure caught below.
                if (!entityWBS.IsValid())
                {
                    return string.Empty;
                }

                textWBS = entityWBS.Get<string>(schemaWBS.GetField("WBS"));
            }
            catch (Exception ex)
            {
                return string.Empty;
            }

            return textWBS;
        }
        #endregion
    }
}
