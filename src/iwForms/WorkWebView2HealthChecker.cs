/*
 * Watches a web view's navigation and dialog lifecycle and raises Unhealthy when an expected step
 * does not arrive within WaitInterval. OnNavigate, OnNavigating, OnNavigated and
 * OnReloadInputParameters each start a WatchSignal task for the next expected signal, and
 * SignalWatchingState records which one is awaited; the matching On... call sets that signal's
 * event. A timed-out watcher raises Unhealthy and marks IsUnhealthy, and a later dialog-loaded or
 * dialog-reset notification raises FalseAlarm. Dialog signals are watched only at level All, other
 * signals at any level but None. Counter tracks running watchers so Stop can release them all.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace iwForms
{
	public class WorkWebView2HealthChecker : IWorkWebView2HealthChecker, IDisposable
	{
		private enum EnumSignalWatchingState
		{
			Unknown,
			Navigating,
			Navigated,
			DialogReset,
			DialogLoaded
		}

		public class WatchCounter
		{
			/// <summary>
			/// Number of WatchSignal tasks not yet finished; changes go through the lock so calls
			/// from several threads are not lost.
			/// </summary>
			public int Count { get; private set; } = 0;

			private readonly object _lock = new object();

			public static WatchCounter operator ++(WatchCounter c) { c.Increase(); return c; }
			public static WatchCounter operator --(WatchCounter c) { c.Decrease(); return c; }

			public void Increase()
			{
				lock (_lock)
				{
					int count = Count + 1;

					Count = count;
				}
			}

			public void Decrease()
			{
				lock (_lock)
				{
					int count = Count - 1;

					Count = count;
				}
			}

			public bool Any()
			{
				lock (_lock)
				{
					return Count > 0;
				}
			}

		}

		public EBrowserHealthCheckingLevel Level { get; set; }
		public bool Activated { get => Level != EBrowserHealthCheckingLevel.None; }
		/// <summary>
		/// 10 seconds, in milliseconds, for each watch.
		/// </summary>
		private int WaitInterval { get; set; } = 10 * 1000; // seconds multiples

		private WatchCounter Counter { get; set; } = new WatchCounter();
		private EnumSignalWatchingState SignalWatchingState { get; set; }
		private DateTime LastNavigated { get; set; } = DateTime.MinValue;
		private bool IsUnhealthy { get; set; }

		// Signal Handles
		private AutoResetEvent _stopHandle;
		private AutoResetEvent _navigatingHandle;
		private AutoResetEvent _navigatedHandle;
		private AutoResetEvent _dialogResetHandle;
		private AutoResetEvent _dialogLoadedHandle;

		public event EventHandler<string> Unhealthy;
		public event EventHandler FalseAlarm;

		public WorkWebView2HealthChecker()
		{
			_stopHandle = new AutoResetEvent(false);
			_navigatingHandle = new AutoResetEvent(false);
			_navigatedHandle = new AutoResetEvent(false);
			_dialogResetHandle = new AutoResetEvent(false);
			_dialogLoadedHandle = new AutoResetEvent(false);
		}

		// this construction adapts the static method CreateInstance to IWorkWebView2HealthChecker delegate WorkWebView2HealthCheckerCreateInstanceDelegate
		public static IWorkWebView2HealthChecker CreateInstance() => new WorkWebView2HealthChecker();

		public void OnDialogLoadingComplete()
		{
			// Only level All watches dialog signals; an earlier timeout is now shown to be a false
			// alarm, so listeners are told and the flag is cleared.
			if (Level == EBrowserHealthCheckingLevel.All)
			{
				if (IsUnhealthy)
				{
					Log.Debug("disarm false alarm");

					FalseAlarm?.Invoke(this, EventArgs.Empty);

					IsUnhealthy = false;
				}

				Log.Debug("set dialog-loaded signal");

				_dialogLoadedHandle.Set();
			}
		}

		public void OnDialogResetComplete()
		{
			if (Level == EBrowserHealthCheckingLevel.All)
			{
				if (IsUnhealthy)
				{
					Log.Debug("disarm false alarm");

					FalseAlarm?.Invoke(this, EventArgs.Empty);

					IsUnhealthy = false;
				}

				Log.Debug("set dialog-reset signal");

				_dialogResetHandle.Set();
			}
		}

		public void OnNavigate()
		{
			if (Activated)
			{
				// Ends any watchers from the previous navigation before clearing the signals, so
				// stale Sets cannot satisfy the new watch.
				Stop();

				_navigatingHandle.Reset();
				_navigatedHandle.Reset();
				_dialogLoadedHandle.Reset();
				_dialogResetHandle.Reset();

				// MinValue makes OnReloadInputParameters treat the last navigation as long past.
				LastNavigated = DateTime.MinValue;
				IsUnhealthy = false;

				Log.Debug("watch navigating signal");

				SignalWatchingState = EnumSignalWatchingState.Navigating;

				WatchSignal(_navigatingHandle, "navigating", WaitInterval, "missing navigation starting event");
			}
		}

		private void WatchSignal(AutoResetEvent handle, string signalName, int interval, string reason)
		{
			// Counted before the task starts, so Stop sees the watcher even if it has not begun
			// waiting.
			Counter++;

			_ = Task.Run(() =>
			{
				try
				{
					WaitHandle[] handles = { handle, _stopHandle };

					Log.Debug($"wait for {signalName} or stop signal");

					// Returns 0 for the watched signal, 1 for stop, or WaitTimeout after the
					// interval.
					int handleIndex = WaitHandle.WaitAny(handles, interval);

					if (handleIndex == Array.IndexOf(handles, handle))
					{
						Log.Debug($"received {signalName} signal");
					}
					else if (handleIndex == Array.IndexOf(handles, _stopHandle))
					{
						Log.Debug("received stop signal");
					}
					else if (handleIndex == WaitHandle.WaitTimeout)
					{
						Log.Warn($"fire Unhealthy event, reason: {reason}");

						// Runs on a thread-pool thread, so handlers must not touch UI controls
						// directly.
						Unhealthy?.Invoke(this, reason);

						IsUnhealthy = true;
					}
				}
				finally
				{
					Counter--;
				}
			});
		}

		public void OnNavigating()
		{
			if (Activated)
			{
				// A second navigating call while the navigated watch is running is ignored, so
				// only one navigated watcher is started.
				if (SignalWatchingState == EnumSignalWatchingState.Navigated)
				{
					Log.Debug("ignored, reason: already in navigating state");

					return;
				}

				Log.Debug("set navigating signal");

				_navigatingHandle.Set();

				if (SignalWatchingState != EnumSignalWatchingState.Navigating)
				{
					Log.Warn($"navigating signal triggered while watching {SignalWatchingState} signal");
				}

				Log.Debug("watch navigated signal");

				SignalWatchingState = EnumSignalWatchingState.Navigated;

				WatchSignal(_navigatedHandle, "navigated", WaitInterval, "missing navigation complete event");
			}
		}

		public void OnNavigated()
		{
			if (Activated)
			{
				Log.Debug("set navigated signal");

				_navigatedHandle.Set();

				if (SignalWatchingState != EnumSignalWatchingState.Navigated)
				{
					Log.Warn($"navigated signal triggered while watching {SignalWatchingState} signal");
				}

				LastNavigated = DateTime.Now;

				if (Level == EBrowserHealthCheckingLevel.All)
				{
					Log.Debug("watch dialog-loaded signal");

					SignalWatchingState = EnumSignalWatchingState.DialogLoaded;

					WatchSignal(_dialogLoadedHandle, "dialog-loaded", WaitInterval, "missing dialog loading complete notification");
				}
			}
		}

		public void OnReloadInputParameters()
		{
			if (Level == EBrowserHealthCheckingLevel.All)
			{
				// Skipped within 500 ms of the last navigation, e.g. a reload 200 ms after
				// OnNavigated starts no dialog-reset watch.
				if ((DateTime.Now - LastNavigated).TotalMilliseconds > 500)
				{
					IsUnhealthy = false;

					Log.Debug("watch dialog-reset signal");

					_dialogResetHandle.Reset();

					SignalWatchingState = EnumSignalWatchingState.DialogReset;

					WatchSignal(_dialogResetHandle, "dialog-reset", WaitInterval, "missing dialog reset complete notification");
				}
			}
		}

		public void Stop()
		{
			if (Activated)
			{
				// An AutoResetEvent releases one waiter per Set, so Set is repeated every 100 ms
				// until no watcher remains, for at most 50 attempts, about 5 seconds.
				for (int i = 1; i < 51 && Counter.Any(); i++)
				{
					Log.Debug($"set stop signal, counter: {Counter.Count}, attempt #{i}");

					_stopHandle.Set();

					Thread.Sleep(100);
				}

				// Cleared so a leftover Set cannot end the next watch at once.
				_stopHandle.Reset();
			}
		}

		#region IDisposable Support
		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				// Stops the watchers before disposing the handles they wait on; each step swallows
				// its own exception so the rest still run.
				if (disposing)
				{
					try
					{
						Stop();
					}
					catch { }

					try
					{
						_stopHandle.Dispose();
					}
					catch { }

					try
					{
						_navigatingHandle.Dispose();
					}
					catch { }

					try
					{
						_navigatedHandle.Dispose();
					}
					catch { }

					try
					{
						_dialogLoadedHandle.Dispose();
					}
					catch { }

					try
					{
						_dialogResetHandle.Dispose();
					}
					catch { }

					_stopHandle = null;
					_navigatingHandle = null;
					_navigatedHandle = null;
					_dialogLoadedHandle = null;
					_dialogResetHandle = null;
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
