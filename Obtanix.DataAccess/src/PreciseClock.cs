/*
 * Reports DateTime.Now, read once at class initialization, plus Stopwatch elapsed time, so later
 * changes to the system clock are not seen.
 */
using System;
using System.Diagnostics;

namespace Obtanix.DataAccess
{
	public static class PreciseClock
	{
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

		private static Stopwatch _stopwatch;
		private static DateTime _startTime;
	}
}
