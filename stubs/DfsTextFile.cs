// Stand-in for the dfs file library (namespaces DHI.Generic.MikeZero, DHI.Generic.MikeZero.DFS and
// DHI.Generic.MikeZero.DFS.Converters), which can't be had here. It holds only the members that
// DfsFileInfo calls, and reads a plain text layout of its own instead of the binary dfs format:
//   title: Station A observed
//   axis: CalendarNonEquidistant               (a TimeAxisType name)
//   unit: eumUhour                             (relative axes only; default eumUsec)
//   item: Water Level; m; Water Level; Float   (name; unit; description; Float or Double)
//   2000-01-01 00:00:00; 1.25; 10.5            (time; one value per item)
// Calendar axes give each time as yyyy-MM-dd HH:mm:ss, relative axes as a number in the axis unit;
// a missing value is written as the item type's delete value. Numbers use the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DHI.Generic.MikeZero
{
    public enum eumUnit { eumUsec, eumUminute, eumUhour, eumUday }

    public enum eumItem
    {
        /// <summary>The time item, whose allowed units DfsFileInfo asks for.</summary>
        eumITime = 100212
    }

    public class ItemQuantity
    {
        public string UnitAbbreviation { get; internal set; }
        public string ItemDescription { get; internal set; }
    }

    public static class EUMWrapper
    {
        private static readonly Dictionary<eumUnit, double> SecondsPerUnit = new Dictionary<eumUnit, double>
        {
            { eumUnit.eumUsec, 1 }, { eumUnit.eumUminute, 60 }, { eumUnit.eumUhour, 3600 }, { eumUnit.eumUday, 86400 }
        };

        public static eumUnit[] GetItemAllowedUnits(eumItem item)
        {
            return item == eumItem.eumITime ? SecondsPerUnit.Keys.ToArray() : new eumUnit[0];
        }

        public static bool eumConvertUnit(int fromUnit, double value, int toUnit, out double result)
        {
            result = value * SecondsPerUnit[(eumUnit)fromUnit] / SecondsPerUnit[(eumUnit)toUnit];
            return true;
        }
    }
}

namespace DHI.Generic.MikeZero.DFS.Converters
{
    /// <summary>
    /// Converts a file's times to UTC; the files of this layout carry no time zone, so it changes nothing.
    /// </summary>
    public class DfsConvertToUbg { }
}

namespace DHI.Generic.MikeZero.DFS
{
    public enum TimeAxisType { CalendarEquidistant, CalendarNonEquidistant, TimeEquidistant, TimeNonEquidistant }

    public enum DfsSimpleType { Float, Double }

    public interface IDfsParameters
    {
        IList<object> Converters { get; }
    }

    public interface IDfsFile
    {
        IDfsFileInfo FileInfo { get; }
        IList<IDfsDynamicItemInfo> ItemInfo { get; }
        IDfsItemData ReadItemTimeStep(int itemNumber, int timestepIndex);
        void Close();
    }

    public interface IDfsFileInfo
    {
        IDfsTemporalAxis TimeAxis { get; }
        string FileTitle { get; }
        float DeleteValueFloat { get; }
        double DeleteValueDouble { get; }
    }

    public interface IDfsTemporalAxis
    {
        TimeAxisType TimeAxisType { get; }
        int NumberOfTimeSteps { get; }
        eumUnit TimeUnit { get; }
        DateTime[] GetDateTimes();
        double TimeStepInSeconds();
    }

    public interface IDfsEqCalendarAxis : IDfsTemporalAxis
    {
        DateTime StartDateTime { get; }
    }

    public interface IDfsNonEqCalendarAxis : IDfsTemporalAxis
    {
        DateTime StartDateTime { get; }
    }

    public interface IDfsSimpleDynamicItemInfo
    {
        string Name { get; }
        ItemQuantity Quantity { get; }
        DfsSimpleType DataType { get; }
    }

    public interface IDfsDynamicItemInfo : IDfsSimpleDynamicItemInfo { }

    public interface IDfsItemData
    {
        Array Data { get; }
        double Time { get; }
        double TimeInSeconds(IDfsTemporalAxis axis);
    }

    public static class DfsFileFactory
    {
        public static IDfsParameters CreateDefaultParameters()
        {
            return new TextDfsParameters();
        }

        /// <summary>
        /// Reads the whole file; throws when it is missing or not in the text layout.
        /// </summary>
        public static IDfsFile DfsGenericOpen(string fileName, IDfsParameters parameters)
        {
            return new TextDfsFile(fileName);
        }
    }

    internal class TextDfsParameters : IDfsParameters
    {
        public IList<object> Converters { get; } = new List<object>();
    }

    internal class TextDfsFile : IDfsFile, IDfsFileInfo
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly TextTemporalAxis m_axis;
        private readonly List<double[]> m_values = new List<double[]>();

