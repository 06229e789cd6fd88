/*
 * Listens for TCP connections on all local interfaces on a background worker. Each accepted
 * connection goes to the subclass's WaitForMessages, one connection at a time. The subclass reads
 * messages from the stream and calls RespondToMessage, which raises MessageReceived and writes any
 * byte response back on the same stream. If the listener fails to start, the worker ends; failures
 * on a connection are reported through ErrorOccured, and the loop accepts the next client.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public abstract class TcpReceiveEndpoint : IReceiveEndpoint
	{
		private TcpListener m_listener;
		private BackgroundWorker m_receiver;

		public event MessageReceievedHandler MessageReceived;
		public event ErrorEventHandler ErrorOccured;

		protected abstract Message CreateMessage(string data);
		protected abstract void WaitForMessages(NetworkStream stream, TcpClient client);

		/// <summary>
		/// The port is a short, so only ports up to 32767 can be given.
		/// </summary>
		protected TcpReceiveEndpoint(short port)
		{
			m_listener = new TcpListener(IPAddress.Any, port);
			m_receiver = new BackgroundWorker();
			m_receiver.WorkerSupportsCancellation = true;
			m_receiver.DoWork += new DoWorkEventHandler(m_receiver_DoWork);
		}

		public void Start()
		{
			m_receiver.RunWorkerAsync();
		}

		public void Stop()
		{
			// Cancellation is checked only between connections, because AcceptTcpClient blocks, so
			// the worker leaves after the current or next connection is handled.
			m_receiver.CancelAsync();
		}

		protected IMessageResponse OnMessageReceived(Message message)
		{
			if (MessageReceived != null)
				return MessageReceived(message);

			return null;
		}

		protected void OnErrorOccured(Exception e)
		{
			if (ErrorOccured != null)
				ErrorOccured(this, new ErrorEventArgs(e));
		}

		protected virtual bool ShouldSendResponse { get { return true; } }

		private void m_receiver_DoWork(object sender, DoWorkEventArgs e)
		{
			if (LocalAgentTrace.TraceSwitch.TraceInfo)
				LocalAgentTrace.WriteLine("Starting TCP Listener on endpoint {0}", m_listener.LocalEndpoint.ToString());

			try
			{
				m_listener.Start();
			}
			catch (Exception exception)
			{
				// A port that is already in use ends the worker; the error is reported, not lost.
				OnErrorOccured(exception);
				return;
			}

			while (!m_receiver.CancellationPending)
			{
				try
				{
					using (var client = m_listener.AcceptTcpClient())
					{
						client.ReceiveBufferSize = 102400;

						using (var stream = client.GetStream())
						{
							// The stream and client are disposed once WaitForMessages returns, so
							// the subclass must not keep them.
							WaitForMessages(stream, client);

							stream.Close();
						}

						client.Close();
					}
				}
				catch (Exception exception)
				{
					OnErrorOccured(exception);
				}
			}

			if (LocalAgentTrace.TraceSwitch.TraceInfo)
				LocalAgentTrace.WriteLine("Stopping TCP Listener on endpoint {0}", m_listener.LocalEndpoint.ToString());

			m_listener.Stop();
		}

    protected void RespondToMessage(Message message, NetworkStream clientStream)
    {
        if (message != null)
        {
            // Only a MessageResponse with bytes is sent; a null or other response type leaves the
            // client with no reply.
            MessageResponse response = OnMessageReceived(message) as MessageResponse;
						if (ShouldSendResponse)
						{
							if (response != null && response.Response != null)
							{
								if (LocalAgentTrace.TraceSwitch.TraceInfo)
								{
									LocalAgentTrace.WriteLine("Sending response on TCP connection.");
									// The trace decodes the response as ASCII, so bytes outside
									// that range show as question marks in the log.
									LocalAgentTrace.WriteLine("Response to send: {0}", System.Text.Encoding.ASCII.GetString(response.Response));
								}
								try
								{
									clientStream.Write(response.Response, 0, response.Response.Length);
									clientStream.Flush();
								}
								catch (Exception e)
								{
									// Write failures are only traced, not raised through
									// ErrorOccured, so WaitForMessages carries on as if the reply
									// was sent.
									LocalAgentTrace.WriteLine("Sending of Response Failed.");
									LocalAgentTrace.WriteLine("Error Was: {0}", e.Message);
								}

							}
						}
						else if (LocalAgentTrace.TraceSwitch.TraceInfo)
								LocalAgentTrace.WriteLine("TcpReceiveEndpoint is not configured to send responses.");
        }
        else
        {
            if (LocalAgentTrace.TraceSwitch.TraceInfo)
                LocalAgentTrace.WriteLine("No Message was generated.");
        }
    }
}
}
