/*
 * Keeps a boolean flag on Revit elements in extensible storage under one fixed schema GUID. GetABC
 * returns that schema and builds it only if it is not yet registered. The SetIsHide overloads
 * write the flag to one element or to each element of an id list, and GetIsHidden reads it back.
 * Writing changes the document, so the caller must already have a transaction open; the setters
 * open none and report any failure only as false.
 */
using System;

using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using System.Reflection;

using System.Collections.Generic;


namespace SOLMEREN
{
    class HiddenElements
    {
        /// <summary>
        /// Stored flags are found by this GUID, so changing it leaves flags written under the old
        /// value unread.
        /// </summary>
        private Guid schemaId = new Guid("B88787CD-BB06-47AC-88E0-717D5412F956");

        public Schema GetABC()
        {
            Schema schema = Schema.Lookup(schemaId);

            if (schema == null)
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
                // The field name here must match the string passed to GetField in every setter and
                // getter below.
                schemaBuilder.SetSchemaName("ElementsHidden")
                             .AddSimpleField("ElementsHidden", typeof(bool));

                schema = schemaBuilder.Finish();
            }

            return schema;
        }

        public bool SetIsHide(Element elem, bool dataToStore)
        {

            try
            {
                // The schema is built once, by GetABC; a second builder of its GUID would fail.
                Schema schema = GetABC();
                Entity entity = new Entity(GetABC());
                Field field = schema.GetField("ElementsHidden");
                entity.Set<bool>(field, dataToStore);
                elem.SetEntity(entity);
                //Проверка
                Entity entityTest = elem.GetEntity(schema);
                bool testBool = entityTest.Get<bool>(schema.GetField("ElementsHidden"));

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as writing with no open transaction, ends as false and its
                // details are dropped.
                return false;
            }
        }

        public bool SetIsHide(Document doc, IList<ElementId> elems, bool dataToStore)
        {

            try
            {
                // The schema is built once, by GetABC; a second builder of its GUID would fail.
                Schema schema = GetABC();
                // One entity is built once and then set on each element in turn.
                Entity entity = new Entity(GetABC());
                Field field = schema.GetField("ElementsHidden");
                entity.Set<bool>(field, dataToStore);

                foreach (ElementId elId in elems)
                {
                    // An id with no element gives null here, and SetEntity then throws; elements
                    // already handled keep the new flag unless the caller's transaction is rolled
                    // back.
                    Element elem = doc.GetElement(elId);
                    elem.SetEntity(entity);

                    //Проверка
                    Entity entityTest = elem.GetEntity(schema);
                    bool testBool = entityTest.Get<bool>(schema.GetField("ElementsHidden"));
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool GetIsHidden(Element elem)
        {
            bool hide = false;

            try
            {
                Autodesk.Revit.DB.ExtensibleStorage.Schema schemaABC = null;
                Autodesk.Revit.DB.ExtensibleStorage.Entity entityABC = null;

                schemaABC = GetABC();
                entityABC = elem.GetEntity(schemaABC);

                // An element that never had the flag set has no valid entity and counts as not
                // hidden.
                if (!entityABC.IsValid())
                {
                    return false;
                }

                hide = entityABC.Get<bool>(schemaABC.GetField("ElementsHidden"));
            }
            catch (Exception ex)
            {
                return false;
            }

            return hide;
        }
    }
}
