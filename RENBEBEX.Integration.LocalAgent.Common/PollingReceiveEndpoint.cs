/*
 * Runs the subclass's ExecuteInternal on the thread pool every PollingRate, starting with one run
 * right away. Overlapping runs are skipped. Exceptions from a run are traced and raised through
 * ErrorOccured instead of escaping the pool thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public abstract class PollingReceiveEndpoint : IReceiveEndpoint
	{
		private AutoResetEvent m_event;
		private RegisteredWaitHandle m_handle;
		private bool m_processing;

		public event MessageReceievedHandler MessageReceived;
		public event ErrorEventHandler ErrorOccured;

		protected PollingReceiveEndpoint()
		{
			m_event = new AutoResetEvent(false);
			m_handle = null;
			m_processing = false;
		}

		public void Start()
		{
			// With executeOnlyOnce false, the callback fires each time PollingRate passes without
			// a signal and each time the event is set; the Set below gives the first run at once.
			m_handle = ThreadPool.RegisterWaitForSingleObject(m_event,
				new WaitOrTimerCallback(Execute), null, PollingRate, false);

			m_event.Set();
		}

		public void Stop()
		{
			// Stop before Start does nothing, since no wait is registered yet.
			if (m_handle != null)
				m_handle.Unregister(m_event);
		}

		protected IMessageResponse OnMessageReceived(Message message)
		{
			if (MessageReceived != null)
				return MessageReceived(message);

			return null;
		}

		protected void OnErrorOccured(ErrorEventArgs args)
		{
			if (ErrorOccured != null)
				ErrorOccured(this, args);
		}

		private void Execute(object state, bool timedOut)
		{
			// Skips a tick that starts while a run is still going, so runs never overlap. The flag is
			// read and set under one lock, so two ticks cannot both pass.
			lock(this)
			{
				if (m_processing)
				{
					if (LocalAgentTrace.TraceSwitch.TraceInfo)
						LocalAgentTrace.WriteLine("Execute called again while processing still ocurring, returning immediately.");
					return;
				}

				m_processing = true;
			}

			try
			{
				ExecuteInternal();
			}
			catch (Exception exception)
			{
				if (LocalAgentTrace.TraceSwitch.TraceError)
					LocalAgentTrace.WriteLine("Unhandled exception in ExecuteInternal.\r\nError was: {0}", exception.ToString());
				OnErrorOccured(new ErrorEventArgs(exception));
			}
			finally
			{
				lock(this)
				{
					// Cleared in finally so that a failed run does not block later ones.
					m_processing = false;
				}
			}
		}

		protected abstract TimeSpan PollingRate { get; }
		protected abstract void ExecuteInternal();
	}
}
