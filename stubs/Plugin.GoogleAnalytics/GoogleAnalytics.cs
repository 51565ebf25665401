// Stand-in for Plugin.GoogleAnalytics (package Plugin.GoogleAnalytics): an analytics service
// that sends nothing anywhere.
namespace Plugin.GoogleAnalytics
{
    public class GoogleAnalytics
    {
        public static GoogleAnalytics Current { get; } = new GoogleAnalytics();

        public Tracker Tracker { get; } = new Tracker();
    }

    public class Tracker
    {
        public void SendView(string screenName)
        {
        }

        public void SendException(string description, bool isFatal)
        {
        }
    }
}
