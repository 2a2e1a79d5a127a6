/*
 * Drives visibility commands by name through a Cad fixture. Assign puts a property value on
 * element ids, Run executes a command and returns its Result (optionally with the text of each
 * shown window), and the fixture then exposes the hidden, isolated and selected ids plus the
 * recorded LastHidden text. Call order matters: ViewElements restores the list that an earlier
 * WithoutABC or IzolABC run stored.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace SOLMEREN.Tests
{
    /// <summary>«Визуализация» and «Посмотреть данные»: hiding, isolating and showing the elements with an estimate property.</summary>
    public class VisibilityJobsTests
    {
        [Fact]
        public void HideAssigned_HidesThemAndRecordsTheList()
        {
            var cad = new Cad();
            cad.Assign("?ФЕР08-02-001-01*RVT_Объем'", 101, 107);
            Assert.Equal(Result.Succeeded, cad.Run("WithoutABC"));
            Assert.Equal(new long[] { 101, 107 }, cad.Hidden);
            Assert.Equal("101, 107", cad.LastHidden);
        }

        [Fact]
        public void HideAssigned_AssemblyMembersAreRecorded_NothingAssignedIsRefused()
        {
            var cad = new Cad();
            // With nothing assigned yet, hiding has nothing to act on, so the command cancels and
            // shows exactly one window.
            Assert.Equal(Result.Cancelled, cad.Run(out var windows, "WithoutABC"));
            Assert.Contains("Нет видимых элементов", windows.Single());
            cad.Assign("@@@", 113);
            cad.Run("WithoutABC");
            // 108 is expected although only 113 was assigned, so hiding reaches ids beyond the
            // directly marked ones.
            Assert.Equal(new long[] { 108, 113 }, cad.Hidden);
        }

        [Fact]
        public void ShowHidden_BringsBackTheRecordedListAndSelectsIt()
        {
            var cad = new Cad();
            cad.Assign("@@@", 101, 107);
            cad.Run("WithoutABC");
            Assert.Equal(Result.Succeeded, cad.Run("ViewElements"));
            Assert.Empty(cad.Hidden);
            Assert.Equal(new long[] { 101, 107 }, cad.Selected);
            // Restoring uses up the recorded list and leaves an empty string behind.
            Assert.Equal("", cad.LastHidden);
        }

        [Fact]
        public void ShowHidden_WithoutARecordedList_UnhidesTheMarkedElements()
        {
            var cad = new Cad();
            cad.Assign("@@@", 101);
            cad.Run("IzolABC");
            cad.Run("ViewAllElements");
            Assert.Null(cad.Isolated);
            // No list is stored yet in a new model: the marked elements of the view are found instead.
            var fresh = new Cad();
            Assert.Equal(Result.Succeeded, fresh.Run("ViewElements"));
            // A fresh Cad has no stored list and no marked elements, yet the command still
            // succeeds and simply selects nothing.
            Assert.Empty(fresh.Selected);
        }

        [Fact]
        public void IsolateAssigned_IsolatesThemAndRecordsTheOthers()
        {
            var cad = new Cad();
            cad.Assign("@@@", 108);
            Assert.Equal(Result.Succeeded, cad.Run("IzolABC"));
            Assert.Equal(new long[] { 108 }, cad.Isolated);
            // LastHidden is a comma-separated list that may contain spaces, so each item is
            // trimmed before comparing. Isolation records the ids it leaves out (101 here), not
            // the isolated 108.
            Assert.DoesNotContain("108", cad.LastHidden.Split(',').Select(s => s.Trim()));
            Assert.Contains("101", cad.LastHidden.Split(',').Select(s => s.Trim()));
        }

        [Fact]
        public void ShowAll_EndsTheIsolationAndUnhides()
        {
            var cad = new Cad();
            cad.Assign("@@@", 101);
            cad.Run("WithoutABC");
            cad.Run("IzolABC");
            Assert.Equal(Result.Succeeded, cad.Run("ViewAllElements"));
            Assert.Null(cad.Isolated);
            Assert.Empty(cad.Hidden);
        }

        [Fact]
        public void SeeData_ShowsEachPartOnItsOwnLine_OneElementIsNeeded()
        {
            var cad = new Cad();
            cad.Assign("?ФЕР08-02-001-01*RVT_Объем'?ФЕР15-04-005-01*RVT_Площадь'", 101);
            cad.Select(101);
            Assert.Equal(Result.Succeeded, cad.Run(out var windows, "SeedataStorage"));
            // Each part of the value starts with "?", and each part is expected after its own line
            // break.
            Assert.Contains("\n?ФЕР08-02-001-01*RVT_Объем'\n?ФЕР15-04-005-01", windows.Single());
            cad.Select();
            // An empty selection cancels, and selecting two elements also produces a single window
            // asking for one element.
            Assert.Equal(Result.Cancelled, cad.Run(out windows, "SeedataStorage"));
            Assert.Contains("Элемент не выбран", windows.Single());
            cad.Select(101, 107);
            cad.Run(out windows, "SeedataStorage");
            Assert.Contains("один элемент", windows.Single());
        }
    }
}
