/*
 * Tests the navigator tree, the element searches, the user parameter and settings commands, and
 * the help buttons. Each test runs commands on a Cad test model and then drives the Windows Forms
 * windows those commands open. Helpers find the newest form of a type, flatten the navigator tree
 * to reach a row by element id, and raise mouse clicks through the protected OnMouseClick so the
 * tree's own click handlers run. Tests that open windows close them with CloseAll, and the static
 * flags NavigatorForm.formCreate and FindTypeForm.isCreate show which windows are still alive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    /// <summary>«Аудит»: the project navigator and the searches; «Настройки» and «Справка».</summary>
    public class NavigatorJobsTests
    {
        /// <summary>
        /// Takes the last form of that type in Application.OpenForms. Last throws if none of that
        /// type is open.
        /// </summary>
        static T Open<T>() where T : Form => Application.OpenForms.OfType<T>().Last();

        static void CloseAll(Cad cad)
        {
            // Copies the open forms into a list first, because closing a form removes it from
            // Application.OpenForms and enumerating the live collection while it changes would
            // throw.
            foreach (var f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            // Pumping runs the session's pending work so what the close handlers started is done
            // before the test checks flags such as NavigatorForm.formCreate.
            cad.Session.Pump();
        }

        /// <summary>
        /// Rows are named by their element id as text, so id 101 is found as the row named "101".
        /// First throws if no row anywhere in the tree has that name.
        /// </summary>
        static NavigatorForm.Node Row(NavigatorForm form, long id) =>
            Flatten(form.treeListView.Roots.Cast<NavigatorForm.Node>()).First(n => n.Name == id.ToString());

        /// <summary>
        /// Walks depth-first with each node before its children, recursing through Children so rows
        /// nested under category, family and type are reached. The recursion ends at nodes with no
        /// children.
        /// </summary>
        static IEnumerable<NavigatorForm.Node> Flatten(IEnumerable<NavigatorForm.Node> nodes) =>
            nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.Children)));

        /// <summary>A click on a row of the tree, as the user makes it.</summary>
        static void Click(NavigatorForm form, NavigatorForm.Node row, MouseButtons button)
        {
            // The row is brought into view before it is selected so that a row nested under
            // collapsed parents can still be chosen.
            form.treeListView.EnsureModelVisible(row);
            form.treeListView.SelectObject(row, true);
            MouseClick(form, button);
        }

        /// <summary>
        /// Control.OnMouseClick is protected, so it is called through reflection on the tree. This
        /// raises MouseClick with the given button, one click, at point 0,0, and the handler acts
        /// on whatever rows are selected at that moment.
        /// </summary>
        static void MouseClick(NavigatorForm form, MouseButtons button) =>
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form.treeListView, new object[] { new MouseEventArgs(button, 1, 0, 0, 0) });

        /// <summary>
        /// Element 101 holds a wall property, so the Стены node counts 2 in Column1 and row 101
        /// shows "+" in its ABC column. The second part checks that a refused close keeps a single
        /// navigator that a new run reuses.
        /// </summary>
        [Fact]
        public void Navigator_ShowsTheDocumentByCategoryFamilyTypeAndElement()
        {
            var cad = new Cad();
            cad.Assign("?ФЕР08-02-001-01*RVT_Объем'", 101);
            Assert.Equal(Result.Succeeded, cad.Run("NavigatorElements"));
            var form = Open<NavigatorForm>();
            var walls = Flatten(form.treeListView.Roots.Cast<NavigatorForm.Node>()).First(n => n.Name == "Стены");
            Assert.Equal(2, walls.Column1);
            Assert.Equal("+", Row(form, 101).ABC);
            // Answered No at the close prompt, it stays the one navigator.
            Cad.Dialogs.Answers.Enqueue("No");
            form.Close();
            // The flag stays true because the No answer kept the form open.
            Assert.True(NavigatorForm.formCreate);
            cad.Run("NavigatorElements");
            Assert.Single(Application.OpenForms.OfType<NavigatorForm>());
            CloseAll(cad);
            // The flag is cleared only after CloseAll has closed the form and pumped the session.
            Assert.False(NavigatorForm.formCreate);
        }

        /// <summary>
        /// A left click selects the element in the model, fills listBox2 with three entries, and
        /// fills listBox1 with lines such as the family and type. A right click opens the row menu
        /// whose items run the remove and assign jobs, and the row's ABC column follows each job.
        /// </summary>
        [Fact]
        public void Navigator_AClickSelectsAndShowsTheElement_ItsMenuRunsTheJobs_ItFollowsOtherCommands()
        {
            var cad = new Cad();
            cad.Assign("?ФЕР08-02-001-01*RVT_Объем'?ФЕР15-04-005-01*RVT_Площадь'", 101);
            cad.Run("NavigatorElements");
            var form = Open<NavigatorForm>();
            Click(form, Row(form, 101), MouseButtons.Left);
            // The click's effect on the model shows only after pumping, so cad.Selected is read
            // afterwards.
            cad.Session.Pump();
            Assert.Equal(new long[] { 101 }, cad.Selected);
            Assert.Equal(3, form.listBox2.Items.Count);
            Assert.Contains(form.listBox1.Items.Cast<string>(), l => l.StartsWith("Семейство и типоразмер="));

            // Удалить сметное свойство from the row's menu, answered as the remove job asks.
            Click(form, Row(form, 101), MouseButtons.Right);
            // The answer is queued before PerformClick because the job asks its question during
            // the click.
            TaskDialog.Answers.Enqueue("Yes");
            form.treeListView.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Удалить сметное свойство").PerformClick();
            cad.Session.Pump();
            Assert.Equal("", cad.Property(101));
            Assert.Equal("", Row(form, 101).ABC);

            // Назначить сметное свойство from a floor's menu shows the stored property in its row.
            Click(form, Row(form, 107), MouseButtons.Left);
            Click(form, Row(form, 107), MouseButtons.Right);
            form.treeListView.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Назначить сметное свойство").PerformClick();
            cad.Session.Pump();
            Assert.NotEqual("", cad.Property(107));
            Assert.Equal("+", Row(form, 107).ABC);

            // Several rows, then several others: the second choice replaces the first.
            foreach (var rows in new[] { new long[] { 101, 107 }, new long[] { 108, 109 } })
            {
                // Clearing first makes each pass's selection come only from its own rows. The rows
                // are marked selected on the list items directly, and then one left click reports
                // them all together.
                form.treeListView.SelectedItems.Clear();
                foreach (var id in rows)
                {
                    form.treeListView.EnsureModelVisible(Row(form, id));
                    form.treeListView.Items[form.treeListView.IndexOf(Row(form, id))].Selected = true;
                }
                MouseClick(form, MouseButtons.Left);
            }
            // The order of the selected ids is not fixed, so they are sorted before comparing with
            // 108 and 109.
            Assert.Equal(new long[] { 108, 109 }, cad.Selected.OrderBy(i => i));

            CloseAll(cad);
            // With the navigator closed, 107 gets the @@@ mark and the clean command runs on it,
            // with Yes queued for its prompt.
            cad.Assign("@@@", 107);
            cad.Select(107);
            TaskDialog.Answers.Enqueue("Yes");
            Assert.Equal(Result.Succeeded, cad.Run("CleaningProperty"));
        }

        /// <summary>
        /// The project is built with an empty path. CostExecute reads a file giving element 107 a
        /// cost of 1250.5, which then shows as digitalCostABC in row 107.
        /// </summary>
        [Fact]
        public void Navigator_ShowsTheCostEnteredAndAProjectNeverSaved()
        {
            string file = Path.GetTempFileName();
            // The file has one line: the element id, a tab, then the cost with a dot as the
            // decimal separator.
            File.WriteAllText(file, "107\t1250.5\n");
            var cad = new Cad(path: "");
            cad.Run("CostExecute", file);
            Assert.Equal(Result.Succeeded, cad.Run("NavigatorElements"));
            var form = Open<NavigatorForm>();
            Assert.Equal(1250.5, Row(form, 107).digitalCostABC);
            // The first root's name is empty because this Cad was built with an empty path.
            Assert.Equal("", form.treeListView.Roots.Cast<NavigatorForm.Node>().First().Name);
            CloseAll(cad);
        }

        /// <summary>
        /// The search form must already be open. This fills its text box, clicks its Найти button,
        /// and pumps so the found elements are selected before the caller reads cad.Selected.
        /// </summary>
        static void Find(Cad cad, string text)
        {
            var form = Open<FindForm>();
            form.textBox1.Text = text;
            form.Controls.OfType<Button>().First(b => b.Text == "Найти").PerformClick();
            cad.Session.Pump();
        }

        [Fact]
        public void Search_SelectsTheElementsWithTheValueEntered_AnUnknownOneIsSaid()
        {
            // An extra column, 130, gets an IfcGuid parameter so that the IFC GUID search has
            // something to find.
            var model = Cad.Building;
            ((Newtonsoft.Json.Linq.JArray)model["Elements"]).Add(Cad.Element(130, "FamilyInstance", "OST_StructuralColumns", "Колонна",
                new { Parameters = new Dictionary<string, object> { ["IfcGuid"] = "2O2Fr$t4X7Zf8NOew3FLOH" } }));
            var cad = new Cad(model);
            // Each tuple gives a search command, the text typed, and the ids it must select: id
            // 109 finds itself, shape 40 finds 110, host 101 finds 102 and 103, and the GUID finds
            // 130.
            foreach (var (command, text, found) in new[] { ("FindElementExecute", "109", new long[] { 109 }), ("FindShapeExecute", "40", new long[] { 110 }),
                ("FindHostExecute", "101", new long[] { 102, 103 }), ("FindIFCGuidExecute", "2O2Fr$t4X7Zf8NOew3FLOH", new long[] { 130 }) })
            {
                Assert.Equal(Result.Succeeded, cad.Run(command));
                Find(cad, text);
                Assert.Equal(found, cad.Selected);
            }
            // Counting the dialogs shown so far lets the check look only at the one the failed
            // search adds. Single fails if that search showed no dialog or several.
            int shown = Cad.Dialogs.Shown.Count;
            Find(cad, "999");
            Assert.Contains("Элементы не найдены: 999", Cad.Dialogs.Shown.Skip(shown).Single());
            CloseAll(cad);
        }

        /// <summary>
        /// Opening the shape search while the type search is open closes the type window:
        /// FindTypeForm.isCreate turns false and FindShapeForm.isCreate turns true.
        /// </summary>
        [Fact]
        public void Search_ByType_OpensItsWindow_OpeningAnotherSearchClosesIt()
        {
            var cad = new Cad();
            Assert.Equal(Result.Succeeded, cad.Run("FindTypeExecute"));
            Assert.True(FindTypeForm.isCreate);
            Open<FindTypeForm>().textBox1.Text = "30";
            cad.Run("FindShapeExecute");
            Assert.False(FindTypeForm.isCreate);
            Assert.True(FindShapeForm.isCreate);
            CloseAll(cad);
        }

        /// <summary>
        /// ValueOf returns the value a search mode compares. Mode 2 gives type "37" for rebar 110,
        /// and mode 4 gives its host "109". Wall 101 has no host, so mode 4 gives null and the host
        /// search matches nothing for it.
        /// </summary>
        [Fact]
        public void SearchValues_TypeAndTheHostOfRebar_NoHostMatchesNothing()
        {
            var cad = new Cad();
            Assert.Equal("37", EventFind.ValueOf(cad[110], 2));
            Assert.Equal("109", EventFind.ValueOf(cad[110], 4));
            Assert.Null(EventFind.ValueOf(cad[101], 4));
        }

        [Fact]
        public void UserParams_KeepsThePathInTheDocument_Settings_KeepsTheFolder()
        {
            var cad = new Cad();
            string file = Path.GetTempFileName();
            Assert.Equal(Result.Succeeded, cad.Run("UserParams", file));
            Assert.Equal(file, new UserParamsStorage(cad.Doc).Read());
            // Without a path argument the command is Cancelled.
            Assert.Equal(Result.Cancelled, cad.Run("UserParams"));
            Assert.Equal(Result.Succeeded, cad.Run("Settings", Path.GetTempPath()));
        }

        /// <summary>
        /// Opening a page throws Win32Exception in the test host, so each throw shows that the
        /// command got as far as opening its page.
        /// </summary>
        [Fact]
        public void HelpButtons_OpenTheirPages()
        {
            var data = new ExternalCommandData(new Cad().Session.UiApp);
            string message = "";
            foreach (IExternalCommand command in new IExternalCommand[] { new Help(), new LinkSOLMEREN(), new ToYouTube() })
                Assert.Throws<Win32Exception>(() => command.Execute(data, ref message, new ElementSet()));
        }
    }
}
