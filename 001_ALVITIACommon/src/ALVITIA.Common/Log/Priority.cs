/*
 * Output-target bit flags: Medium is Console|File (0x01|0x02=0x03), and High adds EventLog (0x07).
 */
using System;

namespace ALVITIA.Common.Log
{
    [Flags]
    public enum Priority
    {
        Console = 0x01,
        File = 0x02,
        Medium = 0x03,
        EventLog = 0x04,
        High = 0x07
    }

}
