/*
 * Periods for hiding an update: a month, a week, or forever.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum HiddenUpdateDurations
    {
        Month,
        Week,
        Forever,
    }
}
