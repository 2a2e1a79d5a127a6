/*
 * Revit external command that opens the element-type form as a single instance. On the first run
 * it stores Revit's main window handle in a static field. Each run creates a new EventFind handler
 * and external event. A form is built only when none is open. If another find form is open,
 * shownewFormEvent is raised before the new form is shown.
 */
#region Namespaces

using System;
using System.Windows.Forms;
using System.Diagnostics;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

#endregion

namespace SOLMEREN
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class FindTypeExecute : IExternalCommand
	{
		public delegate void FormCreated();
		public static event FormCreated FormOpen;

		public delegate void ShowNewForm();
		public static event ShowNewForm shownewFormEvent;

		public FindTypeForm formType = null;

		/// <summary>
		/// Static, so the handle is looked up only on the first run and reused by every later run.
		/// </summary>
		private static WindowHandle hwndRevit;
		Process process = null;

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			if (hwndRevit == null)
			{
				process = Process.GetCurrentProcess();
				IntPtr mainWindowHandle = process.MainWindowHandle;
				hwndRevit = new WindowHandle(mainWindowHandle);
			}

			EventFind handler = new EventFind();
			ExternalEvent exEventFind = ExternalEvent.Create(handler);

			// While a FindTypeForm is open, a new run leaves it as it is and still returns
			// Succeeded.
			if (!FindTypeForm.isCreate)
			{
				formType = new FindTypeForm(commandData, handler, exEventFind);

				FormOpen?.Invoke();
				// The handler gets its form only after the form exists, so requests raised through
				// this handler can reach the form.
				handler.formType = formType;

				if (FindHostForm.isCreate || FindShapeForm.isCreate || FindElementForm.isCreate || FindIFCGuidForm.isCreate)
				{
					shownewFormEvent();
				}
				hwndRevit.Show(formType);
			}

			return Result.Succeeded;
		}
	}
}
