/*
 * Result codes for hiding messages; NoError is 0 and failures run from 1 to 5.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum HideMessagesErrorCodes
    {
        NoError = 0,
        InvalidParameter,
        NoMatchingIdentifiers,
        UnsupportedDuration,
        HideError,
        SetFailed,
    }
}
