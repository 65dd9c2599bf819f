/*
 * Gives the current time with Stopwatch resolution by adding the time elapsed since the class was
 * first used to DateTime.Now captured at that moment, so later system clock changes are not
 * followed.
 */
using System;
using System.Diagnostics;

namespace Obtanix.DataAccess
{
    public static class PreciseClock
    {
        private static Stopwatch _stopwatch;
        private static DateTime _startTime;

        static PreciseClock()
        {
            _stopwatch = new Stopwatch();
            _startTime = DateTime.Now;
            _stopwatch.Start();
        }

        public static DateTime Now
        {
            get { return _startTime + _stopwatch.Elapsed; }
        }
    }
}
