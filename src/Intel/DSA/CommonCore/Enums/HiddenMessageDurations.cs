/*
 * Periods for hiding a message: a month, a week, or forever.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum HiddenMessageDurations
    {
        Month,
        Week,
        Forever,
    }
}
