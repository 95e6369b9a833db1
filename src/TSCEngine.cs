/*
 * Loads an observed and a simulated time series, wraps them in a TimeSeriesComparator limited to
 * the comparison interval, and runs that comparator on request. The first constructor loads the
 * items selected in CompareData and keeps any error for RunEngine to report. The second uses the
 * item numbers of one CombData, reuses series cached in CompareData where it finds them, and lets
 * exceptions propagate. RunEngine synchronizes the two series, then computes the performance
 * indices, and reports failure through its return value and errorMsg.
 */
using System;
using TimeSeriesComparatorLib;

namespace DHI.TimeSeriesComparator.Data
{
    public class TSCEngine
    {
        #region properties

        public TimeSeriesComparatorLib.TimeSeriesComparator TSComparator { get; set; }
        /// <summary>
        /// Only the first constructor sets this. When it is set, TSComparator may be null, so
        /// RunEngine checks this property first.
        /// </summary>
        private Exception LoadError { get; set; }
        
        #endregion properties

        #region ctor

        public TSCEngine(CompareData cd)
        {
            
            // On any failure the error is kept, so RunEngine will report it instead of this
            // constructor throwing.
            try
            {
                TimeSeries obstimeseries = new TimeSeries(cd.ObsFileName, cd.SelectedObsItem);
                TimeSeries simtimeseries = new TimeSeries(cd.SimFileName, cd.SelectedSimItem);
                obstimeseries.LoadData();
                simtimeseries.LoadData();
                // Both series are closed after LoadData and before the comparator is built from
                // them.
                obstimeseries.Close();
                simtimeseries.Close();
                this.TSComparator = new TimeSeriesComparatorLib.TimeSeriesComparator(obstimeseries, simtimeseries);
                TSComparator.SetTimeInterval(cd.CompStartTime, cd.CompEndTime);
            }
            catch (Exception e)
            {
                LoadError = e;
            }
        }

        /// <summary>
        /// Unlike the first constructor, this one catches nothing, so a load failure surfaces here
        /// rather than in RunEngine.
        /// </summary>
        public TSCEngine(CompareData cd, CombData combination)
        {
            TimeSeries tso = new TimeSeries(cd.ObsFileName, combination.ObsItemNo);
            TimeSeries tss = new TimeSeries(cd.SimFileName, combination.SimItemNo);
            // File names are compared upper-cased, so "obs.dfs0" matches "OBS.DFS0"; the item
            // number must match exactly.
            TimeSeries cachedObs = cd.ObsTimeseries.Find(ss=>ss.fileName.ToUpper()==cd.ObsFileName.ToUpper() && ss.itemNumber==combination.ObsItemNo);
            if (cachedObs != null)
            {
                // A cached series without data or time is loaded in place, which fills the cache
                // entry itself.
                if (cachedObs.data == null || cachedObs.time == null)
                {
                    cachedObs.LoadData();
                }
                // The newly created series is closed and replaced by the cached one.
                tso.Close();
                tso = cachedObs;
            }
            else
            {
                tso.LoadData();
            }
            TimeSeries cachedSim = cd.SimTimeSeries.Find(ss=>ss.fileName.ToUpper()==cd.SimFileName.ToUpper() && ss.itemNumber==combination.SimItemNo);
            if (cachedSim != null)
            {
                if (cachedSim.data == null || cachedSim.time == null)
                {
                    cachedSim.LoadData();
                }
                tss.Close();
                tss = cachedSim;
            }
            else
            {
                tss.LoadData();
            }
            // Both series are closed again, whichever way they were obtained.
            tso.Close();
            tss.Close();
            this.TSComparator = new TimeSeriesComparatorLib.TimeSeriesComparator(tso, tss);
            TSComparator.SetTimeInterval(cd.CompStartTime, cd.CompEndTime);
        }
        #endregion ctor

        #region methods

        /// <summary>
        /// Returns false with errorMsg set to the exception message when loading failed or either
        /// step throws; on success errorMsg is left untouched.
        /// </summary>
        public bool RunEngine(ref string errorMsg)
        {
            if (LoadError != null)
            {
                errorMsg = LoadError.Message;
                return false;
            }
            try
            {
                TSComparator.Synchronize();

                TSComparator.ComputePerformanceIndices();
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
                return false;
            }
            return true;
        }
        #endregion methods
    }
}
