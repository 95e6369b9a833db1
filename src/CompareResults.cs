/*
 * Turns a TSCEngine comparison into data ready for display. This data consists of two string
 * tables, one of performance indices and one of statistics, the comparator's log text, and
 * parallel arrays of synchronized observed, simulated and difference values with their times. The
 * constructors that take an engine query the comparator once and format the numbers as text with
 * four decimals, so the tables hold a snapshot rather than live values. The three-argument
 * constructor also copies file names, item labels, the comparison interval and value ranges from a
 * CombData and its CompareData. ShowResults renders the two tables as indented plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace DHI.TimeSeriesComparator.Data
{
    public class CompareResults
    {
        /// <summary>
        /// Fixed-point format with four decimals, so 1.23456 becomes "1.2346" and 2 becomes
        /// "2.0000".
        /// </summary>
        const string format = "F04";
        #region properties

        public DataTable Performance { get; set; }
        public DataTable Statistics { get; set; }
        public string LogFile { get; set; }
       
        //File info
        public string ObsFileName { get; set; }
        public string SimFileName { get; set; }
        public string ObsItem { get; set; }
        public string SimItem { get; set; }
        public DateTime CompStartTime { get; set; }
        public DateTime CompEndTime { get; set; }
        public TSCEngine Engine { get; set;}

        //DataLists
        public double[] XAxis { get; set; }
        public double[] YAxis { get; set; }
        public double[] DAxis { get; set; }
        public List<DateTime> DateTimeAxis { get; set; }
        public double[] TAxis { get; set; }

        //graphic settings
        public string SimUnit { get; set; }
        public string ObsUnit { get; set; }

        //df settings
        public double ObsMin { get; set; }
        public double ObsMax { get; set; }
        public double SimMin { get; set; }
        public double SimMax { get; set; }
        #endregion  properties

        #region ctor

        /// <summary>
        /// Creates empty tables with no columns and leaves Engine null; ShowResults on such an
        /// instance returns only the two headings.
        /// </summary>
        public CompareResults()
        {
            Performance = new DataTable();
            Statistics = new DataTable();
            LogFile = string.Empty;
        }


        /// <summary>
        /// Leaves the file names, item labels, interval and Min/Max ranges unset; it fills only the
        /// units, the tables, the log and the data arrays.
        /// </summary>
        public CompareResults(TSCEngine engine)
        {
            Engine = engine;
            // SimUnit must be set before BuildPerfTable, which writes it into the Unit column of
            // the error indices.
            SimUnit = Engine.TSComparator.GetSimUnit();
            ObsUnit = Engine.TSComparator.GetObsUnit();
            this.BuildPerfTable();
            this.BuildStatTable();
            this.GetLogFile();
            this.GetDataLists();
        }

        public CompareResults(TSCEngine engine, CombData cd, CompareData whole)
        {
            ObsFileName = whole.ObsFileName;
            SimFileName = whole.SimFileName;
            // Each label combines the item number with the item name, so item 2 named "Level"
            // gives "2 : Level".
            ObsItem = string.Format("{0} : {1}", cd.ObsItemNo, cd.ObsItem);
            SimItem = string.Format("{0} : {1}", cd.SimItemNo, cd.SimItem);
            CompStartTime = whole.CompStartTime;
            CompEndTime = whole.CompEndTime;
            Engine = engine;
            SimUnit = Engine.TSComparator.GetSimUnit();
            ObsUnit = Engine.TSComparator.GetObsUnit();
            ObsMin = engine.TSComparator.GetObsMin();
            ObsMax = engine.TSComparator.GetObsMax();
            SimMin = engine.TSComparator.GetSimMin();
            SimMax = engine.TSComparator.GetSimMax();
            this.BuildPerfTable();
            this.BuildStatTable();
            this.GetLogFile();
            this.GetDataLists();
        }

        #endregion ctor

         #region Methods
        
        /// <summary>
        /// Replaces Performance with a new table that has three read-only string columns: Indice,
        /// Value and Unit.
        /// </summary>
        private void BuildPerfScheme()
        {
            Performance = new DataTable();
            DataColumn ind = new DataColumn();
            ind.DataType = System.Type.GetType("System.String");
            ind.ColumnName = "Indice";
            ind.ReadOnly = true;
            Performance.Columns.Add(ind);
            ind = new DataColumn();
            ind.DataType = System.Type.GetType("System.String");
            ind.ColumnName = "Value";
            ind.ReadOnly = true;
            Performance.Columns.Add(ind);
            ind = new DataColumn();
            ind.DataType = System.Type.GetType("System.String");
            ind.ColumnName = "Unit";
            ind.ReadOnly = true;
            Performance.Columns.Add(ind);
        }

        /// <summary>
        /// Replaces Statistics with a new table that has four read-only string columns: Item,
        /// Observation, Simulation and Difference.
        /// </summary>
        private void BuildStatScheme()
        {
            Statistics = new DataTable();
            DataColumn ind = new DataColumn();
            ind.DataType = System.Type.GetType("System.String");
            ind.ColumnName = "Item";
            ind.ReadOnly = true;
            Statistics.Columns.Add(ind);
            ind = new DataColumn();
            ind.DataType = System.Type.GetType("System.String");
            ind.ColumnName = "Observation";
            ind.ReadOnly = true;
            Statistics.Columns.Add(ind);
            ind = new DataColumn();
            ind.DataType = System.Type.GetType("System.String");
            ind.ColumnName = "Simulation";
            ind.ReadOnly = true;
            Statistics.Columns.Add(ind);
            ind = new DataColumn();
            ind.DataType = System.Type.GetType("System.String");
            ind.ColumnName = "Difference";
            ind.ReadOnly = true;
            Statistics.Columns.Add(ind);
        }

        /// <summary>
        /// Adds seven rows in a fixed order. The four error measures carry the simulation unit in
        /// brackets, so with SimUnit "m" the Unit cell reads "[m]", while the three dimensionless
        /// coefficients carry "[-]".
        /// </summary>
        private void BuildPerfTable()
        {
            this.BuildPerfScheme();

            DataRow nRow = Performance.NewRow();
            nRow["Indice"] = "Mean Error";
            nRow["Value"] = Engine.TSComparator.GetMeanError().ToString(format);
            nRow["Unit"] = string.Format("[{0}]", SimUnit);
            this.Performance.Rows.Add(nRow);

            nRow = Performance.NewRow();
            nRow["Indice"] = "Mean Absolute Error";
            nRow["Value"] = Engine.TSComparator.GetMeanAbsoluteError().ToString(format);
            nRow["Unit"] = string.Format("[{0}]", SimUnit);
            this.Performance.Rows.Add(nRow);

            nRow = Performance.NewRow();
            nRow["Indice"] = "Root Mean Square Error";
            nRow["Value"] = Engine.TSComparator.GetRootMeanSquareError().ToString(format);
            nRow["Unit"] = string.Format("[{0}]", SimUnit);
            this.Performance.Rows.Add(nRow);

            nRow = Performance.NewRow();
            nRow["Indice"] = "Std. dev of Residuals";
            nRow["Value"] = Engine.TSComparator.GetStandartDeviationOfResiduals().ToString(format);
            nRow["Unit"] = string.Format("[{0}]", SimUnit);
            this.Performance.Rows.Add(nRow);

            nRow = Performance.NewRow();
            nRow["Indice"] = "Coefficient of Determination";
            nRow["Value"] = Engine.TSComparator.GetCoefficientOfDetermination().ToString(format);
            nRow["Unit"] = "[-]";
            this.Performance.Rows.Add(nRow);

            nRow = Performance.NewRow();
            nRow["Indice"] = "Coefficient of Efficiency";
            nRow["Value"] = Engine.TSComparator.GetCoefficientOfEfficiency().ToString(format);
            nRow["Unit"] = "[-]";
            this.Performance.Rows.Add(nRow);

            nRow = Performance.NewRow();
            nRow["Indice"] = "Index of Agreement";
            nRow["Value"] = Engine.TSComparator.GetIndexOfAgreement().ToString(format);
            nRow["Unit"] = "[-]";
            this.Performance.Rows.Add(nRow);
        }

        /// <summary>
        /// The first two rows hold names and bracketed units rather than numbers, so code that
        /// parses the values must skip them. The other four rows are formatted with four decimals.
        /// </summary>
        private void BuildStatTable()
        {
            this.BuildStatScheme();

            DataRow nRow = Statistics.NewRow();
            nRow["Item"] = "Item Name";
            nRow["Observation"] = Engine.TSComparator.GetObsName();
            nRow["Simulation"] = Engine.TSComparator.GetSimName();
            nRow["Difference"] = "Difference";
            this.Statistics.Rows.Add(nRow);

            nRow = this.Statistics.NewRow();
            nRow["Item"] = "Item Unit";
            nRow["Observation"] = string.Format("[{0}]",Engine.TSComparator.GetObsUnit());
            nRow["Simulation"] = string.Format("[{0}]",Engine.TSComparator.GetSimUnit());
            // The Difference column reuses the observation unit.
            nRow["Difference"] = string.Format("[{0}]", Engine.TSComparator.GetObsUnit());
            this.Statistics.Rows.Add(nRow);

            nRow = Statistics.NewRow();
            nRow["Item"] = "Minimum";
            nRow["Observation"] = Engine.TSComparator.GetObsMin().ToString(format);
            nRow["Simulation"] = Engine.TSComparator.GetSimMin().ToString(format);
            nRow["Difference"] = Engine.TSComparator.GetDiffMin().ToString(format);
            this.Statistics.Rows.Add(nRow);

            nRow = Statistics.NewRow();
            nRow["Item"] = "Maximum";
            nRow["Observation"] = Engine.TSComparator.GetObsMax().ToString(format);
            nRow["Simulation"] = Engine.TSComparator.GetSimMax().ToString(format);
            nRow["Difference"] = Engine.TSComparator.GetDiffMax().ToString(format);
            this.Statistics.Rows.Add(nRow);

            nRow = Statistics.NewRow();
            nRow["Item"] = "Average";
            nRow["Observation"] = Engine.TSComparator.GetObsMean().ToString(format);
            nRow["Simulation"] = Engine.TSComparator.GetSimMean().ToString(format);
            // The average difference is the mean error, which is the same value as the first
            // Performance row.
            nRow["Difference"] = Engine.TSComparator.GetMeanError().ToString(format);
            this.Statistics.Rows.Add(nRow);

            nRow = Statistics.NewRow();
            nRow["Item"] = "Std. deviation";
            nRow["Observation"] = Engine.TSComparator.GetObsStd().ToString(format);
            nRow["Simulation"] = Engine.TSComparator.GetSimStd().ToString(format);
            // The spread of the differences is likewise the standard deviation of residuals that
            // Performance also shows.
            nRow["Difference"] = Engine.TSComparator.GetStandartDeviationOfResiduals().ToString(format);
            this.Statistics.Rows.Add(nRow);
        }

        private void GetLogFile()
        {
            LogFile = Engine.TSComparator.LogInfo();
        }

        private void GetDataLists()
        {
            // ToArray copies the comparator's sequences into new arrays, so later changes to those
            // sequences do not reach XAxis, YAxis or DAxis.
            this.XAxis = Engine.TSComparator.GetSynchronizedObsData().ToArray();
            this.YAxis = Engine.TSComparator.GetSynchronizedSimData().ToArray();
            this.DAxis = Engine.TSComparator.GetSynchronizedDiffData().ToArray();
            // DateTimeAxis keeps the list the comparator returns, and TAxis gets one entry for
            // each of its times.
            this.DateTimeAxis = Engine.TSComparator.GetSynchronizedTime();
            this.TAxis = new double[DateTimeAxis.Count];
            for (int j = 0; j < DateTimeAxis.Count; j++)
            {
                // ToOADate gives whole days plus the time of day as a fraction, so 06:00 adds 0.25
                // and noon adds 0.5, a numeric form that can be plotted against the value arrays.
                TAxis[j] = DateTimeAxis[j].ToOADate();
            }
        }

        #endregion methods
        #region public methods

        /// <summary>
        /// For each Performance row this prints the first two columns as "name = value" and leaves
        /// out the unit. For each Statistics row it prints the first three columns and leaves out
        /// Difference. A mean error of 0.1234 gives a tab followed by "Mean Error = 0.1234".
        /// </summary>
        public string ShowResults()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("\r\nPerformance Indices:");
            foreach (DataRow row in Performance.Rows)
            {
                builder.Append(string.Format("\r\n\t{0} = {1}", row[0], row[1]));
            }
            builder.Append("\r\n\nStatistics:");
            foreach (DataRow row in Statistics.Rows)
            {
                builder.Append(string.Format("\r\n\t{0}: {1}\t{2}", row[0], row[1], row[2]));
            }
            builder.Append("\r\n");
            return builder.ToString();
        }

        #endregion public method
    }
}
