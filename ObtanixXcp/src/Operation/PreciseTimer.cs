/*
 * Fires Elapsed once, after the interval measured by a stopwatch. Intervals below the 30 ms
 * resolution are spun out on the calling thread, and Elapsed is raised before Start returns.
 * Longer intervals arm a one-shot system timer that ends 30 ms early; its callback disposes the
 * timer and spins through the remainder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Timers;

namespace Obtanix.Xcp.Operation
{
	/// <summary>
	/// This class wraps a timer for creation of timeout timers. 
	/// The timer operates on the main system timer, but if
	/// the timeout is less then 30ms it will use a spinwait to 
	/// achieve higher precision
	/// </summary>
	public sealed class PreciseTimer : IDisposable
	{
		private readonly TimeSpan _systemTimerResolution = TimeSpan.FromMilliseconds(30);
		private readonly Stopwatch _stopWatch = new Stopwatch();
		private readonly TimeSpan _interval;
		private System.Timers.Timer _timer;


		private readonly ISynchronizeInvoke _synchronizingObject;
		public PreciseTimer(TimeSpan interval, Action<PreciseTimer> elapsedAction, ISynchronizeInvoke synchronizingObject)
		{
			_interval = interval;
			Elapsed += elapsedAction;
			_synchronizingObject = synchronizingObject;
		}

		public void Dispose()
		{
			Stop();
		}

		public event Action<PreciseTimer> Elapsed;

		public void Start()
		{
			if (IsRunning)
			{
				return;
			}

			// The stopwatch, not the system timer, decides the actual end, so it is restarted
			// before either path.
			_stopWatch.Restart();
			
			// On this path _timer is never set, so IsRunning stays false throughout.
			if (_interval < _systemTimerResolution)
			{ 
				RunOutRemainingTime(); 
				IndicateElapsed();
				return;
			}
			
			// For example, a 100 ms interval arms a 70 ms timer, and the last 30 ms are spun out.
			_timer = new System.Timers.Timer((_interval - _systemTimerResolution).TotalMilliseconds);
			_timer.Elapsed += TimerElapsed;
			_timer.AutoReset = false;
			// When set, the timer's Elapsed handler, and so the elapsed action, runs through the
			// synchronizing object.
			_timer.SynchronizingObject = _synchronizingObject; 
			_timer.Start();
		}

		private void RunOutRemainingTime()
		{
			while (_stopWatch.Elapsed < _interval)
			{
				Thread.SpinWait(1);	
			}
		}

		private void TimerElapsed(object sender, ElapsedEventArgs e)
		{
			// If Stop ran before this callback, _timer is already null and Elapsed is not raised.
			if (!IsRunning) 
			{
				return;
			}

			DisposeTimer();
			RunOutRemainingTime();
			IndicateElapsed();		
		}

		public void Stop()
		{
			if (!IsRunning)
			{
				return;
			}

			DisposeTimer();
		}

		public bool IsRunning
		{
			get { return _timer != null; }
		}

		private void IndicateElapsed()
		{
			if (Elapsed != null)
			{ 
				Elapsed(this);
			}
		}

		private void DisposeTimer()
		{
			_timer.Dispose();
			_timer = null;
		}
	}
}
