// STAND-IN: a small replacement for the remote inbound ADT SOAP web service that the agent's
// InboundADTBizTalkWebService client calls; the real server cannot be had here. It serves the one
// operation, InvokeEHSHL7ADTInbound (SOAP 1.1, namespace http://www.RENBEBEX.com/ADTHL7), on a
// loopback port given on the command line: it prints one line per call and answers with an HL7 ACK
// built from the received MSH segment.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace InboundWebService
{
	public static class Program
	{
		private static readonly XNamespace SERVICE_NS = "http://www.RENBEBEX.com/ADTHL7";
		private const string SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/";

		/// <summary>
		/// Usage: InboundWebService.exe PORT. Serves until the process is stopped.
		/// </summary>
		public static void Main(string[] args)
		{
			HttpListener listener = Listen(int.Parse(args[0]));
			Console.WriteLine("Inbound web service stand-in listening on {0}", listener.Prefixes.First());
			Serve(listener);
		}

		/// <summary>
		/// Starts listening on 127.0.0.1 at the given port.
		/// </summary>
		public static HttpListener Listen(int port)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			return listener;
		}

		/// <summary>
		/// Answers one request after another until the listener is stopped.
		/// </summary>
		public static void Serve(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (HttpListenerException)
				{
					return;
				}

				try
				{
					Answer(context.Request, context.Response);
				}
				catch (Exception e)
				{
					Console.WriteLine("Request failed: {0}", e.Message);
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			XElement call = XDocument.Load(request.InputStream).Descendants(SERVICE_NS + "InvokeEHSHL7ADTInbound").Single();
			string hl7 = Encoding.ASCII.GetString(Convert.FromBase64String((string)call.Element(SERVICE_NS + "hl7Message")));

			Console.WriteLine("InvokeEHSHL7ADTInbound SC_USERNAME={0} SC_ACCOUNTID={1} vendorId={2} accountId={3} interfaceType={4} MSH={5}",
				request.Headers["SC_USERNAME"], request.Headers["SC_ACCOUNTID"],
				(string)call.Element(SERVICE_NS + "vendorId"), (string)call.Element(SERVICE_NS + "accountId"),
				(string)call.Element(SERVICE_NS + "interfaceType"), hl7.Split('\r')[0]);

			response.ContentType = "text/xml; charset=utf-8";
			// Carriage returns are written as character references, so the segment separators of
			// the ACK survive the XML parser of the client.
			var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize };
			using (XmlWriter writer = XmlWriter.Create(response.OutputStream, settings))
			{
				new XElement(XName.Get("Envelope", SOAP_NS),
					new XElement(XName.Get("Body", SOAP_NS),
						new XElement(SERVICE_NS + "InvokeEHSHL7ADTInboundResponse",
							new XElement(SERVICE_NS + "InvokeEHSHL7ADTInboundResult", CreateAck(hl7))))).WriteTo(writer);
			}
		}

		/// <summary>
		/// An ACK with sender and receiver swapped and MSA|AA| with the control ID of the received
		/// MSH; MSA|AR when the message does not start with an MSH segment.
		/// </summary>
		private static string CreateAck(string hl7)
		{
			string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
			if (!hl7.StartsWith("MSH") || hl7.Length < 4)
				return string.Format("MSH|^~\\&|||||{0}||ACK||P|2.3\rMSA|AR||Not an HL7 message\r", timestamp);

			char separator = hl7[3];
			string[] msh = hl7.Split('\r')[0].Split(separator).Concat(Enumerable.Repeat(string.Empty, 12)).ToArray();
			return string.Format("MSH{0}{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{0}ACK{0}{7}{0}{8}{0}{9}\rMSA{0}AA{0}{7}\r",
				separator, msh[1], msh[4], msh[5], msh[2], msh[3], timestamp, msh[9], msh[10], msh[11]);
		}
	}
}
