/*
 * Bit-flag values with a uint backing, meant to be combined by bitwise OR.
 */
using System;

namespace Mibelia
{
    [Flags]
    public enum EXECUTION_STATE : uint
    {
        ES_AWAYMODE_REQUIRED = 64u,
        ES_CONTINUOUS = 2147483648u,
        ES_DISPLAY_REQUIRED = 2u,
        ES_SYSTEM_REQUIRED = 1u
    }
}
