/*
 * Tests the add-in start. The version name sets PropSOLMEREN.is21 and is kept for VersionRevit. A
 * start from the home screen adopts the document opened later through idle calls, and a selection
 * change in the model reaches an open navigator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using RevitHost;
using Xunit;

namespace SOLMEREN.Tests
{
    /// <summary>The add-in's start (Revit_SOLMEREN.OnStartup) as the example host runs it.</summary>
    public class StartTests
    {
        [Fact]
        public void Start_TheVersionNameAbove2020SetsIs21_ItIsKeptForTheExport()
        {
            // Constructing a Session runs the start: version name 2025 sets is21, and 2020 clears
            // it.
            var session = new Session(Cad.Building, "Autodesk Revit 2025");
            Assert.True(PropSOLMEREN.is21);
            Assert.Equal("Autodesk Revit 2025", VersionRevit.GetVersion());
            // The ribbon's images are WPF images, which Mono lacks: the start stops at the first one.
            Assert.Equal(Result.Cancelled, session.StartResult);
            new Session(Cad.Building, "2020");
            Assert.False(PropSOLMEREN.is21);
        }

        [Fact]
        public void Start_OnTheHomeScreen_TheProjectOpenedLaterIsTheAddInsDocument()
        {
            // No document is open at start. The first DoIdle finds none, and the second, after a
            // UIDocument is made active, sets Revit_SOLMEREN.doc to that document.
            var app = new Autodesk.Revit.ApplicationServices.Application { VersionName = "2025" };
            var controlled = new UIControlledApplication(app);
            new Revit_SOLMEREN().OnStartup(controlled);
            var uiApp = new UIApplication(app);
            uiApp.DoIdle(controlled);
            var doc = Model.Load(Cad.Building, app, "model.json");
            uiApp.ActiveUIDocument = new UIDocument(doc);
            uiApp.DoIdle(controlled);
            Assert.Same(doc, Revit_SOLMEREN.doc);
        }

        [Fact]
        public void SelectionChanged_ReachesTheOpenNavigator()
        {
            var cad = new Cad();
            cad.Run("NavigatorElements");
            var form = Application.OpenForms.OfType<NavigatorForm>().Last();
            // Raising SelectionChanged for 107 moves the tree's selection to row 107.
            cad.Session.Controlled.RaiseSelectionChanged(cad.Session.UiApp, new List<ElementId> { new ElementId(107) });
            Assert.Equal("107", ((NavigatorForm.Node)form.treeListView.SelectedObject).Name);
            form.Close();
            cad.Session.Pump();
        }
    }
}
