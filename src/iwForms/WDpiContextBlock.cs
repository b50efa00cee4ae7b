/*
 * Switches the calling thread's DPI awareness context on construction and restores the earlier one
 * on the first Dispose, for use in a using block on one thread.
 */
using System;

namespace iwForms
{
	public class WDpiContextBlock : IDisposable
	{
		private bool disposed = false;

		private NativeMethods.DPI_AWARENESS_CONTEXT ResetContext { get; set; }

		internal WDpiContextBlock(NativeMethods.DPI_AWARENESS_CONTEXT contextSwitchTo)
		{
			// Keeps the context in force before the switch, as returned by the call.
			ResetContext = (NativeMethods.DPI_AWARENESS_CONTEXT)StaticMethods.SetThreadDpiAwarenessContext((IntPtr)contextSwitchTo);
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed && disposing)
			{
				StaticMethods.SetThreadDpiAwarenessContext((IntPtr)ResetContext);
			}

			this.disposed = true;
		}
	}
}
