/*
 * Result codes for reading install history; NoError is 0 and failures count up from 1.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum GetInstallHistoryErrorCodes
    {
        NoError = 0,
        InvalidIndex,
        InvalidSize,
        IndexOutOfRange,
        GetFailed,
    }
}
