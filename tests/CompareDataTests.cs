/*
 * Checks CompareData's settings persistence and its change notice. Writing a full set of settings
 * and reading them into a new object must give the same values. Reading a partial file must keep
 * values whose sections are absent, empty the combination list and resolve a relative file name
 * against the file's folder. Setting IsModified must raise NoticeFileChanged once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DHI.TimeSeriesComparator.Data;
using Xunit;

namespace DHI.TimeSeriesComparator.Tests
{
    public class CompareDataTests
    {
        [Fact]
        public void WrittenSettingsReadBackEqual()
        {
            CompareData written = new CompareData
            {
                ObsFileName = Path.Combine(TestFiles.Folder, "obs.txt"),
                SelectedObsItem = 2,
                SimFileName = Path.Combine(TestFiles.Folder, "sim.txt"),
                SelectedSimItem = 3,
                CompStartTime = new DateTime(2000, 1, 1, 1, 0, 0),
                CompEndTime = new DateTime(2000, 1, 2, 13, 30, 15),
                UseUBG = true,
                IncludeOutput = true,
                OutputTitle = "Station A",
                OutputPath = Path.Combine(TestFiles.Folder, "out.txt"),
                CombDataList = new List<CombData>
                {
                    new CombData("Level", "Sim level", 1, 4, 7, true),
                    new CombData("Flow", "Sim flow", 2, 5, 9, false)
                }
            };
            string file = Path.Combine(TestFiles.Folder, "roundtrip.tsc");
            written.WriteFile(file);
            CompareData read = new CompareData();
            read.ReadFile(file);

            // The ten settings are compared as one tuple, so a mismatch shows both full sets. The
            // end time carries seconds, so the round trip must keep them.
            Assert.Equal(
                (written.ObsFileName, written.SelectedObsItem, written.SimFileName, written.SelectedSimItem, written.CompStartTime,
                 written.CompEndTime, written.UseUBG, written.IncludeOutput, written.OutputTitle, written.OutputPath),
                (read.ObsFileName, read.SelectedObsItem, read.SimFileName, read.SelectedSimItem, read.CompStartTime,
                 read.CompEndTime, read.UseUBG, read.IncludeOutput, read.OutputTitle, read.OutputPath));
            // Checks each combination in list order by index, item names, item numbers and use
            // flag. The constructors' fifth arguments, 7 and 9, fall outside this check.
            Assert.Equal(new[] { "1 Level 1 Sim level 4 True", "2 Flow 2 Sim flow 5 False" },
                read.CombDataList.Select(c => string.Join(" ", c.Index, c.ObsItem, c.ObsItemNo, c.SimItem, c.SimItemNo, c.isUsed)));
        }

        [Fact]
        public void MissingSectionsKeepValuesAndRelativeNameIsResolved()
        {
            string file = TestFiles.Write("partial.tsc",
                "[TimeSeriesComparator]",
                "   [Observation]",
                "      filename = |data/obs.txt|",
                "   EndSect  // Observation",
                "EndSect  // TimeSeriesComparator");
            DateTime start = new DateTime(2000, 1, 1);
            // These values stand for state set before the read. The file holds only the
            // Observation section, so they must survive unchanged.
            CompareData cd = new CompareData { CompStartTime = start, SelectedObsItem = 2, SimFileName = "sim.txt" };
            cd.CombDataList = new List<CombData> { new CombData("Level", "Level", 1, 1, 1, true) };

            cd.ReadFile(file);

            // The read empties the combination list even though the file has no section for it.
            Assert.Empty(cd.CombDataList);
            Assert.Equal(start, cd.CompStartTime);
            Assert.Equal(2, cd.SelectedObsItem);
            Assert.Equal("sim.txt", cd.SimFileName);
            // The relative name data/obs.txt is expected under the settings file's folder, not
            // under the working folder.
            Assert.Equal(Path.Combine(TestFiles.Folder, "data", "obs.txt"), cd.ObsFileName);
        }

        [Fact]
        public void SettingIsModifiedRaisesNoticeFileChanged()
        {
            CompareData cd = new CompareData();
            int raised = 0;
            cd.NoticeFileChanged += (sender, e) => raised++;

            cd.IsModified = true;

            // A single assignment must raise the event exactly once.
            Assert.Equal(1, raised);
        }
    }
}
