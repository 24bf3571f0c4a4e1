// Stand-in for Apple's CoreAnimation framework (CAAnimation.CurrentMediaTime), for building and running the
// Mac Catalyst code on Linux.
using System.Diagnostics;

namespace CoreAnimation
{
    public class CAAnimation
    {
        /// <summary>Seconds of a monotonic clock (like mach_absolute_time on the Mac).</summary>
        public static double CurrentMediaTime() => Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
    }
}
