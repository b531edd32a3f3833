// Stands in for Android's main thread (android.os.Looper and Handler): one thread runs the queued
// actions, the timers and the animation frames of Xamarin.Forms' Ticker, and is the
// SynchronizationContext that async code returns to.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public class Looper : SynchronizationContext
	{
		class Timer { public DateTime Due; public TimeSpan Interval; public Func<bool> Callback; }

		readonly Queue<Action> _queue = new Queue<Action>();
		readonly List<Timer> _timers = new List<Timer>();
		DateTime _nextFrame;

		/// <summary>The process's main looper; the launcher prepares it before the activity starts.</summary>
		public static Looper Main { get; private set; }

		public Thread Thread { get; private set; }
		public bool HasQuit { get; private set; }
		public int ExitCode { get; private set; }
		/// <summary>When an action, timer or frame last ran.</summary>
		public DateTime LastActivity { get; private set; } = DateTime.UtcNow;
		/// <summary>Exceptions that escaped an action (on Android they would end the app).</summary>
		public List<Exception> Crashes { get; } = new List<Exception>();
		public event Action<Exception> Crashed;
		/// <summary>Raised before each step of the loop (the platform brings the screen up to date).</summary>
		public event Action Stepping;
		/// <summary>Set while Xamarin.Forms' ticker wants frames; each frame calls it.</summary>
		internal Action Frames { get; set; }

		public static Looper Prepare()
		{
			Main = new Looper();
			Main.Attach();
			return Main;
		}

		void Attach()
		{
			Thread = Thread.CurrentThread;
			SetSynchronizationContext(this);
		}

		public bool IsMainThread => Thread.CurrentThread == Thread;

		public override SynchronizationContext CreateCopy() => this;

		int _operations;
		/// <summary>Async void methods begun on this thread that have not ended (awaiting the network, say).</summary>
		public int PendingOperations => _operations;
		public override void OperationStarted() => Interlocked.Increment(ref _operations);
		public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

		public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (IsMainThread)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				Enqueue(() => { try { d(state); } finally { done.Set(); } });
				done.Wait();
			}
		}

		public void Enqueue(Action action)
		{
			lock (_queue)
			{
				_queue.Enqueue(action);
				Monitor.PulseAll(_queue);
			}
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			lock (_queue)
				_timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
		}

		public void Quit(int code)
		{
			ExitCode = code;
			HasQuit = true;
			lock (_queue)
				Monitor.PulseAll(_queue);
		}

		/// <summary>True when nothing is queued, no frame is wanted and nothing ran for the given time.</summary>
		public bool IsQuiet(TimeSpan time)
		{
			lock (_queue)
				return _queue.Count == 0 && Frames == null && DateTime.UtcNow - LastActivity >= time;
		}

		/// <summary>
		/// Runs the loop on the calling thread until Quit, until <paramref name="until"/> holds (checked
		/// between steps) or until the timeout passes. Returns whether the condition held.
		/// </summary>
		public bool Loop(Func<bool> until = null, TimeSpan? timeout = null)
		{
			Attach();
			var end = timeout.HasValue ? DateTime.UtcNow + timeout.Value : DateTime.MaxValue;
			while (!HasQuit)
			{
				Stepping?.Invoke();
				if (until != null && until())
					return true;
				var now = DateTime.UtcNow;
				if (now >= end)
					return false;
				Action next = null;
				lock (_queue)
				{
					if (_queue.Count > 0)
						next = _queue.Dequeue();
					else
					{
						var timer = _timers.Find(t => t.Due <= now);
						if (timer != null)
						{
							_timers.Remove(timer);
							next = () => { if (timer.Callback()) StartTimer(timer.Interval, timer.Callback); };
						}
						else if (Frames != null && now >= _nextFrame)
						{
							_nextFrame = now.AddMilliseconds(16);
							next = Frames;
						}
						else
							Monitor.Wait(_queue, 15);
					}
				}
				if (next == null)
					continue;
				LastActivity = DateTime.UtcNow;
				try
				{
					next();
				}
				catch (Exception e)
				{
					Crashes.Add(e);
					Crashed?.Invoke(e);
				}
				LastActivity = DateTime.UtcNow;
			}
			return until != null && until();
		}
	}
}
