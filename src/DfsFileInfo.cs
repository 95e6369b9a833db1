/*
 * Reads header information from a DFS file, namely the time span, step count, time step and an
 * item list, and extracts the values of one item as arrays. The constructor that takes a filename
 * opens the file, accepts it only when it has a calendar time axis with at least one step, fills
 * the properties and closes the file again. Otherwise CreateEmptyInstance leaves an empty instance
 * with IsValid false. GetDfs0Item opens the file again and passes it to the private overload,
 * which reads one value per time step and turns each time into a double. Every open goes through
 * OpenDfsFile, which also stores the handle in DFSFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DHI.Generic.MikeZero;
using DHI.Generic.MikeZero.DFS;

namespace DHI.TimeSeriesComparator.Data
{
    public class DfsFileInfo
    {
        /// <summary>
        /// Holds the handle from the latest OpenDfsFile call, or null when that call failed. The
        /// callers close the handle, so once they return this refers to a closed file.
        /// </summary>
        public IDfsFile DFSFile { get; private set; }
        public string Dfs0FileName { get; set; }
        public List<string> ItemList { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public double TimeStepInSecond { get; set; }
        public int TimeSteps { get; set; }
        public bool IsValid { get; set; }
        public string FileTitle { get; set; }

        public DfsFileInfo()
        {
            this.CreateEmptyInstance();
        }

        public DfsFileInfo(string filename)
        {
            this.Dfs0FileName = filename;
            IDfsFile dfsFile = this.OpenDfsFile(filename);
            // Files with a relative time axis or no time steps are treated as if they could not be
            // opened.
            if (dfsFile == null || dfsFile.FileInfo.TimeAxis.NumberOfTimeSteps == 0 ||
                (dfsFile.FileInfo.TimeAxis.TimeAxisType != TimeAxisType.CalendarEquidistant &&
                 dfsFile.FileInfo.TimeAxis.TimeAxisType != TimeAxisType.CalendarNonEquidistant))
            {
                // This also clears Dfs0FileName, so an unusable file leaves the name empty and
                // IsValid false.
                this.CreateEmptyInstance();
            }
            else
            {
                this.TimeSteps = dfsFile.FileInfo.TimeAxis.NumberOfTimeSteps;
                DateTime[] dtarray = dfsFile.FileInfo.TimeAxis.GetDateTimes();
                this.StartTime = dtarray[0];
                // The end time is taken from the last entry of the time array.
                this.EndTime = dtarray[dtarray.Count() - 1];
                this.FileTitle = dfsFile.FileInfo.FileTitle;
                TimeStepInSecond = dfsFile.FileInfo.TimeAxis.TimeStepInSeconds();
                this.ItemList = new List<string>();
                for (int i = 0; i < dfsFile.ItemInfo.Count; i++)
                {
                    IDfsDynamicItemInfo itemInfo = dfsFile.ItemInfo[i];
                    // Entries are numbered from 1, matching the item numbers GetDfs0Item accepts;
                    // the first item might read "1: Level [m]".
                    string itemInfoString = string.Format("{0}: {1} [{2}]", i + 1, itemInfo.Name, itemInfo.Quantity.UnitAbbreviation);
                    this.ItemList.Add(itemInfoString);
                }
                IsValid = true;
            }
            // The file is closed in both branches, so no handle stays open after the constructor.
            if (dfsFile != null)
                dfsFile.Close();
        }

        private void CreateEmptyInstance()
        {
            this.Dfs0FileName = string.Empty;
            this.ItemList = new List<string>();
            // Both times are set to the current time, so an empty instance covers an interval of
            // zero length.
            this.StartTime = DateTime.Now;
            this.EndTime = DateTime.Now;
            this.TimeSteps = 0;
            this.IsValid = false;
        }

        private IDfsFile OpenDfsFile(string filename)
        {
            IDfsFile dfsFile = null;
            try
            {
                IDfsParameters parameters = DfsFileFactory.CreateDefaultParameters();
                parameters.Converters.Add(new DHI.Generic.MikeZero.DFS.Converters.DfsConvertToUbg()); //always convert time to UTC
                DFSFile = dfsFile = DfsFileFactory.DfsGenericOpen(filename, parameters);
            }
            catch (Exception)
            {
                // Any exception while opening yields null instead of propagating, and DFSFile is
                // cleared to match.
                this.DFSFile = null;
                return null;
            }
            return dfsFile;
        }

        /// <summary>
        /// Returns false when the file cannot be opened or the item number lies outside 1 to the
        /// item count. In that case the out values keep their empty settings: null arrays, empty
        /// strings and zero.
        /// </summary>
        public bool GetDfs0Item(string filename, int nItemNo,
            out string itemName, out string itemDescription, out string itemUnit, out double[] timeArray, out double[] YArray, out double deleteValue, out bool timeIsDouble)
        {

                timeArray = null;
                YArray = null;
                itemUnit = string.Empty;
                itemDescription = string.Empty;
                itemName = string.Empty;
                deleteValue = 0;
                timeIsDouble = false;

                IDfsFile dfs0File = this.OpenDfsFile(filename);
                if (dfs0File == null)
                    return false;

                // DFSFile is the handle OpenDfsFile has just stored, the same object as dfs0File,
                // which is closed once the read is done.
                bool isRead = GetDfs0Item(DFSFile, nItemNo,
                out itemName, out itemDescription, out itemUnit,
                out timeArray, out YArray, out deleteValue, out timeIsDouble);
                dfs0File.Close();
                return isRead;
        }

        private bool GetDfs0Item(IDfsFile dfs0File, int nItemNo,
            out string itemName, out string itemDescription, out string itemUnit, out double[] timeArray, out double[] YArray, out double deleteValue, out bool timeIsDouble)
        {
            timeArray = null;
            YArray = null;
            itemUnit = string.Empty;
            itemDescription = string.Empty;
            itemName = string.Empty;
            deleteValue = 0;

            IDfsFileInfo fi = dfs0File.FileInfo;
            int timeSteps = fi.TimeAxis.NumberOfTimeSteps;
            // True for relative time axes, whose times are plain numbers rather than calendar
            // dates.
            timeIsDouble = fi.TimeAxis.TimeAxisType == TimeAxisType.TimeNonEquidistant || 
                fi.TimeAxis.TimeAxisType == TimeAxisType.TimeEquidistant;

            // Item numbers are 1-based, so 0, or any number above the item count, returns false
            // before any array is allocated.
            if (nItemNo < 1 || nItemNo > dfs0File.ItemInfo.Count)
            {
                return false;
            }
            IDfsSimpleDynamicItemInfo itemInfo = dfs0File.ItemInfo[nItemNo - 1];
            timeArray = new double[timeSteps];
            YArray = new double[timeSteps];
            itemUnit = itemInfo.Quantity.UnitAbbreviation;
            itemName = itemInfo.Name;
            itemDescription = itemInfo.Quantity.ItemDescription;
            DfsSimpleType dataType = itemInfo.DataType;
            // The delete value matches how the item is stored: the double delete value for double
            // items and the float one for all others.
            if (dataType == DfsSimpleType.Double)
            {
                deleteValue = fi.DeleteValueDouble;
            }
            else
            {
                deleteValue = fi.DeleteValueFloat;
            }

            IDfsTemporalAxis ta = dfs0File.FileInfo.TimeAxis;
            double timeStepSeconds = ta.TimeStepInSeconds();

            IDfsNonEqCalendarAxis dfsNonEqCalendarAx = ta as IDfsNonEqCalendarAxis;
            IDfsEqCalendarAxis dfsEqCalendarAx = ta as IDfsEqCalendarAxis;

            DateTime firstTime = DateTime.MinValue;
            // For a relative axis neither cast succeeds and firstTime stays at DateTime.MinValue,
            // but only the calendar branch below uses it.
            if (dfsNonEqCalendarAx != null || dfsEqCalendarAx != null)
            {
                firstTime = dfsNonEqCalendarAx != null ? dfsNonEqCalendarAx.StartDateTime : dfsEqCalendarAx.StartDateTime;
            }

            eumUnit[] timeAllowedUnits = EUMWrapper.GetItemAllowedUnits(eumItem.eumITime);
            // If the axis unit is one of the units allowed for time, relative times are converted
            // to seconds; otherwise they are copied unchanged.
            bool convertTime = timeAllowedUnits.Contains(ta.TimeUnit);

            for (int i = 0; i < timeSteps; i++)
            {
                // ReadItemTimeStep receives the 1-based item number as it is, while ItemInfo above
                // is indexed from 0. Only the first value of each step's data is kept.
                IDfsItemData data = dfs0File.ReadItemTimeStep(nItemNo, i);
                YArray[i] = Convert.ToDouble(data.Data.GetValue(0));

                // Axis types outside these two branches leave timeArray[i] at its initial 0.
                if (ta.TimeAxisType == TimeAxisType.CalendarEquidistant || ta.TimeAxisType == TimeAxisType.CalendarNonEquidistant)
                {
                    // Calendar times become OLE Automation dates, so a step 3600 seconds after the
                    // start lands 1/24, about 0.0417 days, after the start's value.
                    timeArray[i] = firstTime.AddSeconds(data.TimeInSeconds(ta)).ToOADate();
                }
                else if (ta.TimeAxisType == TimeAxisType.TimeEquidistant || ta.TimeAxisType == TimeAxisType.TimeNonEquidistant)
                {
                    double time;
                    if (convertTime)
                    {
                        // With a time unit of hours, for example, a time of 2 becomes 7200
                        // seconds.
                        DHI.Generic.MikeZero.EUMWrapper.eumConvertUnit((int)ta.TimeUnit, data.Time, (int)eumUnit.eumUsec, out time);
                        timeArray[i] = time;
                    }
                    else
                    {
                        timeArray[i] = data.Time;
                    }
                }

            }
            return true;
            
        }

    }
}
