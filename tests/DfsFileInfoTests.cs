/*
 * Checks DfsFileInfo against small text files that TestFiles writes into a temporary folder. The
 * tests cover the header summary the constructor builds and what GetDfs0Item returns for one item:
 * its metadata, times and values. Each file gives a title, a time axis kind, an optional time unit
 * and item lines of name, unit, description and value type, then rows of a time followed by one
 * value per item.
 */
using System;
using System.IO;
using DHI.TimeSeriesComparator.Data;
using Xunit;

namespace DHI.TimeSeriesComparator.Tests
{
    public class DfsFileInfoTests
    {
        /// <summary>
        /// Being static readonly, each file is written once when the class is first used; the
        /// missing two o'clock row leaves uneven steps.
        /// </summary>
        private static readonly string Calendar = TestFiles.Write("calendar.txt",
            "title: Station A observed",
            "axis: CalendarNonEquidistant",
            "item: Water Level; m; Level above datum; Float",
            "item: Discharge; m^3/s; Discharge; Double",
            "2000-01-01 00:00:00; 1.25; 10.5",
            "2000-01-01 01:00:00; -1e-35; 11.0",
            "2000-01-01 03:00:00; 1.5; -1e-255");

        private static readonly string Relative = TestFiles.Write("relative.txt",
            "title: Model run",
            "axis: TimeNonEquidistant",
            "unit: eumUhour",
            "item: Water Level; m; Water Level; Double",
            "0; 1.0",
            "1.5; 2.0");

        [Fact]
        public void CalendarFileGivesHeaderAndItemList()
        {
            DfsFileInfo info = new DfsFileInfo(Calendar);

            Assert.True(info.IsValid);
            Assert.Equal("Station A observed", info.FileTitle);
            // Items are numbered from 1 and shown as the number, the name and the unit in
            // brackets.
            Assert.Equal(new[] { "1: Water Level [m]", "2: Discharge [m^3/s]" }, info.ItemList);
            Assert.Equal(new DateTime(2000, 1, 1, 0, 0, 0), info.StartTime);
            Assert.Equal(new DateTime(2000, 1, 1, 3, 0, 0), info.EndTime);
            Assert.Equal(3, info.TimeSteps);
        }

        [Fact]
        public void RelativeAxisAndMissingFileGiveEmptyInvalidInstance()
        {
            // A relative time axis is expected to be rejected in the same way as a path that does
            // not exist.
            foreach (string file in new[] { Relative, Path.Combine(TestFiles.Folder, "missing.txt") })
            {
                DfsFileInfo info = new DfsFileInfo(file);
                Assert.False(info.IsValid);
                Assert.Empty(info.ItemList);
                Assert.Equal(0, info.TimeSteps);
            }
        }

        [Fact]
        public void GetDfs0ItemReadsCalendarItemWithDeleteValueOfItsType()
        {
            // GetDfs0Item takes the path itself, so the instance needs no file.
            DfsFileInfo info = new DfsFileInfo();
            string name, description, unit;
            double[] times, values;
            double deleteValue;
            bool timeIsDouble;

            Assert.True(info.GetDfs0Item(Calendar, 1, out name, out description, out unit, out times, out values, out deleteValue, out timeIsDouble));
            Assert.Equal(("Water Level", "Level above datum", "m", false), (name, description, unit, timeIsDouble));
            // The Float item's -1e-35 is expected back as the nearest float widened to double,
            // which differs from the double literal, while 1.25 and 1.5 are exact in both types.
            Assert.Equal(new[] { 1.25, (double)-1e-35f, 1.5 }, values);
            Assert.Equal((double)-1e-35f, deleteValue);
            // Calendar times are expected as OLE Automation date numbers.
            Assert.Equal(new[] { new DateTime(2000, 1, 1, 0, 0, 0).ToOADate(), new DateTime(2000, 1, 1, 1, 0, 0).ToOADate(), new DateTime(2000, 1, 1, 3, 0, 0).ToOADate() }, times);

            Assert.True(info.GetDfs0Item(Calendar, 2, out name, out description, out unit, out times, out values, out deleteValue, out timeIsDouble));
            Assert.Equal(-1e-255, deleteValue);
            Assert.Equal(deleteValue, values[2]);
        }

        [Fact]
        public void GetDfs0ItemGivesRelativeTimesInSeconds()
        {
            double[] times;
            bool timeIsDouble;

            Assert.True(new DfsFileInfo().GetDfs0Item(Relative, 1, out _, out _, out _, out times, out _, out _, out timeIsDouble));
            Assert.True(timeIsDouble);
            // The file's unit is hours, so 1.5 becomes 1.5 × 3600 = 5400 seconds.
            Assert.Equal(new[] { 0.0, 5400.0 }, times);
        }

        [Fact]
        public void GetDfs0ItemRefusesItemNumbersOutsideTheFile()
        {
            DfsFileInfo info = new DfsFileInfo();

            // The file has two items, so 0 and 3 both fall outside the 1-based range.
            Assert.False(info.GetDfs0Item(Calendar, 0, out _, out _, out _, out _, out _, out _, out _));
            Assert.False(info.GetDfs0Item(Calendar, 3, out _, out _, out _, out _, out _, out _, out _));
        }
    }
}
