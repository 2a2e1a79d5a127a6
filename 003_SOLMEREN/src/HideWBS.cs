/*
 * Hides, in the active view, the elements of the ABC categories for which Class1.ExistWBS is true,
 * plus assembly members and the hideable ABC members of model groups that cannot be hidden
 * directly. Execute marks each through HiddenElements.SetIsHide and gathers ids in
 * ElementsWithABC_No_Null inside one transaction. It then calls View.HideElements on the whole
 * list and commits, or rolls everything back if that call throws.
 */
using System.Linq;

namespace SOLMEREN {

    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual),
    Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]

    public class HideWBS : Autodesk.Revit.UI.IExternalCommand {
        /// <summary>
        /// Filled during Execute and never cleared, so on a reused instance it still holds ids from
        /// earlier runs.
        /// </summary>
        public System.Collections.Generic.List<Autodesk.Revit.DB.ElementId> ElementsWithABC_No_Null = new System.Collections.Generic.List<Autodesk.Revit.DB.ElementId>();

        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements) {

            try {
                //declaration 
                Autodesk.Revit.UI.UIApplication uiapp = commandData.Application;
                Autodesk.Revit.UI.UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
                Autodesk.Revit.DB.Document doc = uidoc.Document;
                System.Text.StringBuilder sbHeader = new System.Text.StringBuilder();
                string err = string.Empty;
                System.Collections.Generic.List<Autodesk.Revit.DB.Element> AssemblesCode = new System.Collections.Generic.List<Autodesk.Revit.DB.Element>();         //сборки с заполнеными кодами АВС

                //----View
                Autodesk.Revit.DB.View view = doc.ActiveView;
                Autodesk.Revit.DB.ElementId IdView = view.Id;
                System.Guid ParamGUID = System.Guid.Parse("be5a2704-1510-40b2-a346-8e3ddb9dc2dc");
                // A collector built with a view id returns only elements visible in that view, so
                // hidden or off-view elements are never considered.
                Autodesk.Revit.DB.FilteredElementCollector fec = new Autodesk.Revit.DB.FilteredElementCollector(doc, IdView);

                //----acceptable element category
                var ENUM = fec.ToElements()
                    .Where(e => SOLMEREN.CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(e.Category)));

                HiddenElements he = new HiddenElements();

                System.Collections.Generic.List<Autodesk.Revit.DB.ElementId> removeViewList = new System.Collections.Generic.List<Autodesk.Revit.DB.ElementId>();
                //main transaction               
                Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(doc, "Скрытие элементов");
                // SetIsHide and the final HideElements share this transaction, so the rollback
                // below also undoes whatever SetIsHide changed.
                trans.Start();

                //start with given acceptable cathegoty    
                foreach (Autodesk.Revit.DB.Element E in ENUM) {
                    // An exception for one element is swallowed so the loop continues; any ids
                    // already added for that element stay in the list.
                    try {
                        if (SOLMEREN.Class1.ExistWBS(E)) {
                            // Assembly member ids are added without a CanBeHidden check, and the
                            // assembly itself then goes through the same test as any other
                            // element.
                            if (SetABCMain.IsAssembly(doc, E)) {
                                var assembly = E as Autodesk.Revit.DB.AssemblyInstance;
                                System.Collections.Generic.IList<Autodesk.Revit.DB.ElementId> listElemId = assembly.GetMemberIds();

                                foreach (var item in listElemId) {
                                    ElementsWithABC_No_Null.Add(item);
                                }
                            }

                            if (E.CanBeHidden(view)) {

                                var res = he.SetIsHide(E, true);
                                if (res) ElementsWithABC_No_Null.Add(E.Id);
                            } else {
                                //then it must be model in group like furniture in group 
                                if (E.Category.Id == new Autodesk.Revit.DB.ElementId((long)Autodesk.Revit.DB.BuiltInCategory.OST_IOSModelGroups)) {
                                    var group = E as Autodesk.Revit.DB.Group;
                                    var elems = group.GetMemberIds();
                                    foreach (Autodesk.Revit.DB.ElementId ID in elems) {
                                        var elemINgr = doc.GetElement(ID);
                                        if (elemINgr.Category != null)

                                            if (SOLMEREN.CategoriesABC.IsCategoryABC(elemINgr.Category)
                                            && elemINgr.CanBeHidden(view)) {

                                            if (he.SetIsHide(elemINgr, true)) {
                                                    ElementsWithABC_No_Null.Add(ID);
                                                }
                                            }
                                    }

                                } else {
                                    //added all elements to delete from view that cant be hide
                                    removeViewList.Add(E.Id);
                                }
                            }
                        }
                    } catch(System.Exception) {
                    }
                }
                // With nothing collected, the transaction is still committed before the message,
                // and the command reports Cancelled.
                if(ElementsWithABC_No_Null.Count == 0) {
                    trans.Commit();
                    System.Windows.MessageBox.Show("Нет видимых элементов с корректно заполненным параметром АВС", "ABC");
                    return Autodesk.Revit.UI.Result.Cancelled;
                }

                //hide all elements
                try {
                    view.HideElements(ElementsWithABC_No_Null);
                    trans.Commit();
                    return Autodesk.Revit.UI.Result.Succeeded;
                } catch(System.Exception) {
                    // If HideElements fails, the whole transaction is rolled back and Cancelled is
                    // returned without a message.
                    trans.RollBack();
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
            } catch(Autodesk.Revit.Exceptions.OperationCanceledException) {
                return Autodesk.Revit.UI.Result.Cancelled;
            }
        }
    }
}
