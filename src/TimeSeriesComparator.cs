/*
 * Compares a simulated series with an observed one. SetTimeInterval sets the comparison period,
 * Synchronize aligns the simulated values onto the observed steps in that period, and
 * ComputePerformanceIndices fills the error and agreement figures that the getters return. The
 * aligned time, observed, simulated and difference lists are shared state that every later step
 * reads, index for index. Synchronize must run before ComputePerformanceIndices and before the
 * minimum, maximum, mean and standard deviation getters, because these read the aligned lists and
 * throw while they are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TimeSeriesComparatorLib
{
    /// <summary>
    /// Aligns a simulated series on the steps of an observed one within the comparison period and
    /// computes performance indices and statistics over the aligned values.
    /// </summary>
    public class TimeSeriesComparator
    {
        #region variables

        private readonly TimeSeries m_obs;
        private readonly TimeSeries m_sim;
        /// <summary>
        /// Start at MinValue and end at MaxValue, so without SetTimeInterval every observed step
        /// lies in the period.
        /// </summary>
        private DateTime m_startTime = DateTime.MinValue;
        private DateTime m_endTime = DateTime.MaxValue;
        /// <summary>
        /// Counts the observed steps inside the period, including skipped ones, so LogInfo can
        /// report how many were skipped.
        /// </summary>
        private int m_stepsInPeriod;

        /// <summary>
        /// These four lists run in parallel: entry k of each belongs to the same aligned step, and
        /// the difference is observed minus simulated.
        /// </summary>
        private readonly List<DateTime> m_time = new List<DateTime>();
        private readonly List<double> m_obsData = new List<double>();
        private readonly List<double> m_simData = new List<double>();
        private readonly List<double> m_diffData = new List<double>();

        private double m_meanError;
        private double m_meanAbsoluteError;
        private double m_rootMeanSquareError;
        private double m_stdOfResiduals;
        private double m_coefficientOfDetermination;
        private double m_coefficientOfEfficiency;
        private double m_indexOfAgreement;

        #endregion variables

        #region ctor

        public TimeSeriesComparator(TimeSeries obs, TimeSeries sim)
        {
            m_obs = obs;
            m_sim = sim;
        }

        #endregion ctor

        #region methods

        /// <summary>
        /// The comparison period; both ends are included.
        /// </summary>
        public void SetTimeInterval(DateTime start, DateTime end)
        {
            m_startTime = start;
            m_endTime = end;
        }

        /// <summary>
        /// Takes each observed step in the period that holds a value, with the simulated value
        /// interpolated linearly at its time; steps the simulation does not cover, or where a
        /// simulated neighbour is a delete value, are skipped.
        /// </summary>
        public void Synchronize()
        {
            m_time.Clear();
            m_obsData.Clear();
            m_simData.Clear();
            m_diffData.Clear();
            m_stepsInPeriod = 0;
            // j only moves forward across the whole loop. Both time lists must therefore rise for
            // each observed step to find its simulated neighbours in a single pass.
            int j = 0;
            for (int i = 0; i < m_obs.time.Count; i++)
            {
                DateTime t = m_obs.time[i];
                if (t < m_startTime || t > m_endTime)
                    continue;
                m_stepsInPeriod++;
                // j becomes the first simulated step at or after t.
                while (j < m_sim.time.Count && m_sim.time[j] < t)
                    j++;
                // The j == Count test comes before m_sim.data[j], so the list is never read past
                // its end. A step is also dropped when the observed value is its delete value; j
                // has already advanced by then.
                if (m_obs.data[i] == m_obs.deleteValue || j == m_sim.time.Count || m_sim.data[j] == m_sim.deleteValue)
                    continue;
                double sim = m_sim.data[j];
                if (m_sim.time[j] > t)
                {
                    // t lies between simulated steps j - 1 and j; before the first one nothing covers it.
                    if (j == 0 || m_sim.data[j - 1] == m_sim.deleteValue)
                        continue;
                    double before = m_sim.data[j - 1];
                    // This is the fraction of the gap from step j - 1 to step j. For example,
                    // simulated 2.0 at 00:00 and 4.0 at 01:00 give, for an observation at 00:15,
                    // fraction 900 / 3600 = 0.25 and sim = 2.0 + 2.0 * 0.25 = 2.5.
                    double fraction = (t - m_sim.time[j - 1]).TotalSeconds / (m_sim.time[j] - m_sim.time[j - 1]).TotalSeconds;
                    sim = before + (sim - before) * fraction;
                }
                m_time.Add(t);
                m_obsData.Add(m_obs.data[i]);
                m_simData.Add(sim);
                m_diffData.Add(m_obs.data[i] - sim);
            }
            // An empty result throws here with the period in the message, so callers learn of it
            // here rather than from an Average on an empty list later.
            if (m_time.Count == 0)
                throw new InvalidOperationException(string.Format("No step of the observed series between {0} and {1} could be compared with the simulated series.", m_startTime, m_endTime));
        }

        public void ComputePerformanceIndices()
        {
            double obsMean = m_obsData.Average();
            double simMean = m_simData.Average();
            double sumSquaredDiff = m_diffData.Sum(d => d * d);
            double sumSquaredObsDev = m_obsData.Sum(o => (o - obsMean) * (o - obsMean));
            double sumSquaredSimDev = m_simData.Sum(s => (s - simMean) * (s - simMean));
            double sumProducts = m_obsData.Zip(m_simData, (o, s) => (o - obsMean) * (s - simMean)).Sum();
            // For obs [1, 3] and sim [1, 5]: differences [0, -2], obsMean 2, simMean 3,
            // sumSquaredDiff 4, sumSquaredObsDev 2, sumSquaredSimDev 8, sumProducts 4, and
            // sumPotential (1 + 1)² + (3 + 1)² = 20.
            double sumPotential = m_obsData.Zip(m_simData, (o, s) => Math.Pow(Math.Abs(s - obsMean) + Math.Abs(o - obsMean), 2)).Sum();

            // Continuing that example gives mean error -1, mean absolute error 1, root mean square
            // error sqrt(4 / 2) ≈ 1.41 and residual standard deviation 1.
            m_meanError = m_diffData.Average();
            m_meanAbsoluteError = m_diffData.Average(d => Math.Abs(d));
            m_rootMeanSquareError = Math.Sqrt(sumSquaredDiff / m_diffData.Count);
            m_stdOfResiduals = Std(m_diffData);
            // This is the squared correlation of observed and simulated values; the example gives
            // 16 / (2 * 8) = 1. A constant observed or simulated series makes both numerator and
            // denominator zero, giving NaN.
            m_coefficientOfDetermination = sumProducts * sumProducts / (sumSquaredObsDev * sumSquaredSimDev);
            // Squared errors are set against the observed spread; the example gives 1 - 4 / 2 =
            // -1. A constant observed series gives negative infinity, or NaN when every difference
            // is zero as well.
            m_coefficientOfEfficiency = 1 - sumSquaredDiff / sumSquaredObsDev;
            // The example gives 1 - 4 / 20 = 0.8. The denominator is zero only when every observed
            // and simulated value equals the observed mean, and then the result is NaN.
            m_indexOfAgreement = 1 - sumSquaredDiff / sumPotential;
        }

        /// <summary>
        /// Standard deviation divided by n.
        /// </summary>
        private static double Std(List<double> values)
        {
            double mean = values.Average();
            // For [1, 3]: the mean is 2, the squared deviations are 1 and 1, their average is 1
            // and the result is 1.
            return Math.Sqrt(values.Average(v => (v - mean) * (v - mean)));
        }

        /// <summary>
        /// Reports the counts from the last Synchronize. Skipped steps are those inside the period
        /// that got no aligned value.
        /// </summary>
        public string LogInfo()
        {
            return string.Format("Observation: {0}, item {1} ({2})\r\nSimulation: {3}, item {4} ({5})\r\n" +
                "Comparison period: {6:yyyy-MM-dd HH:mm:ss} - {7:yyyy-MM-dd HH:mm:ss}\r\n" +
                "Observed steps in period: {8}\r\nCompared steps: {9}\r\nSkipped steps: {10}\r\n",
                m_obs.fileName, m_obs.itemNumber, m_obs.itemName, m_sim.fileName, m_sim.itemNumber, m_sim.itemName,
                m_startTime, m_endTime, m_stepsInPeriod, m_time.Count, m_stepsInPeriod - m_time.Count);
        }

        #endregion methods

        #region getters

        public double GetMeanError() { return m_meanError; }
        public double GetMeanAbsoluteError() { return m_meanAbsoluteError; }
        public double GetRootMeanSquareError() { return m_rootMeanSquareError; }
        public double GetStandartDeviationOfResiduals() { return m_stdOfResiduals; }
        public double GetCoefficientOfDetermination() { return m_coefficientOfDetermination; }
        public double GetCoefficientOfEfficiency() { return m_coefficientOfEfficiency; }
        public double GetIndexOfAgreement() { return m_indexOfAgreement; }

        /// <summary>
        /// These are computed on each call from the aligned lists and throw while the lists are
        /// empty, as before any Synchronize.
        /// </summary>
        public double GetObsMin() { return m_obsData.Min(); }
        public double GetObsMax() { return m_obsData.Max(); }
        public double GetObsMean() { return m_obsData.Average(); }
        public double GetObsStd() { return Std(m_obsData); }
        public double GetSimMin() { return m_simData.Min(); }
        public double GetSimMax() { return m_simData.Max(); }
        public double GetSimMean() { return m_simData.Average(); }
        public double GetSimStd() { return Std(m_simData); }
        public double GetDiffMin() { return m_diffData.Min(); }
        public double GetDiffMax() { return m_diffData.Max(); }

        public string GetObsName() { return m_obs.itemName; }
        public string GetSimName() { return m_sim.itemName; }
        public string GetObsUnit() { return m_obs.itemUnit; }
        public string GetSimUnit() { return m_sim.itemUnit; }

        /// <summary>
        /// These return the internal lists themselves, so a caller's changes reach the comparator.
        /// The next Synchronize also clears these same lists in place.
        /// </summary>
        public List<double> GetSynchronizedObsData() { return m_obsData; }
        public List<double> GetSynchronizedSimData() { return m_simData; }
        public List<double> GetSynchronizedDiffData() { return m_diffData; }
        public List<DateTime> GetSynchronizedTime() { return m_time; }

        #endregion getters
    }
}
