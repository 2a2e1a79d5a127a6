#region Namespaces
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VCRevitRibbonUtil;
#endregion

namespace SOLMEREN
{
   public partial class Class1
    {

        /// <summary>
        /// Walks up through parts made from other parts until the source is not a part, and returns
        /// that source's category; elm must be a Part.
        /// </summary>
        static BuiltInCategory GetParentBuiltIn(Element elm, out ElementId id)
        {
            Part part = elm as Part;
            Document doc = part.Document;  // The document to which this element belongs

            // First() throws if the part lists no source elements.
            ICollection<LinkElementId> ids = part.GetSourceElementIds();
            LinkElementId linkedId = ids.First();  // Part elements have only 1 parent
            // Only the id in the host document is used, so the element is looked up in the part's
            // own document.
            ElementId parentId = linkedId.HostElementId;
            Element pElm = doc.GetElement(parentId);  // The part's parent element

            BuiltInCategory bic = SetABCMain.GetBuiltInCategory(pElm.Category);
            id = pElm.Id;
            if (bic == BuiltInCategory.OST_Parts)
            {
                bic = GetParentBuiltIn(pElm, out id);
            }
            return bic;
        }


        /// <summary>
        /// Follows the same chain of parts and returns the first source element that is not itself
        /// a part.
        /// </summary>
        static Element GetParentElement(Element elm)
        {
            Part part = elm as Part;
            Document doc = part.Document;  // The document to which this element belongs

            ICollection<LinkElementId> ids = part.GetSourceElementIds();
            LinkElementId linkedId = ids.First();  // Part elements have only 1 parent
            ElementId parentId = linkedId.HostElementId;
            Element pElm = doc.GetElement(parentId);  // The part's parent element

            BuiltInCategory bic = SetABCMain.GetBuiltInCategory(pElm.Category);
            if (bic == BuiltInCategory.OST_Parts)
            {
                pElm = GetParentElement(pElm);
            }
            return pElm;
        }
    }

}
