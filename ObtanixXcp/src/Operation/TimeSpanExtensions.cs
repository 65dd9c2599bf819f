/*
 * Scales a TimeSpan through its total seconds, for example 2 s × 1.5 = 3 s.
 */
using System;

namespace Obtanix.Xcp.Operation {
	internal static class TimeSpanExtensions {
		public static TimeSpan MultiplyBy(this TimeSpan time, double multiplier) {
			return TimeSpan.FromSeconds(time.TotalSeconds * multiplier);
		}
	}
}
