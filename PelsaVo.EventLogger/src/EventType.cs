/*
 * Event severities, including numbered debug levels, and two rules for splitting log files.
 */
namespace PelsaVo.EventLogger
{
    public enum EventType
    {
        Info = 0,

        Warning = 1,

        Error = 2,

        Other = -1,

        DebugLevel_0 = 100,

        DebugLevel_1 = 101,

        DebugLevel_2 = 102
    }

    public enum FileSplitingRule
    {
        BySize,
        ByDate
    }
}
