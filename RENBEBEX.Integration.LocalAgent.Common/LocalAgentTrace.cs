/*
 * Static tracing helpers. WriteLine prefixes each line with the local time, and TraceMessage
 * serializes an object to XML and logs it with the message ID. Calls to either are compiled away
 * at call sites built without TRACE, and each catches its own exceptions, writing a trace line
 * instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public sealed class LocalAgentTrace
	{
		/// <summary>
		/// Each access builds a new switch from the configured LocalAgentTrace setting.
		/// </summary>
		public static TraceSwitch TraceSwitch { get { return new TraceSwitch("LocalAgentTrace", "Local Agent Trace Switch"); } }

		[Conditional("TRACE")]
		public static void WriteLine(string format, params object[] args)
		{
			try
			{
				var prefix = string.Format("[{0}] ", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"));
				// With no arguments the text is written as is, so braces in it are not parsed as
				// placeholders.
				if (args == null || args.Length == 0)
					Trace.WriteLine(prefix + format);
				else
					Trace.WriteLine(prefix + string.Format(format, args));
			}
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("Trace failed. Error was {0}", e.ToString()));
			}
		}

		[Conditional("TRACE")]
		public static void TraceMessage(object msg, string xmlNamespace, Message message)
		{
			try
			{
				if (msg == null)
					return;

				var serializer = !string.IsNullOrEmpty(xmlNamespace)
					? new XmlSerializer(msg.GetType(), xmlNamespace)
					: new XmlSerializer(msg.GetType());

				using (var ms = new MemoryStream())
				{
					serializer.Serialize(ms, msg);
					ms.Position = 0;
					using (var reader = new StreamReader(ms))
					{
						var serialized = reader.ReadToEnd();
						// Here {2} is the message ID, {0} the type name and {1} the XML; a null
						// message throws at this point and is logged by the catch below.
						WriteLine("Message ID: {2}.  Logged {0} message:\r\n{1}", msg.GetType().Name, serialized, message.ID.ToString());
						reader.Close();
					}
					ms.Close();
				}
			}
			catch (Exception e)
			{
				WriteLine("Error in TraceMessage.  Error was {0}", e.ToString());
			}
		}
	}

}
