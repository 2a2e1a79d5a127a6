using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Writes the estimate property of elements and answers the questions about an element that
    /// the writes depend on (its category, whether it is an assembly, its layers).
    /// </summary>
    public partial class SetABCMain
    {
        /// <summary>
        /// The built-in category of a category, by its id; INVALID for no category.
        /// </summary>
        public static BuiltInCategory GetBuiltInCategory(Category category)
        {
            if (category == null) return BuiltInCategory.INVALID;
            return (BuiltInCategory)(int)category.Id.Value;
        }

        public static bool IsAssembly(Document doc, Element el)
        {
            return el is AssemblyInstance;
        }

        /// <summary>
        /// True when the element's type has a compound structure of more than one layer; the
        /// layers are handed out in their order.
        /// </summary>
        public static bool IsMultiLayers(Document doc, Element el, out IList<CompoundStructureLayer> layers)
        {
            layers = new List<CompoundStructureLayer>();
            HostObjAttributes type = doc.GetElement(el.GetTypeId()) as HostObjAttributes;
            CompoundStructure structure = type?.GetCompoundStructure();
            if (structure == null) return false;
            layers = structure.GetLayers();
            return layers.Count > 1;
        }

        /// <summary>
        /// The text written into the element's visible parameter: the stored text without the
        /// element ids it carries.
        /// </summary>
        public static string GetStringForSetElement(string textABC)
        {
            return Class1.GetStringStorageWithoutIDElement(textABC);
        }

        private const string kSharedParamsGroupABC = "ABC_Parameters";
        private const string kSharedParams = "АВС";
        private static readonly Guid guidABC = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
        internal static readonly Guid guidCost = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");

        /// <summary>
        /// The definition of the estimate-property shared parameter, from the add-in's own
        /// shared-parameter file (the user's file setting is restored), and its binding to the
        /// estimate categories of the document and the element's category.
        /// </summary>
        public Definition InsertPropertyABC(Element el, ExternalCommandData cData, out InstanceBinding instanceBinding)
        {
            return InsertProperty(el, cData, kSharedParams, guidABC, SpecTypeId.String.Text, out instanceBinding);
        }

        /// <summary>
        /// The same for the estimate cost, a number.
        /// </summary>
        public Definition InsertPropertyCost(Element el, ExternalCommandData cData, out InstanceBinding instanceBinding)
        {
            return InsertProperty(el, cData, "Сметная стоимость АВС", guidCost, SpecTypeId.Number, out instanceBinding);
        }

        private Definition InsertProperty(Element el, ExternalCommandData cData, string name, Guid guid, ForgeTypeId type, out InstanceBinding instanceBinding)
        {
            Autodesk.Revit.ApplicationServices.Application app = cData.Application.Application;
            Document doc = el.Document;
            string previous = app.SharedParametersFilename;
            string path = Path.Combine(Path.GetTempPath(), "ABC_SharedParameters.txt");
            if (!File.Exists(path)) File.WriteAllText(path, string.Empty);
            try
            {
                app.SharedParametersFilename = path;
                DefinitionFile file = app.OpenSharedParameterFile();
                DefinitionGroup group = file.Groups.get_Item(kSharedParamsGroupABC) ?? file.Groups.Create(kSharedParamsGroupABC);
                Definition definition = group.Definitions.get_Item(name)
                    ?? group.Definitions.Create(new ExternalDefinitionCreationOptions(name, type) { GUID = guid });
                CategorySet categories = app.Create.NewCategorySet();
                foreach (Category category in doc.Settings.Categories)
                    if (CategoriesABC.IsCategoryABC(category)) categories.Insert(category);
                categories.Insert(el.Category);
                instanceBinding = app.Create.NewInstanceBinding(categories);
                return definition;
            }
            finally
            {
                app.SharedParametersFilename = previous;
            }
        }

        /// <summary>
        /// Writes the estimate property as the assign job does, within the caller's transaction:
        /// the parameter is bound first where the element lacks it (a stacked wall keeps the
        /// property in its own storage instead).
        /// </summary>
        public bool setABCWithBinding(ExternalCommandData cData, Element el, string textParameter, string textABC)
        {
            Wall wall = el as Wall;
            if (el.get_Parameter(guidABC) == null && (wall == null || !wall.IsStackedWall))
                InsertParametrABCforTrans(InsertPropertyABC(el, cData, out InstanceBinding binding), binding, el.Document);
            return setABCWithoutTransaction(el, textParameter, textABC);
        }

        public TransactionStatus InsertParametrABCTransaction(Definition definition, InstanceBinding instanceBinding, Document doc)
        {
            using (Transaction t = new Transaction(doc, "Назначение параметра АВС"))
            {
                t.Start();
                InsertParametrABCforTrans(definition, instanceBinding, doc);
                return t.Commit();
            }
        }

        /// <summary>
        /// Binds the parameter within the caller's transaction.
        /// </summary>
        public bool InsertParametrABCforTrans(Definition definition, InstanceBinding instanceBinding, Document doc)
        {
            return doc.ParameterBindings.Insert(definition, instanceBinding) || doc.ParameterBindings.Contains(definition);
        }

        /// <summary>
        /// Writes the estimate property within the caller's transaction: the full text into the
        /// element's storage (a stacked wall's own storage for a stacked wall) and the shown text
        /// into its parameter.
        /// </summary>
        public bool setABCWithoutTransaction(Element el, string textParameter, string textABC)
        {
            Wall wall = el as Wall;
            if (wall != null && wall.IsStackedWall)
                return new ABCStackedWall().StoreDataInWall(wall, textABC);
            bool stored = new ABCForDataStorage().StoreABC(el, textABC);
            Parameter parameter = el.get_Parameter(guidABC);
            if (parameter != null && !parameter.IsReadOnly) parameter.Set(textParameter);
            return stored;
        }

        /// <summary>
        /// The same for a hosted reinforcement element of the document.
        /// </summary>
        public bool setABCWithoutTransaction(ElementGroup el, string textParameter, string textABC, Document doc)
        {
            return setABCWithoutTransaction(doc.GetElement(el.id), textParameter, textABC);
        }

        public bool setABCTransaction(Element el, string textParameter, string textABC)
        {
            using (Transaction t = new Transaction(el.Document, "Назначение сметного свойства"))
            {
                t.Start();
                bool result = setABCWithoutTransaction(el, textParameter, textABC);
                t.Commit();
                return result;
            }
        }

        public TransactionStatus setABCOnlyDataStorage(Element el, string textABC)
        {
            using (Transaction t = new Transaction(el.Document, "Назначение сметного свойства"))
            {
                t.Start();
                setABCOnlyDataStorageWithoutTranz(el, textABC);
                return t.Commit();
            }
        }

        public bool setABCOnlyDataStorageWithoutTranz(Element el, string textABC)
        {
            return new ABCForDataStorage().StoreABC(el, textABC);
        }
    }
}
