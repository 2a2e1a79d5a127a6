/*
 * Restores visibility of elements whose ids were saved through SmetHideDataStorage. It unhides
 * them in the active view, selects them, and then clears the stored list. Unhiding and clearing
 * run in two separate transactions, and the selection is set after the first one commits.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using System.Collections.Generic;
using System.Windows;

namespace SOLMEREN
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class ViewSmetElements : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application application = commandData.Application.Application;
            Document doc = uidoc.Document;

            View view = doc.ActiveView;
            SmetHideDataStorage ds = new SmetHideDataStorage(doc);
            List<ElementId> unhideId = new List<ElementId>();
            string s = ds.Read();
            if (!string.IsNullOrEmpty(s))
            {
                // The stored text is split on newlines, and blank entries and entries that are not
                // 32-bit integers are dropped. A value of newline, 101, newline, abc therefore
                // yields only id 101.
                foreach (string idStr in s.Split('\n'))
                {
                    if (idStr.Equals(string.Empty))
                    {
                        continue;
                    }
                    try
                    {
                        unhideId.Add(new ElementId(Convert.ToInt32(idStr)));
                    }
                    catch (Exception) { }
                }
                Transaction trans = new Transaction(doc, "Отображение скрытых элеметов");
                trans.Start();
                view.UnhideElements(unhideId);
                Autodesk.Revit.UI.Selection.Selection selection = uidoc.Selection;
                trans.Commit();
                selection.SetElementIds(unhideId);
            }
            // The stored list is emptied even when nothing was read, which creates a DataStorage
            // if none carries the schema.
            using (Transaction trAns = new Transaction(doc, "Сохранение настроек"))
            {
                trAns.Start();
                ds.Write(string.Empty);
                var tt = trAns.Commit();
            }
            return Result.Succeeded;
        }
    }
}
