/*
 * Holds category label strings for grouping analytics events; the value callers receive is the
 * literal text, not the field name.
 */
namespace Common
{
    public sealed class EventCategory
    {
        public const string LauncheEvents = "Launche events";

        public const string iTunesRelatedEvents = "iTunes releted events";

        public const string DeviceHandlingEvents = "Devices handling events";

        public const string CommercialEvents = "Commecrcial Events";
    }
}
