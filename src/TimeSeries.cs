using System;
using System.Collections.Generic;
using System.Linq;
using DHI.TimeSeriesComparator.Data;

namespace TimeSeriesComparatorLib
{
    /// <summary>
    /// One item of a dfs file; time and data stay null until LoadData has read them.
    /// </summary>
    public class TimeSeries
    {
        #region variables

        public string fileName;
        public int itemNumber;
        public List<DateTime> time;
        public List<double> data;
        public string itemName;
        public string itemUnit;
        public double deleteValue;

        private DfsFileInfo m_reader;

        #endregion variables

        #region ctor

        public TimeSeries(string fileName, int itemNumber)
        {
            this.fileName = fileName;
            this.itemNumber = itemNumber;
        }

        #endregion ctor

        #region methods

        /// <summary>
        /// Only items of a file with a calendar time axis can be loaded, as DfsFileInfo treats
        /// other files as not openable.
        /// </summary>
        public void LoadData()
        {
            m_reader = new DfsFileInfo();
            string itemDescription;
            double[] timeArray;
            double[] yArray;
            bool timeIsDouble;
            if (!m_reader.GetDfs0Item(fileName, itemNumber, out itemName, out itemDescription, out itemUnit,
                    out timeArray, out yArray, out deleteValue, out timeIsDouble) || timeIsDouble)
            {
                throw new InvalidOperationException(string.Format("Item {0} of file {1} could not be read as a calendar time series.", itemNumber, fileName));
            }
            this.time = timeArray.Select(DateTime.FromOADate).ToList();
            this.data = yArray.ToList();
        }

        /// <summary>
        /// Lets go of the reader; time and data stay for the comparison.
        /// </summary>
        public void Close()
        {
            m_reader = null;
        }

        #endregion methods
    }
}
