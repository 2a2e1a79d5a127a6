/*
 * A Revit external-command entry point that reads the UI application, active document and
 * selection from the command data and then reports success. Any exception thrown while these are
 * read turns into a failed result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using Document = Autodesk.Revit.DB.Document;
using System;
using SOLMEREN;
using Application = Autodesk.Revit.ApplicationServices.Application;

using Autodesk.Revit.UI.Events;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;

namespace SOLMEREN
{
    /// <summary>
    /// In manual transaction mode Revit opens no transaction for the command, so any model change
    /// made here must start its own Transaction.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    class SetSOLMEREN
    {
        #region SharedParams

        private const string kSharedParamsGroupSOLMEREN = "SOLMEREN_Parameters";
        private const string kSharedParams = "АВС";

        /// <summary>
        /// Returns Succeeded once the objects below have been read; an exception during those reads
        /// returns Failed and leaves message unchanged.
        /// </summary>
        public Result Execute
        (ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {

                Autodesk.Revit.UI.UIApplication uiapp = commandData.Application;
                Autodesk.Revit.UI.UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
                Autodesk.Revit.DB.Document doc = uidoc.Document;

                Autodesk.Revit.UI.Selection.Selection sel = uiapp.ActiveUIDocument.Selection;

                return Result.Succeeded;
            }

            catch (Exception)

            {
                
                
                return Result.Failed;

            }

            
        }
        #endregion
    }
}
