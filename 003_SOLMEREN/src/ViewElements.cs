/*
 * Restores hidden ABC elements in the active view in one of two modes inside a single transaction.
 * If DataLastElementsHide holds a stored id list, such as the one WithoutABC writes, only those
 * ids are reset and unhidden, the list is cleared and they become the selection. Otherwise, every
 * ABC-category element from Class1.GET_ALL_ELEMENTs_ViewPlan that HideElements.GetIsHidden flags
 * is reset and unhidden. Any exception during restoring rolls everything back and returns
 * Cancelled.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SOLMEREN
{

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ViewElements : IExternalCommand
    {
        //ПОКАЗ ВСЕХ ЭЛЕМЕНТОВ ТЕКУЩЕГО ВИДА С ВАЛИДНЫМ КОДОМ ABC
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData,
            ref string message, ElementSet elements)
        {
            try
            {
                //Получаем все элементы текущего вида
                Autodesk.Revit.UI.UIApplication uiApp = commandData.Application;
                Autodesk.Revit.UI.UIDocument uiDoc = commandData.Application.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
                Document document = uiDoc.Document;

                HiddenElements HideElements = new HiddenElements();
                List<Element> ElementsViewPlan = new List<Element>();
                List<ElementId> ElementsChanged = new List<ElementId>();

                Autodesk.Revit.DB.View vs = document.ActiveView;
                ElementId viewId = vs.Id;

                Transaction trans = new Transaction(document, "Отображение скрытых элеметов");
                trans.Start();

                DataLastElementsHide ElementsHide = new DataLastElementsHide(document);
                // The list is read after Start, so clearing it later is committed together with
                // the unhide.
                string text = ElementsHide.ReadListHide();

                if (!string.IsNullOrEmpty(text))
                {
                    // Convert.ToInt32 accepts the space after each comma, so "101, 205" gives ids
                    // 101 and 205; a non-numeric or out-of-range entry throws and rolls the
                    // transaction back.
                    List<string> ElementsID = text.Split(',').ToList();
                    try
                    {
                        foreach (string iD in ElementsID)
                        {
                            long ID = Convert.ToInt32(iD);
                            ElementId elementId = new ElementId(ID);
                            ElementsChanged.Add(elementId);
                            // Each stored id is reset through SetIsHide and also collected for the
                            // single UnhideElements call below.
                            HideElements.SetIsHide(document.GetElement(elementId), false);
                        }
                        if (ElementsChanged.Count == 0)
                        {
                            trans.Commit();
                            return Result.Succeeded;
                        }
                        else { vs.UnhideElements(ElementsChanged); }
                    }
                    catch (Exception)
                    {
                        trans.RollBack();
                        return Result.Cancelled;
                    }
                    // The stored list is emptied only after a successful unhide, so the next run
                    // uses the full scan unless a new list is written.
                    ElementsHide.WriteListHide("");
                    uiDoc.Selection.SetElementIds(ElementsChanged);
                    trans.Commit();
                    return Result.Succeeded;
                }

                //Перебираем все элементы

                ElementsViewPlan = Class1.GET_ALL_ELEMENTs_ViewPlan(document).ToList();


                try
                {
                    foreach (Element e in ElementsViewPlan)
                    {
                        // Only ABC-category elements that HideElements reports as hidden are
                        // reset; all others are left as they are.
                        if (!CategoriesABC.IsCategoryABC(e.Category))
                        { continue; }
                        else if (HideElements.GetIsHidden(e) == true)
                        {
                            ElementsChanged.Add(e.Id);
                            HideElements.SetIsHide(e, false);
                        }
                        else { continue; }
                    }
                    // When nothing qualifies, the transaction commits without changes and the
                    // selection is untouched.
                    if (ElementsChanged.Count == 0)
                    {
                        trans.Commit();
                        return Result.Succeeded;
                    }
                    else { vs.UnhideElements(ElementsChanged); }
                }
                catch (Exception)
                {
                    trans.RollBack();
                    return Result.Cancelled;
                }
                TransactionStatus status = trans.Commit();
                // The restored elements replace the current selection.
                uiDoc.Selection.SetElementIds(ElementsChanged);
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
        }
    }
}
