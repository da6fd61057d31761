/*
 * States in the Log namespace; Unknown is zero, so default values read as Unknown.
 */
using System;
using ALVITIA.Common.Caption;

namespace ALVITIA.Common.Log
{
    public enum PInfoState
    {
        Unknown,
        PassBegin,
        PassEnd,
        StartNewPass,
        CardConvert,
        Exception,
    }
}
