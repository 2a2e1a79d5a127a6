/*
 * A modeless search window shared by all kinds of «Поиск». A timer copies the selection's value of
 * its kind into the text box every second. «Найти» queues an EventFind request carrying this
 * window, and the handler reads the box when the program idles. Each window subscribes Close to
 * four commands' shownewFormEvent and unsubscribes on close, which is how Open closes the others
 * before showing a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// A search window of «Поиск» as FindTypeForm is: it shows the value of its kind for the
    /// selection, polled each second, and «Найти» selects the elements with the value in its
    /// text box. Opening another search window closes it.
    /// </summary>
    public class FindForm : Form
    {
        /// <summary>
        /// The only TextBox among the controls, so it is the one EventFind reads through
        /// OfType&lt;TextBox&gt;().First().
        /// </summary>
        public TextBox textBox1 = new TextBox { Location = new System.Drawing.Point(20, 52), Size = new System.Drawing.Size(404, 22) };
        private readonly Timer tmr = new Timer { Interval = 1000 };
        private readonly int kind;

        public FindForm(ExternalCommandData cD, EventFind handler, ExternalEvent exEventFind, int kind, string title, string description)
        {
            this.kind = kind;
            Text = title;
            ClientSize = new System.Drawing.Size(436, 123);
            Button find = new Button { Text = "Найти", Location = new System.Drawing.Point(20, 91), Size = new System.Drawing.Size(75, 27) };
            Button cancel = new Button { Text = "Отмена", Location = new System.Drawing.Point(349, 91), Size = new System.Drawing.Size(75, 27) };
            Controls.Add(new Label { Text = description, Location = new System.Drawing.Point(20, 6), Size = new System.Drawing.Size(422, 43) });
            Controls.AddRange(new Control[] { textBox1, find, cancel });
            // Each click builds a new request; the handler keeps only the latest, and the text is
            // read when the event runs, not at click time.
            find.Click += (s, e) => new ExternalRequestFind(new ExternalFind(handler, exEventFind, cD, kind, this)).MakeRequest();
            cancel.Click += (s, e) => Close();
            tmr.Tick += (s, e) => Show(cD);
            tmr.Enabled = true;
            FindTypeExecute.shownewFormEvent += Close;
            FindElementExecute.shownewFormEvent += Close;
            FindShapeExecute.shownewFormEvent += Close;
            FindHostExecute.shownewFormEvent += Close;
            FormClosed += (s, e) =>
            {
                // Stopping the timer and unsubscribing keep ticks and the static events from
                // calling into a closed window.
                tmr.Enabled = false;
                FindTypeExecute.shownewFormEvent -= Close;
                FindElementExecute.shownewFormEvent -= Close;
                FindShapeExecute.shownewFormEvent -= Close;
                FindHostExecute.shownewFormEvent -= Close;
            };
        }

        private void Show(ExternalCommandData cD)
        {
            Document doc = cD.Application.ActiveUIDocument.Document;
            List<string> values = cD.Application.ActiveUIDocument.Selection.GetElementIds()
                .Select(id => EventFind.ValueOf(doc.GetElement(id), kind)).Distinct().ToList();
            // One distinct value, such as two walls of the same type under kind 2, is shown as is;
            // several give a notice; an empty selection leaves the box untouched, so typed text
            // survives.
            if (values.Count == 1) textBox1.Text = values[0];
            else if (values.Count > 1) textBox1.Text = "Выделены элементы с разными значениями";
        }

        /// <summary>
        /// Opens a search window unless one of its kind is open; the others close.
        /// </summary>
        public static void Open(ExternalCommandData cD, Func<EventFind, ExternalEvent, FindForm> create, bool isOpen, Action closeOthers)
        {
            // isOpen is the window class's static flag, read by the caller before this call.
            if (isOpen) return;
            closeOthers();
            EventFind handler = new EventFind();
            // Each window gets a fresh EventFind and ExternalEvent, so requests from different
            // windows never share a handler.
            FindForm form = create(handler, ExternalEvent.Create(handler));
            WindowHandle.ShowOwned(form);
        }
    }
}
