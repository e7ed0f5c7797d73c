/*
 * Tracks a scan's progress; an unset value is 0, NotStarted.
 */
namespace Renmeza.Torridon.Devices
{
    public enum ScanStautus
    {
        NotStarted = 0,

        Running = 1,

        Complete = 2,

        Cancelled = 3
    }

}
