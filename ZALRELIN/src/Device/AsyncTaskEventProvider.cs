/*
 * Receives events from a COM object through a connection point and re-raises them as .NET events.
 * The constructor asks the container for the connection point of IAsyncTaskHandlers, then
 * registers itself with Advise and keeps the returned cookie. Each IAsyncTaskHandlers callback is
 * forwarded unchanged, with the same sender and args, to the matching public event. Dispose, or
 * the finalizer, unregisters with that cookie and releases the connection point, under a lock on
 * this.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ZALRELIN.Device
{
	internal class AsyncTaskEventProvider : IAsyncTaskEvents, IAsyncTaskHandlers, IDisposable
	{
		private int cookie;
		private IConnectionPoint connectionPoint;
		private IConnectionPointContainer connectionPointContainer;

		public AsyncTaskEventProvider(IConnectionPointContainer container)
		{
			connectionPointContainer = container;
			// The interface's Guid serves as the IID that identifies which connection point to
			// look up.
			Guid iid = typeof(IAsyncTaskHandlers).GUID;
			connectionPointContainer.FindConnectionPoint(ref iid, out connectionPoint);
			// The cookie is the only handle Unadvise accepts, so it is kept for Dispose.
			connectionPoint.Advise(this, out cookie);
		}

		/// <summary>
		/// Unregisters even when Dispose is never called.
		/// </summary>
		~AsyncTaskEventProvider()
		{
			Dispose(false);
		}

		#region IDisposable 成员

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Locking on this serializes Dispose with the finalizer. Setting connectionPoint to
			// null makes later calls do nothing.
			System.Threading.Monitor.Enter(this);
			try
			{
				if (this.connectionPoint != null)
				{
					this.connectionPoint.Unadvise(cookie);
					Marshal.ReleaseComObject(connectionPoint);
					connectionPoint = null;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}


		#endregion

		#region IAsyncTaskHandlers 成员

		/// <summary>
		/// The explicit implementation keeps the COM callbacks off the public surface; each one
		/// only forwards to its On method.
		/// </summary>
		void IAsyncTaskHandlers.AsyncProgressChanged(object sender, IProgressChangedEventArgs e)
		{
			OnAsyncProgressChanged(sender, e);
		}

		void IAsyncTaskHandlers.AsyncCompleted(object sender, IAsyncTaskCompletedEventArgs e)
		{
			OnAsyncCompleted(sender, e);
		}

		void IAsyncTaskHandlers.StateChanged(object sender, EventArgs e)
		{
			OnStateChanged(sender, e);
		}

		void IAsyncTaskHandlers.Canceling(object sender, EventArgs e)
		{
			OnCanceling(sender, e);
		}

		void IAsyncTaskHandlers.StepChanged(object sender, IAsyncTaskStepEventArgs e)
		{
			OnStepChanged(sender, e);
		}
		#endregion


		#region Events
		public event IProgressChangedEventHandler AsyncProgressChanged;

		public event IAsyncTaskCompletedEventHandler AsyncCompleted;

		public event EventHandler Canceling;

		public event EventHandler StateChanged;

		public event IAsyncTaskStepEventHandler StepChanged;

		/// <summary>
		/// Each On method raises its event only if it has subscribers; a callback with no
		/// subscriber is dropped.
		/// </summary>
		protected void OnAsyncProgressChanged(object sender, IProgressChangedEventArgs e)
		{
			if (AsyncProgressChanged != null)
			{
				AsyncProgressChanged(sender, e);
			}
		}

		protected void OnAsyncCompleted(object sender, IAsyncTaskCompletedEventArgs e)
		{
			if (AsyncCompleted != null)
			{
				AsyncCompleted(sender, e);
			}
		}

		protected void OnStateChanged(object sender, EventArgs e)
		{
			if (StateChanged != null)
			{
				StateChanged(sender, e);
			}
		}

		protected void OnCanceling(object sender, EventArgs e)
		{
			if (Canceling != null)
			{
				Canceling(sender, e);
			}
		}

		protected void OnStepChanged(object sender, IAsyncTaskStepEventArgs e)
		{
			if (StepChanged != null)
			{
				StepChanged(sender, e);
			}
		}
		#endregion
	}
}
