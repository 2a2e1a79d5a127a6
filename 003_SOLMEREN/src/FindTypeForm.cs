/*
 * Modeless window that polls Revit once a second. It shows the type id of the selected element, or
 * a message when the selected elements are of different types. The static create flag, read
 * through isCreate, is set in the constructor and cleared when the form closes, so the command
 * opens only one form at a time. The find button wraps the handler, the external event, the
 * command data and this form in an ExternalFind request, passing 2, and calls MakeRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace SOLMEREN
{
	public partial class FindTypeForm : Form
	{
		/// <summary>
		/// Ticks every 1000 ms from construction until FormClosed disables it.
		/// </summary>
		private readonly Timer tmr;

		public ExternalCommandData cD = null;

		public EventFind handler = null;
		public ExternalEvent exEventFind = null;
	
		/// <summary>
		/// Проверка состояния формы: использовать Статической даже для классов вне Plugin.
		/// </summary>
		private static bool create = false;
		/// <summary>
		/// Определяет наличие текущего открытого окна
		/// </summary>
		public static bool isCreate
		{ get { return create; } }

		public FindTypeForm(ExternalCommandData cD, EventFind handler, ExternalEvent exEventFind)
		{
			// Close is subscribed to the events of these three commands, so raising any of them
			// closes this form.
			FindShapeExecute.shownewFormEvent += new FindShapeExecute.ShowNewForm(Close);

			FindElementExecute.shownewFormEvent += new FindElementExecute.ShowNewForm(Close);

			FindHostExecute.shownewFormEvent += new FindHostExecute.ShowNewForm(Close);


			// добавили событие закрытия формы 
			FormClosed += new FormClosedEventHandler(FindTypeForm_FormClosed);

			this.cD = cD;
			this.handler = handler;
			this.exEventFind = exEventFind;

			tmr = new Timer();
			tmr.Interval = 1000;
			tmr.Tick += new EventHandler(Tmr_Tick);
			tmr.Enabled = true;

			create = true;

			InitializeComponent();
		}

		private void FindTypeForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Clearing the flag here also covers closing from the window frame, so the command can
			// open a new form afterwards.
			create = false;
			tmr.Enabled = false;
		}


		/// <summary>
		/// Выполнение события
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Tmr_Tick(object sender, EventArgs e)
		{
			UIApplication uiApp = cD.Application;
			UIDocument uiDoc = uiApp.ActiveUIDocument;
			// With no project open there is nothing to show until one is.
			if (uiDoc == null) return;
			Document doc = uiDoc.Document;
			Selection selection = uiApp.ActiveUIDocument.Selection;

			// With exactly one element selected, its type id is shown. With none selected, the
			// text keeps its last value.
			ICollection<ElementId> ids_1 = uiApp.ActiveUIDocument.Selection.GetElementIds();

			if (ids_1.Count == 1) textBox1.Text = textBox1.Text = doc.GetElement(ids_1.First()).GetTypeId().ToString();

			// Each element's type is compared with the first one's, and the text changes only on a
			// mismatch. Two walls of one type leave the box unchanged, while a wall and a door
			// show the message.
			if (ids_1.Count > 1)
			{
				ElementId typeId = doc.GetElement(ids_1.First()).GetTypeId();

				foreach (ElementId id in ids_1)
				{
					if (doc.GetElement(id).GetTypeId() != typeId) { textBox1.Text = "Выделены элементы разного типа"; break; }
				}
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			ExternalFind find = new ExternalFind(handler, exEventFind, cD, 2, this);
			ExternalRequestFind requestFind = new ExternalRequestFind(find);
			requestFind.MakeRequest();
		}

		private void button2_Click(object sender, EventArgs e)
		{
			create = false;
			Close();
		}

		private void label1_Click(object sender, EventArgs e)
		{

		}

		private void label1_Click_1(object sender, EventArgs e)
		{

		}

		private void Button2_Click(object sender, EventArgs e)
		{
			create = false;
			Close();
		}

		private void FindTypeForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			create = false;
			tmr.Enabled = false;
		}
	}
}
