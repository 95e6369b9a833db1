using System.IO;

namespace DHI.TimeSeriesComparator.Tests
{
    /// <summary>
    /// Small input files written into a temporary folder of this test run.
    /// </summary>
    internal static class TestFiles
    {
        public static readonly string Folder = Directory.CreateTempSubdirectory("tsc-tests").FullName;

        public static string Write(string name, params string[] lines)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }
    }
}
