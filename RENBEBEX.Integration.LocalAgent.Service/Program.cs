using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;

using RENBEBEX.Integration.LocalAgent.Common;

namespace RENBEBEX.Integration.LocalAgent.Service
{
	/// <summary>
	/// Runs the local agent in a terminal: starts every configured processor, and stops them all when
	/// the user presses Ctrl+C.
	/// </summary>
	public static class Program
	{
		private const string SECTION_NAME = "RENBEBEX.Integration.LocalAgent.Service/serviceConfiguration";

		public static void Main()
		{
			var stopRequested = new ManualResetEvent(false);
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = true;
				stopRequested.Set();
			};

			IList<IMessageProcessor> processors = StartProcessors((ServiceConfiguration)ConfigurationManager.GetSection(SECTION_NAME));

			Console.WriteLine("Local agent started; press Ctrl+C to stop.");
			stopRequested.WaitOne();

			foreach (IMessageProcessor processor in processors)
				processor.Stop();
		}

		/// <summary>
		/// Creates each configured processor from its type name and starts it with the service's
		/// profile and test mode and the processor's own crosswalk file and settings.
		/// </summary>
		public static IList<IMessageProcessor> StartProcessors(ServiceConfiguration config)
		{
			var processors = new List<IMessageProcessor>();

			foreach (MessageProcessorConfigurationElement element in config.MessageProcessors)
			{
				var processor = (IMessageProcessor)Activator.CreateInstance(Type.GetType(element.Type, true));
				processor.Start(new ProcessorInitializationInfo(config.AuthenticationProfile, null, config.IsTestMode, element.CrosswalkFile, element.Settings));
				processors.Add(processor);
			}

			return processors;
		}
	}
}
