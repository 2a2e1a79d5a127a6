using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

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
    }
}
