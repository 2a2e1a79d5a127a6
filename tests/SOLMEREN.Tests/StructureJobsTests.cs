/*
 * Tests the estimate structure jobs, which keep an XML tree of sections in document storage read
 * through SettingsDataStorage. Linked builds a model and runs CommandWriteSettings on the given
 * ids. Links lists the Value attribute of every Links/Item in the stored XML, or nothing when
 * storage is empty. The tests check how linking, removing, clearing, hiding, isolating, export and
 * import change that list, and they also test EstimateStructure's XML edits on their own.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DormeVio;
using Xunit;

namespace SOLMEREN.Tests
{
    /// <summary>«Структуризация», the structure's hide and isolate, and its export and import.</summary>
    public class StructureJobsTests
    {
        static string Stored(Cad cad) => new SettingsDataStorage(cad.Doc).Read();

        /// <summary>
        /// An empty stored string means there is no structure, which LoadXml would reject, so it
        /// gives an empty array.
        /// </summary>
        static string[] Links(Cad cad) => Stored(cad) == ""
            ? new string[0]
            : XmlOf(Stored(cad)).SelectNodes("//Links/Item").Cast<XmlNode>().Select(n => n.Attributes["Value"].Value).ToArray();

        static XmlDocument XmlOf(string xml)
        {
            var d = new XmlDocument();
            d.LoadXml(xml);
            return d;
        }

        /// <summary>
        /// The CommandWriteSettings run links the selected ids; its result is not checked here.
        /// </summary>
        static Cad Linked(params long[] ids)
        {
            var cad = new Cad();
            cad.Select(ids);
            cad.Run("CommandWriteSettings");
            return cad;
        }

        [Fact]
        public void AssignSection_LinksTheSelection_AgainMovesRatherThanDoubles()
        {
            var cad = Linked(101, 107);
            Assert.Equal(new[] { "101", "107" }, Links(cad));
            // Element 107 is already linked, so linking 107 and 108 adds only 108, and the list
            // holds three ids rather than four.
            cad.Select(107, 108);
            Assert.Equal(Result.Succeeded, cad.Run("CommandWriteSettings"));
            // The stored order is not fixed, so the ids are sorted before the comparison.
            Assert.Equal(new[] { "101", "107", "108" }, Links(cad).OrderBy(s => s));
            cad.Select();
            Assert.Equal(Result.Cancelled, cad.Run(out var windows, "CommandWriteSettings"));
            Assert.Contains("Необходимо выбрать элементы", windows.Single());
        }

        [Fact]
        public void ShowStructure_KeepsWhatTheTreeAnswers()
        {
            var cad = new Cad();
            Assert.Equal(Result.Succeeded, cad.Run("CommandReadSettings"));
            Assert.Contains("<EstimateInformation>", Stored(cad));
        }

        [Fact]
        public void RemoveElement_UnlinksTheSelected_NoStructureIsRefused()
        {
            // A fresh model has no structure, so RemoveElement is refused with that message.
            var fresh = new Cad();
            fresh.Select(101);
            Assert.Equal(Result.Cancelled, fresh.Run(out var windows, "RemoveElement"));
            Assert.Contains("Сметная структура отсутствует", windows.Single());

            var cad = Linked(101, 107);
            cad.Select(101);
            Assert.Equal(Result.Succeeded, cad.Run(out windows, "RemoveElement"));
            Assert.Equal(new[] { "107" }, Links(cad));
            Assert.Contains("удалено 1 элементов", windows.Single());
        }

        [Fact]
        public void ClearStructure_AsksFirst_ThenDropsEveryLink()
        {
            var cad = Linked(101, 107);
            // The argument answers the confirmation prompt. No cancels and keeps both links, and
            // Yes drops them while section Раздел 1 stays.
            Assert.Equal(Result.Cancelled, cad.Run("DeleteStructure", "No"));
            Assert.Equal(2, Links(cad).Length);
            Assert.Equal(Result.Succeeded, cad.Run("DeleteStructure", "Yes"));
            Assert.Empty(Links(cad));
            Assert.Contains("Раздел 1", Stored(cad));
        }

        [Fact]
        public void HideStructure_HidesTheLinked_NoLinksIsRefused()
        {
            var fresh = new Cad();
            // With no links the hide job returns Failed rather than Cancelled.
            Assert.Equal(Result.Failed, fresh.Run("HideSmetElements"));
            var cad = Linked(101, 107);
            Assert.Equal(Result.Succeeded, cad.Run("HideSmetElements"));
            Assert.Equal(new long[] { 101, 107 }, cad.Hidden);
            // LastHidden gives the hidden ids as one comma-separated string.
            Assert.Equal("101, 107", cad.LastHidden);
        }

        [Fact]
        public void IsolateStructure_IsolatesTheLinked()
        {
            var cad = Linked(108);
            Assert.Equal(Result.Succeeded, cad.Run("IzolSmetElements"));
            Assert.Equal(new long[] { 108 }, cad.Isolated);
        }

        [Fact]
        public void ExportThenImport_CarriesTheStructure_AnotherFileIsRefused()
        {
            // A random file name in the temp folder, with an .xml extension.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            var cad = Linked(101, 107);
            Assert.Equal(Result.Succeeded, cad.Run("ExportSmetStructure", file));
            var other = new Cad();
            Assert.Equal(Result.Succeeded, other.Run("ImportSmetStructure", file));
            Assert.Equal(new[] { "101", "107" }, Links(other));
            // Other XML in the file makes the import fail with a message that the file is not an
            // estimate structure. An export given no file is Cancelled.
            File.WriteAllText(file, "<Other/>");
            Assert.Equal(Result.Failed, other.Run(out var windows, "ImportSmetStructure", file));
            Assert.Contains("не является сметной структурой", windows.Last());
            Assert.Equal(Result.Cancelled, new Cad().Run("ExportSmetStructure"));
        }

        [Fact]
        public void XmlEdits_UnlinkByIdAndIdPlus_ClearKeepsSections()
        {
            // Removing 101 drops Value 101 and 101+2, the id followed by +, but keeps 1011, which
            // only begins with the same digits.
            var xml = XmlOf("<Root><EstimateInformation><Item Name=\"А\"><Links><Item Value=\"101\"/><Item Value=\"101+2\"/><Item Value=\"1011\"/></Links></Item>"
                + "<Item Name=\"Б\"><Links><Item Value=\"107\"/></Links></Item></EstimateInformation></Root>");
            EstimateStructure.RemoveElement(xml, "101", out var output);
            Assert.Equal(new[] { "1011", "107" }, output.SelectNodes("//Links/Item").Cast<XmlNode>().Select(n => n.Attributes["Value"].Value));
            EstimateStructure.ClearStructure(output, out var cleared);
            Assert.Empty(cleared.SelectNodes("//Links/Item").Cast<XmlNode>());
            // Clearing removes every link but keeps both section items, А and Б.
            Assert.Equal(2, cleared.SelectNodes("//EstimateInformation/Item").Count);
        }
    }
}
