/*
 * Holds the settings of one time-series comparison and saves them to, and loads them from, a
 * sectioned settings file through the base class's Pfs helpers. WriteData emits the sections
 * Observation, Simulation, Combinations, TimeInterval, AdditionalSettings and Output in that
 * order, and ReadData reads the same sections back by name into the properties. ReadData rebuilds
 * the combination list from scratch on each call. CombData describes one pairing of an observation
 * item with a simulation item, and MyBindingData is a bindable list of those pairings. The two
 * TimeSeries lists act as a cache that TSCEngine searches before loading a series itself, and
 * every assignment to IsModified notifies listeners through NoticeFileChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DHI.SetupEditorEx.Data;
using TimeSeriesComparatorLib;

namespace DHI.TimeSeriesComparator.Data
{
    public class CompareData : DhiSePfsGlobalBase 
    {
        #region variables

        /// <summary>
        /// Backing field for IsModified; assigning it directly skips the NoticeFileChanged
        /// notification.
        /// </summary>
        private bool m_isModified;

        #endregion variables

        #region delegates

        /// <summary>
        /// Raised on every assignment to IsModified, whether the flag becomes true or false and
        /// even when its value does not change.
        /// </summary>
        public event EventHandler NoticeFileChanged;

        #endregion delegates

        public string ObsFileName { get; set; }
        
        /// <summary>
        /// Item number in the observation file that the first TSCEngine constructor loads together
        /// with ObsFileName.
        /// </summary>
        public int SelectedObsItem { get; set; }
         
        public string SimFileName { get; set; }
         
        public int SelectedSimItem { get; set; }

        /// <summary>
        /// Cache of observation series that TSCEngine's per-combination constructor searches for an
        /// entry with the same file name, ignoring case, and the same item number. Only the getter
        /// is public, so callers add to this list rather than replace it.
        /// </summary>
        public List<TimeSeries> ObsTimeseries { get; private set; }

        public List<TimeSeries> SimTimeSeries { get; private set; } 

        public DateTime CompStartTime { get; set; }

        public DateTime CompEndTime { get; set; }
       
        public bool UseUBG { get; set; }

        public string OutputTitle { get; set; }

        public string OutputPath { get; set; }
  
        /// <summary>
        /// The constructor does not set this, so it stays null until ReadData runs or a caller
        /// assigns it; WriteData checks for null before using it.
        /// </summary>
        public List<CombData> CombDataList { get; set; }

        public bool IsValid { get; set; }

        public bool IncludeOutput { get; set; }

        public bool IsModified
        {
            get { return m_isModified; }
            // The field is updated before the event is raised, so handlers that read IsModified
            // see the new value.
            set
            {
                m_isModified = value;
                if (NoticeFileChanged != null)
                    NoticeFileChanged(this, EventArgs.Empty);
            }
        }

        #region ctor

        public CompareData()
            : base()
        {
            base.TargetName = "TimeSeriesComparator";
            ObsFileName = string.Empty;
            SimFileName = string.Empty;
            
            OutputTitle = string.Empty; 
            OutputPath = string.Empty;
            // Going through the property raises NoticeFileChanged, but outside code has had no
            // chance to attach a handler while the constructor runs.
            IsModified = false;
            IsValid = false;
            ObsTimeseries = new List<TimeSeries>();
            SimTimeSeries = new List<TimeSeries>();
        }

        #endregion ctor

        #region Manipulate Data

        /// <summary>
        /// Each section is opened with PfsAddSection and closed with PfsEndSection, and the
        /// Combination_N sections are nested inside Combinations, so every add must be matched by
        /// an end in this order.
        /// </summary>
        protected override void WriteData(IntPtr pfsRoot)
        {
            base.WriteData(pfsRoot);
            //section for Obs file
            base.PfsAddSection(pfsRoot, "Observation");
            base.PfsWriteFilename(pfsRoot, "filename", this.ObsFileName);
            base.PfsWriteKeyword(pfsRoot, "itemnumber", this.SelectedObsItem);
            base.PfsEndSection(pfsRoot);
            base.PfsAddSection(pfsRoot, "Simulation");
            base.PfsWriteFilename(pfsRoot, "filename", this.SimFileName);
            base.PfsWriteKeyword(pfsRoot, "itemnumber", this.SelectedSimItem);
            base.PfsEndSection(pfsRoot);
            base.PfsAddSection(pfsRoot, "Combinations");
            // A null or empty list produces an empty Combinations section that has no count
            // keyword.
            if (this.CombDataList != null && this.CombDataList.Count > 0)
            {
                base.PfsWriteKeyword(pfsRoot, "count", this.CombDataList.Count);
                // Sections are numbered from 1, so the list element at j - 1 is written as
                // Combination_j; three pairings give Combination_1, Combination_2 and
                // Combination_3.
                for (int j = 1; j <= this.CombDataList.Count; j++ )
                {
                    base.PfsAddSection(pfsRoot, string.Format("Combination_{0}", j));
                    base.PfsWriteKeyword(pfsRoot, "ObsItem", this.CombDataList[j - 1].ObsItem);
                    base.PfsWriteKeyword(pfsRoot, "ObsItemNo", this.CombDataList[j - 1].ObsItemNo);
                    base.PfsWriteKeyword(pfsRoot, "SimItem", this.CombDataList[j - 1].SimItem);
                    base.PfsWriteKeyword(pfsRoot, "SimItemNo", this.CombDataList[j - 1].SimItemNo);
                    base.PfsWriteKeyword(pfsRoot, "IsUsed", this.CombDataList[j - 1].isUsed);
                    base.PfsEndSection(pfsRoot);
                }
            }
            base.PfsEndSection(pfsRoot);
            base.PfsAddSection(pfsRoot, "TimeInterval");
            base.PfsWriteKeyword(pfsRoot, "starttime", this.CompStartTime);
            base.PfsWriteKeyword(pfsRoot, "endtime", this.CompEndTime);
            base.PfsEndSection(pfsRoot);
            base.PfsAddSection(pfsRoot, "AdditionalSettings");
            base.PfsWriteKeyword(pfsRoot, "ubg", this.UseUBG);
            base.PfsEndSection(pfsRoot);
            base.PfsAddSection(pfsRoot, "Output");

            base.PfsWriteKeyword(pfsRoot, "GenerateOutput", this.IncludeOutput);

            base.PfsWriteKeyword(pfsRoot, "title", this.OutputTitle);
            base.PfsWriteFilename(pfsRoot, "filename", this.OutputPath);
            base.PfsEndSection(pfsRoot);
        }

        /// <summary>
        /// Reads the sections by the names WriteData uses. Each property's current value is passed
        /// as the last argument of its read call.
        /// </summary>
        protected override void ReadData(IntPtr pfsHandle)
        {
            base.ReadData(pfsHandle);
            //section for Obs file
            IntPtr pObsSection = base.PfsGetSection(pfsHandle, "Observation");
            this.ObsFileName    = base.PfsReadFilename(pObsSection, "filename", 1, 1, ObsFileName);
            this.SelectedObsItem = base.PfsReadParam(pObsSection, "itemnumber", 1, 1, SelectedObsItem);
            IntPtr pSimSection = base.PfsGetSection(pfsHandle, "Simulation");
            this.SimFileName = base.PfsReadFilename(pSimSection, "filename", 1, 1, SimFileName);
            this.SelectedSimItem = base.PfsReadParam(pSimSection, "itemnumber", 1, 1, SelectedSimItem);
            IntPtr pCombSect = base.PfsGetSection(pfsHandle, "Combinations");
            int count = base.PfsReadParam(pCombSect, "count", 1, 1, 0);
            // A new list replaces the old one, so pairings held before the read are dropped.
            this.CombDataList = new List<CombData>();
            for (int i = 1; i <= count; i++)
            {
                IntPtr pCombSingSect = base.PfsGetSection(pCombSect, string.Format("Combination_{0}", i));
                string simItem = base.PfsReadParam(pCombSingSect, "SimItem", 1, 1, string.Empty);
                string obsItem = base.PfsReadParam(pCombSingSect, "ObsItem", 1, 1, string.Empty);
                int simItemNo = base.PfsReadParam(pCombSingSect, "SimItemNo", 1, 1, 0);
                int obsItemNo = base.PfsReadParam(pCombSingSect, "ObsItemNo", 1, 1, 0);
                bool isUsed = base.PfsReadParam(pCombSingSect, "IsUsed", 1, 1, false);
                // The 1-based section number becomes the CombData Index, so Combination_2 yields
                // Index 2.
                this.CombDataList.Add(new CombData(obsItem, simItem, obsItemNo, simItemNo, i, isUsed));
            }
            IntPtr pTimeSect = base.PfsGetSection(pfsHandle, "TimeInterval");
            this.CompStartTime = base.PfsReadParam(pTimeSect, "starttime", 1, 1, CompStartTime);
            this.CompEndTime = base.PfsReadParam(pTimeSect, "endtime", 1, 1, CompEndTime);
            IntPtr pAddSection = base.PfsGetSection(pfsHandle, "AdditionalSettings");
            this.UseUBG = base.PfsReadParam(pAddSection, "ubg", 1, 1, UseUBG);
            IntPtr pOutputSect = base.PfsGetSection(pfsHandle, "Output");
            this.IncludeOutput = base.PfsReadParam(pOutputSect, "GenerateOutput", 1, 1, IncludeOutput);
            this.OutputPath = base.PfsReadFilename(pOutputSect, "filename", 1, 1, OutputPath);
            this.OutputTitle = base.PfsReadParam(pOutputSect, "title", 1, 1, OutputTitle);

        }

        #endregion Manipulate Data 
    }

    /// <summary>
    /// One pairing of an observation item with a simulation item, holding the name and item number
    /// of each and a flag saying whether the pairing is used. ViewResult starts empty and WriteData
    /// does not store it.
    /// </summary>
    public class CombData
    {
        public int Index { get; set; }
        public string ObsItem { get; set; }
        public string SimItem { get; set; }
        public int ObsItemNo { get; set; }
        public int SimItemNo { get; set; }
        public bool isUsed { get; set; } 
        public string ViewResult { get; set; }
       
        public CombData(string obs, string sim, int obsNo, int simNo, int idx, bool used)
        {
            ObsItem = obs;
            SimItem = sim;
            ObsItemNo = obsNo;
            SimItemNo = simNo;
            Index = idx;
            isUsed = used;
            ViewResult = string.Empty;
        }
    }

    /// <summary>
    /// Adds nothing to BindingList; it gives a list of CombData a named type that raises
    /// list-change notifications for data binding.
    /// </summary>
    public class MyBindingData : System.ComponentModel.BindingList<CombData>
    {
        public MyBindingData()
            : base() { }
    }
}
