/*
 * Help topic numbers for the settings, comparison results and log pages.
 */
namespace DHI.TimeSeriesComparator.Data
{
    public enum EnumHelpTopicID
    {
        IDD_SETTINGS = 600,
        IDD_COMPARISON_RESULTS = 601,
        IDD_LOG = 602
    }
}