        public IDfsFileInfo FileInfo { get { return this; } }
        public IList<IDfsDynamicItemInfo> ItemInfo { get; } = new List<IDfsDynamicItemInfo>();
        public IDfsTemporalAxis TimeAxis { get { return m_axis; } }
        public string FileTitle { get; private set; } = string.Empty;
        public float DeleteValueFloat { get { return -1e-35f; } }
        public double DeleteValueDouble { get { return -1e-255; } }

        public TextDfsFile(string fileName)
        {
            foreach (string line in File.ReadLines(fileName).Where(l => l.Trim().Length > 0))
            {
                if (line.StartsWith("title:"))
                    FileTitle = line.Substring(6).Trim();
                else if (line.StartsWith("axis:"))
                    m_axis = NewAxis(Enum.Parse<TimeAxisType>(line.Substring(5).Trim()));
                else if (line.StartsWith("unit:"))
                    m_axis.TimeUnit = Enum.Parse<eumUnit>(line.Substring(5).Trim());
                else if (line.StartsWith("item:"))
                {
                    string[] f = Fields(line.Substring(5));
                    ItemInfo.Add(new TextItemInfo
                    {
                        Name = f[0],
                        Quantity = new ItemQuantity { UnitAbbreviation = f[1], ItemDescription = f[2] },
                        DataType = Enum.Parse<DfsSimpleType>(f[3])
                    });
                }
                else
                    ReadStep(fileName, Fields(line));
            }
            if (m_axis == null)
                throw new InvalidDataException(fileName + " has no axis line");
        }

        private static string[] Fields(string text)
        {
            return text.Split(';').Select(f => f.Trim()).ToArray();
        }

        private static TextTemporalAxis NewAxis(TimeAxisType type)
        {
            TextTemporalAxis axis = type == TimeAxisType.CalendarEquidistant ? new EqCalendarAxis()
                : type == TimeAxisType.CalendarNonEquidistant ? new NonEqCalendarAxis() : new TextTemporalAxis();
            axis.TimeAxisType = type;
            return axis;
        }

        private void ReadStep(string fileName, string[] f)
        {
            if (m_axis == null || f.Length != ItemInfo.Count + 1)
                throw new InvalidDataException(fileName + " is not in the text dfs layout: " + string.Join("; ", f));
            double time;
            if (m_axis is IDfsEqCalendarAxis || m_axis is IDfsNonEqCalendarAxis)
            {
                // Calendar times are kept as seconds from the first step.
                DateTime dt = DateTime.ParseExact(f[0], DateFormat, CultureInfo.InvariantCulture);
                if (m_axis.Times.Count == 0)
                    m_axis.StartDateTime = dt;
                time = (dt - m_axis.StartDateTime).TotalSeconds;
            }
            else
                time = double.Parse(f[0], CultureInfo.InvariantCulture);
            m_axis.Times.Add(time);
            m_values.Add(f.Skip(1).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray());
        }

        public IDfsItemData ReadItemTimeStep(int itemNumber, int timestepIndex)
        {
            double value = m_values[timestepIndex][itemNumber - 1];
            Array data = ItemInfo[itemNumber - 1].DataType == DfsSimpleType.Float
                ? new[] { (float)value } : (Array)new[] { value };
            return new TextItemData { Data = data, Time = m_axis.Times[timestepIndex] };
        }

        /// <summary>
        /// The whole file was read on opening, so no handle is left to release.
        /// </summary>
        public void Close() { }
    }

    internal class TextTemporalAxis : IDfsTemporalAxis
    {
        /// <summary>Each step's time in TimeUnit, which is seconds on a calendar axis.</summary>
        public List<double> Times { get; } = new List<double>();
        public TimeAxisType TimeAxisType { get; set; }
        public eumUnit TimeUnit { get; set; } = eumUnit.eumUsec;
        public DateTime StartDateTime { get; set; }
        public int NumberOfTimeSteps { get { return Times.Count; } }

        public DateTime[] GetDateTimes()
        {
            return Times.Select(t => StartDateTime.AddSeconds(InSeconds(this, t))).ToArray();
        }

        public double TimeStepInSeconds()
        {
            return Times.Count < 2 ? 0 : InSeconds(this, Times[1] - Times[0]);
        }

        public static double InSeconds(IDfsTemporalAxis axis, double time)
        {
            double seconds;
            EUMWrapper.eumConvertUnit((int)axis.TimeUnit, time, (int)eumUnit.eumUsec, out seconds);
            return seconds;
        }
    }

    internal class EqCalendarAxis : TextTemporalAxis, IDfsEqCalendarAxis { }

    internal class NonEqCalendarAxis : TextTemporalAxis, IDfsNonEqCalendarAxis { }

    internal class TextItemInfo : IDfsDynamicItemInfo
    {
        public string Name { get; set; }
        public ItemQuantity Quantity { get; set; }
        public DfsSimpleType DataType { get; set; }
    }

    internal class TextItemData : IDfsItemData
    {
        public Array Data { get; set; }
        public double Time { get; set; }

        public double TimeInSeconds(IDfsTemporalAxis axis)
        {
            return TextTemporalAxis.InSeconds(axis, Time);
        }
    }
}
