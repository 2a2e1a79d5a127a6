/*
 * Tests the estimate property jobs: assigning the property from the knowledge base, duplicating it
 * to other elements, deleting it, and setting the @@@ mark. Each test builds a Cad model, selects
 * elements, queues answers for TaskDialog prompts and runs a command by name. It then reads the
 * stored text back with cad.Property or through the parameter found by AbcGuid. TwoTypes adds
 * elements of a second type, so each copy can be checked against elements it must reach and
 * elements it must not reach. Options writes the copy check boxes into document storage inside its
 * own transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SOLMEREN.Tests
{
    /// <summary>«Технология» → «Сметное свойство»: assigning, duplicating, deleting and marking the estimate property.</summary>
    public class PropertyJobsTests
    {
        /// <summary>
        /// The shared parameter that holds the estimate property on an element; the tests read it
        /// with get_Parameter.
        /// </summary>
        static readonly Guid AbcGuid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
        const string WallProperty = "?ФЕР08-02-001-01*RVT_Объем'";

        /// <summary>
        /// Gives the columns an Объем parameter, so a property that names volume finds it on them.
        /// </summary>
        static readonly object Volume = new Dictionary<string, object> { ["Объем"] = new { Value = 5.08, Spec = "volume" } };

        /// <summary>The building with a second wall type and a wall of it, and three columns of two types.</summary>
        static JObject TwoTypes()
        {
            var model = Cad.Building;
            var elements = (JArray)model["Elements"];
            elements.Add(Cad.Element(38, "WallType", "OST_Walls", "Стена 380"));
            elements.Add(Cad.Element(120, "Wall", "OST_Walls", "Стена 380", new { Type = 38 }));
            elements.Add(Cad.Element(35, "FamilySymbol", "OST_StructuralColumns", "Колонна 400x400"));
            elements.Add(Cad.Element(39, "FamilySymbol", "OST_StructuralColumns", "Колонна 500x500"));
            // Columns 121 and 122 share type 35, while 123 has type 39. A copy by type therefore
            // reaches only 122, and a copy by category also reaches 123.
            elements.Add(Cad.Element(121, "FamilyInstance", "OST_StructuralColumns", "Колонна 400x400", new { Type = 35, Parameters = Volume }));
            elements.Add(Cad.Element(122, "FamilyInstance", "OST_StructuralColumns", "Колонна 400x400", new { Type = 35, Parameters = Volume }));
            elements.Add(Cad.Element(123, "FamilyInstance", "OST_StructuralColumns", "Колонна 500x500", new { Type = 39, Parameters = Volume }));
            return model;
        }

        [Fact]
        public void Assign_WritesThePickersAnswerToEverySelectedElement()
        {
            var cad = new Cad();
            cad.Select(101, 107);
            Assert.Equal(Result.Succeeded, cad.Run("PropSOLMEREN"));
            // The knowledge base's entry for walls, the first element's category.
            const string answer = "?ФЕР08-02-001-01*RVT_Объем брутто'";
            Assert.Equal(answer, cad.Property(101));
            Assert.Equal(answer, cad.Property(107));
            // StartsWith lets the parameter text run on past the answer that cad.Property returns.
            Assert.StartsWith(answer, cad[101].get_Parameter(AbcGuid).AsString());
            // Element 108 was not selected, yet it carries the parameter.
            Assert.NotNull(cad[108].get_Parameter(AbcGuid));
        }

        /// <summary>
        /// For rebar 109 the stored text ends with a part naming the bar. With nothing selected the
        /// command is Cancelled, and its only window asks the user to select elements.
        /// </summary>
        [Fact]
        public void Assign_HostedRebarGetsItsOwnPart_NothingSelectedIsRefused()
        {
            var cad = new Cad();
            cad.Select(109);
            cad.Run("PropSOLMEREN");
            Assert.EndsWith("*Арматурный стержень:12 A500#", cad.Property(109));
            cad.Select();
            // The out overload collects the windows shown during the run, and Single requires
            // exactly one.
            Assert.Equal(Result.Cancelled, cad.Run(out var windows, "PropSOLMEREN"));
            Assert.Contains("Необходимо выбрать элементы", windows.Single());
        }

        /// <summary>
        /// Writes the copy option string through StorageForCopyCheckBox. Document storage changes
        /// only inside a transaction, so one is started and committed around the write.
        /// </summary>
        static void Options(Cad cad, string checkBoxes)
        {
            using (var t = new Transaction(cad.Doc, "options"))
            {
                t.Start();
                new StorageForCopyCheckBox(cad.Doc).Write(checkBoxes);
                t.Commit();
            }
        }

        /// <summary>
        /// Wall 101 is first linked into a section, then copied with option string 00000001. Wall
        /// 105, of the same type, gets the property, while 120 of type 38 does not, and 105 joins
        /// 101's section in the stored settings.
        /// </summary>
        [Fact]
        public void Duplicate_CopiesToTheElementsOfTheSameType_AndIntoTheSourcesSections()
        {
            var cad = new Cad(TwoTypes());
            cad.Assign(WallProperty, 101);
            cad.Select(101);
            cad.Run("CommandWriteSettings");
            Options(cad, "00000001");
            TaskDialog.Answers.Enqueue("Yes");
            Assert.Equal(Result.Succeeded, cad.Run("CopyProperty", "Да"));
            Assert.Equal(WallProperty, cad.Property(105));
            Assert.Equal("", cad.Property(120));
            Assert.Contains("<Item Value=\"105\"", new SettingsDataStorage(cad.Doc).Read());
        }

        /// <summary>
        /// With the options left as they are, a column's property reaches only 122 of the same
        /// type. With 01000000 the copy also reaches 123 of the other type and is tagged with 123's
        /// id. A @@@ mark is copied unchanged.
        /// </summary>
        [Fact]
        public void Duplicate_ByCategoryReachesOtherTypes_AMarkIsCopiedAsAMark()
        {
            var cad = new Cad(TwoTypes());
            cad.Assign(WallProperty, 121);
            cad.Select(121);
            TaskDialog.Answers.Enqueue("Yes");
            cad.Run("CopyProperty", "Да");
            Assert.Equal(WallProperty, cad.Property(122));
            Assert.Equal("", cad.Property(123));
            Options(cad, "01000000");
            cad.Select(121);
            TaskDialog.Answers.Enqueue("Yes");
            cad.Run("CopyProperty", "Да");
            // The category pass checks each element and tags the text with its id; an element
            // without the parameters the property names (108) is reported and skipped.
            Assert.Equal(WallProperty + "*#123#@", cad.Property(123));
            Assert.Equal("", cad.Property(108));

            // A separate model, so the mark copy starts without the properties written above.
            var marked = new Cad(TwoTypes());
            marked.Assign("@@@", 101);
            marked.Select(101);
            TaskDialog.Answers.Enqueue("Yes");
            marked.Run("CopyProperty", "Да");
            Assert.Equal("@@@", marked.Property(105));
        }

        /// <summary>
        /// Stacked wall 120 holds member 121, and the source wall 104 stores text ending in *@.
        /// DuplicateForStackedWall writes that text to 120 with #120# inserted before the @.
        /// </summary>
        [Fact]
        public void Duplicate_AStackedWallsItemWithoutAReferenceIsTaggedWithTheTarget()
        {
            var model = Cad.Building;
            ((JArray)model["Elements"]).Add(Cad.Element(120, "Wall", "OST_StackedWalls", "Составная стена", new { StackedMemberIds = new[] { 121 } }));
            ((JArray)model["Elements"]).Add(Cad.Element(121, "Wall", "OST_Walls", "Стена 250", new { Type = 30, StackedWallOwnerId = 120 }));
            var cad = new Cad(model);
            using (var t = new Transaction(cad.Doc, "test"))
            {
                t.Start();
                // The property is stored through ABCForDataStorage inside a transaction, because
                // document storage changes only while one is open.
                new ABCForDataStorage().StoreABC(cad[104], WallProperty + "*@");
                t.Commit();
            }
            // The out value is discarded, since the test checks only the written property.
            CopyProperty.DuplicateForStackedWall((Wall)cad[104], new ExternalCommandData(cad.Session.UiApp), new List<Element> { cad[120] }, out _);
            Assert.Equal(WallProperty + "*#120#@", cad.Property(120));
        }

        /// <summary>
        /// With a selection, Yes clears only the selected element. With nothing selected, the
        /// answers No then Yes plus a queued pick of 107 clear 107, and a lone No cancels the
        /// command.
        /// </summary>
        [Fact]
        public void Delete_ClearsTheSelection_OrThePickedElement_EscCancels()
        {
            var cad = new Cad();
            cad.Assign(WallProperty, 101, 107);
            cad.Select(101);
            TaskDialog.Answers.Enqueue("Yes");
            Assert.Equal(Result.Succeeded, cad.Run("CleaningProperty"));
            Assert.Equal("", cad.Property(101));
            Assert.Equal(WallProperty, cad.Property(107));

            cad.Select();
            TaskDialog.Answers.Enqueue("No");
            TaskDialog.Answers.Enqueue("Yes");
            cad.Session.UiApp.ActiveUIDocument.Selection.Picks.Enqueue(new ElementId(107));
            cad.Run("CleaningProperty");
            Assert.Equal("", cad.Property(107));

            cad.Select();
            TaskDialog.Answers.Enqueue("No");
            Assert.Equal(Result.Cancelled, cad.Run("CleaningProperty"));

            // One element that cannot be cleared is reported; the others stay cleared.
            cad.Assign(WallProperty, 101, 107);
            // A read-only parameter makes clearing 107 fail, yet 101 is still cleared and the run
            // still returns Succeeded.
            cad[107].get_Parameter(AbcGuid).IsReadOnly = true;
            cad.Select(101, 107);
            TaskDialog.Answers.Enqueue("Yes");
            TaskDialog.Answers.Enqueue("No");
            Assert.Equal(Result.Succeeded, cad.Run("CleaningProperty"));
            Assert.Equal("", cad.Property(101));
        }

        /// <summary>
        /// The mark @@@ lands in 101's parameter. Wall 104's parameter stays empty, while
        /// Class1.GetStringParameterABC still returns the mark for it. With nothing selected the
        /// command is Cancelled.
        /// </summary>
        [Fact]
        public void Mark_GivesThePlaceholder_AStackedWallKeepsItInItsOwnStorage()
        {
            var cad = new Cad();
            cad.Select(101, 104);
            Assert.Equal(Result.Succeeded, cad.Run("LikeSetSOLMEREN"));
            Assert.Equal("@@@", cad.Property(101));
            Assert.Equal("", cad.Property(104));
            Assert.Equal("@@@", Class1.GetStringParameterABC(cad[104]));
            cad.Select();
            Assert.Equal(Result.Cancelled, cad.Run(out var windows, "LikeSetSOLMEREN"));
            Assert.Contains("Необходимо выбрать элементы", windows.Single());
        }
    }
}
