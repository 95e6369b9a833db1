using System;
using System.Data;
using System.Globalization;
using System.Linq;
using DHI.TimeSeriesComparator.Data;
using TimeSeriesComparatorLib;
using Xunit;

namespace DHI.TimeSeriesComparator.Tests
{
    public class CompareTests
    {
        // 23:00 lies before the period and the simulation, 02:00 is missing, at 05:00 and 07:00 a
        // simulated neighbour is missing and 09:00 lies after the last simulated step.
        private static readonly string Obs = TestFiles.Write("compare_obs.txt",
            "title: Observed",
            "axis: CalendarNonEquidistant",
            "item: Water Level; m; Water Level; Float",
            "1999-12-31 23:00:00; 1",
            "2000-01-01 01:30:00; 1",
            "2000-01-01 02:00:00; -1e-35",
            "2000-01-01 03:00:00; 4",
            "2000-01-01 04:00:00; 3",
            "2000-01-01 05:00:00; 5",
            "2000-01-01 07:00:00; 6",
            "2000-01-01 09:00:00; 7");

        /// <summary>
        /// The last column of each row is the value. The two-hourly steps hold -1e-255, the Double
        /// delete value, at 06:00; the observed Float item uses -1e-35.
        /// </summary>
        private static readonly string Sim = TestFiles.Write("compare_sim.txt",
            "title: Simulated",
            "axis: CalendarEquidistant",
            "item: Level; m; Water Level; Double",
            "2000-01-01 00:00:00; 1",
            "2000-01-01 02:00:00; 3",
            "2000-01-01 04:00:00; 2",
            "2000-01-01 06:00:00; -1e-255",
            "2000-01-01 08:00:00; 2");

        private static CompareData Settings(int obsItem, DateTime start, DateTime end)
        {
            return new CompareData
            {
                ObsFileName = Obs, SelectedObsItem = obsItem, SimFileName = Sim, SelectedSimItem = 1,
                CompStartTime = start, CompEndTime = end
            };
        }

        private static string[] Column(DataTable table, string name)
        {
            return table.Rows.Cast<DataRow>().Select(r => (string)r[name]).ToArray();
        }

        private static DateTime At(int hour)
        {
            return new DateTime(2000, 1, 1, hour, 0, 0);
        }

        [Fact]
        public void SelectedPairGivesHandWorkedResults()
        {
            // The results are compared as formatted strings, so the decimal separator must not
            // depend on the machine culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The 01:00 to 09:00 period holds seven observed steps and leaves out 23:00.
            TSCEngine engine = new TSCEngine(Settings(1, At(1), At(9)));
            string errorMsg = string.Empty;

            Assert.True(engine.RunEngine(ref errorMsg));
            CompareResults results = new CompareResults(engine);

            // 01:30 and 03:00 lie between simulated steps, 04:00 on one.
            Assert.Equal(new[] { 1.0, 4.0, 3.0 }, results.XAxis);
            // 01:30 gives 1 + (3 - 1) * 0.75 and 03:00 gives 3 + (2 - 3) * 0.5, both 2.5.
            Assert.Equal(new[] { 2.5, 2.5, 2.0 }, results.YAxis);
            Assert.Equal(new[] { -1.5, 1.5, 1.0 }, results.DAxis);
            Assert.Equal(new[] { At(1).AddMinutes(30).ToOADate(), At(3).ToOADate(), At(4).ToOADate() }, results.TAxis);
            // The rows are mean error, mean absolute error, RMSE, residual deviation,
            // determination, efficiency and index of agreement.
            Assert.Equal(new[] { "0.3333", "1.3333", "1.3540", "1.3123", "0.0357", "-0.1786", "0.1681" }, Column(results.Performance, "Value"));
            // The rows are name, unit, minimum, maximum, mean and population deviation.
            Assert.Equal(new[] { "Water Level", "[m]", "1.0000", "4.0000", "2.6667", "1.2472" }, Column(results.Statistics, "Observation"));
            Assert.Equal(new[] { "Level", "[m]", "2.0000", "2.5000", "2.3333", "0.2357" }, Column(results.Statistics, "Simulation"));
            Assert.Equal(new[] { "Difference", "[m]", "-1.5000", "1.5000", "0.3333", "1.3123" }, Column(results.Statistics, "Difference"));
            // The skipped steps are 02:00 (observed delete value), 05:00 and 07:00 (06:00
            // neighbour) and 09:00 (after the last simulated step).
            Assert.Contains("Observed steps in period: 7\r\nCompared steps: 3\r\nSkipped steps: 4", results.LogFile);
        }

        [Fact]
        public void CombinationLoadsTheCachedSeriesAndKeepsItsData()
        {
            CompareData cd = Settings(1, At(1), At(4));
            TimeSeries cached = new TimeSeries(Obs, 1);
            cd.ObsTimeseries.Add(cached);
            CombData comb = new CombData("Water Level", "Level", 1, 1, 1, true);
            TSCEngine engine = new TSCEngine(cd, comb);
            string errorMsg = string.Empty;

            Assert.True(engine.RunEngine(ref errorMsg));
            // Running the engine leaves the cached series whole, including 23:00 outside the
            // period and the delete value widened from float.
            Assert.Equal(new[] { 1.0, 1.0, (double)-1e-35f, 4.0, 3.0, 5.0, 6.0, 7.0 }, cached.data);
            CompareResults results = new CompareResults(engine, comb, cd);
            Assert.Equal("1 : Water Level", results.ObsItem);
            // Only the aligned steps 01:30, 03:00 and 04:00 count, so the maximum is 4.
            Assert.Equal(4.0, results.ObsMax);
        }

        [Fact]
        public void RunEngineFailsForMissingItemAndPeriodWithoutCommonStep()
        {
            string errorMsg = string.Empty;
            // The observed file has only one item.
            Assert.False(new TSCEngine(Settings(2, At(1), At(4))).RunEngine(ref errorMsg));
            Assert.StartsWith("Item 2 of file", errorMsg);

            // Only 23:00 lies in this period, and the simulation starts later.
            Assert.False(new TSCEngine(Settings(1, At(0).AddHours(-1), At(0))).RunEngine(ref errorMsg));
            Assert.StartsWith("No step", errorMsg);
        }
    }
}
