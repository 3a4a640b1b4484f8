/*
 * Names the recording stage of an error, numbered 1 through 3, so 0 matches no member.
 */
namespace IxneVia.Client.BL.Managers
{
    public enum RecordErrorTiming
    {
        beginning = 1,
        recording,
        stopping
    }
}
