// Plays the part of the host program that loads the comparator's settings editor: reads a
// settings file, shows both files, runs the comparisons and prints their results.
using System;
using System.Collections.Generic;
using System.Linq;
using DHI.TimeSeriesComparator.Data;
using TimeSeriesComparatorLib;

// Reads the settings file named by the first argument. The loop below then fills the observed and
// simulated series lists that cd exposes.
CompareData cd = new CompareData();
cd.ReadFile(args[0]);

// Pairs each file name with its series list so both files go through the same steps. An invalid
// file is reported and its list is left unchanged, without ending the run.
foreach ((string file, List<TimeSeries> cache) in new[] { (cd.ObsFileName, cd.ObsTimeseries), (cd.SimFileName, cd.SimTimeSeries) })
{
    DfsFileInfo info = new DfsFileInfo(file);
    Console.WriteLine("File {0}", file);
    if (!info.IsValid)
    {
        Console.WriteLine("\tnot a valid time series file");
        continue;
    }
    Console.WriteLine("\tTitle: {0}\n\tPeriod: {1:yyyy-MM-dd HH:mm:ss} - {2:yyyy-MM-dd HH:mm:ss}\n\tTime steps: {3}",
        info.FileTitle, info.StartTime, info.EndTime, info.TimeSteps);
    foreach (string item in info.ItemList)
        Console.WriteLine("\tItem {0}", item);
    // Adds one unloaded TimeSeries per item, numbered from 1 up to the item count.
    for (int n = 1; n <= info.ItemList.Count; n++)
        cache.Add(new TimeSeries(file, n));
}

List<CombData> used = cd.CombDataList.Where(c => c.isUsed).ToList();
// When no combination is marked as used, the loop runs once with null, which builds the engine and
// results from the settings alone.
foreach (CombData comb in used.Count > 0 ? used : new List<CombData> { null })
{
    TSCEngine engine = comb == null ? new TSCEngine(cd) : new TSCEngine(cd, comb);
    string errorMsg = string.Empty;
    Console.WriteLine();
    // errorMsg is passed by ref and filled on failure. A failed comparison is printed and the next
    // one still runs.
    if (!engine.RunEngine(ref errorMsg))
    {
        Console.WriteLine("Comparison failed: {0}", errorMsg);
        continue;
    }
    CompareResults results = comb == null ? new CompareResults(engine) : new CompareResults(engine, comb, cd);
    if (results.ObsItem != null)
        Console.WriteLine("Observed item {0}, simulated item {1}", results.ObsItem, results.SimItem);
    Console.WriteLine(results.ShowResults());
    Console.WriteLine("Log:\n{0}", results.LogFile);
}
