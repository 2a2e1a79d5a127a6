/*
 * Unit checks of the plug-in's string rules and its ini file. They cover rebar pieces split out of
 * an estimate property by their spec, coefficient rules that take the first rule that holds, the
 * "@@@" marker kept out of the JSON, and IniFile keys kept per section.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace DormeVio.Tests
{
    public class RulesTests
    {
        [Fact]
        public void RebarSegmentsAreSplitOutByTheirSpecAndJoinedPerKey()
        {
            // "?A*1'" has no rebar spec and stays in the returned rest, B and C share the spec Ø12
            // and are joined under one key, and D goes under Ø8.
            string rest = ProjectABC.GetStringElementWithRebar(
                "?A*1'?B*Арматурный стержень:Ø12#?C*Арматурный стержень:Ø12#?D*Арматурный стержень:Ø8#", out Dictionary<string, string> bars);
            Assert.Equal("?A*1'", rest);
            Assert.Equal("?B*Арматурный стержень:Ø12#?C*Арматурный стержень:Ø12#", bars["Арматурный стержень:Ø12"]);
            Assert.Equal("?D*Арматурный стержень:Ø8#", bars["Арматурный стержень:Ø8"]);
        }

        [Fact]
        public void ACoefficientIsTakenFromTheFirstRuleThatHolds()
        {
            // With Толщина=150 the rule >200 fails and <=200 holds, which gives 7. When no rule
            // holds, the output is empty.
            Utils.ReplaceCoeffInEstimatePropertyDouble(new[] { "Толщина=150" }, "Толщина>200~5:Толщина<=200~7", out string holds);
            Assert.Equal("7", holds);
            Utils.ReplaceCoeffInEstimatePropertyDouble(new[] { "Толщина=150" }, "Толщина>200~5", out string none);
            Assert.Equal("", none);
        }

        [Fact]
        public void AnElementMarkedAssignedIsSentWithoutAnEstimateProperty()
        {
            var marked = new AbcObject { name = "Стена 1", nameType = "IfcWall", parametersEstimate = "@@@", elemIfcGuidS = "2QhnJx83DQOe_I5jHtYWX$" };
            Assert.DoesNotContain("@@@", new JSON().GetJsonWithRebar(marked, new Dictionary<string, string>(), false));
        }

        [Fact]
        public void IniKeysRoundTripPerSectionAndDelete()
        {
            var path = Path.GetTempFileName();
            var ini = new IniFile(path);
            ini.Write("FileProjects", "g1", "/a.json");
            ini.Write("Config", "g1", "1");
            ini.Write("FileProjects", "g1", "/b.json");
            Assert.Equal("/b.json", new IniFile(path, string.Empty).ReadINI("FileProjects", "g1"));
            // DeleteKey and KeyExists take the key before the section, the reverse of Write.
            // Removing g1 from FileProjects leaves g1 in Config untouched.
            ini.DeleteKey("g1", "FileProjects");
            Assert.False(ini.KeyExists("g1", "FileProjects"));
            Assert.True(ini.KeyExists("g1", "Config"));
            Assert.False(new IniFile(path + ".missing").KeyExists("g1", "Config"));
        }
    }
}
