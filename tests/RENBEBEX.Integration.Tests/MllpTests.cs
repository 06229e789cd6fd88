/*
 * Checks MLLP framing with streams that hand out chosen chunks, and the passthrough processor's
 * answers over TCP on ports of its own. A message runs from the start byte 0x0B to 0x1C. The
 * reader must join a message split over reads, even inside a multibyte character. The processor
 * picks its response from its settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RENBEBEX.Integration.HL7.Communications;
using RENBEBEX.Integration.HL7.Core;
using RENBEBEX.Integration.HL7.PassthroughAdapter;
using Xunit;

namespace RENBEBEX.Integration.Tests
{
	public class MllpTests
	{
		[Fact]
		public void ReaderFindsTwoMessagesInOneReadAndOthersSplitOverTwoReadsEvenInsideACharacter()
		{
			var messages = new List<string>();
			// The last message splits the two UTF-8 bytes of "\u00DC" between two reads.
			var reader = new MLLPStreamReader(new ChunkStream("\u000BA1\u001C\r\u000BA2\u001C\r\u000BB", "1\u001C\r\u000BM\u00C3", "\u009C\u001C\r"), TimeSpan.FromSeconds(1));
			reader.MessageAvailable += delegate(string message, Stream stream) { messages.Add(message); return null; };

			reader.MonitorStream();

			// MessageAvailable gets each message with its 0x1C end byte but without the 0x0B start
			// byte, and MonitorStream returns once the stream ends.
			Assert.Equal(new[] { "A1\u001C", "A2\u001C", "B1\u001C", "M\u00DC\u001C" }, messages);
		}

		[Fact]
		public void ReadReturnsOneMessageFromAnyStreamAndFailsWhenTheStreamEndsFirst()
		{
			// An end byte before the message, in a longer read than the next, and a character split
			// between the two last reads.
			var reader = new MLLPStreamReader(new ChunkStream("ACK|12345\u001C\r", "\u000BMSH|M\u00C3", "\u009C\u001C\r"), TimeSpan.FromSeconds(1));
			// Bytes before the first start byte are skipped, and Read returns the message without
			// its framing.
			Assert.Equal("MSH|M\u00DC", reader.Read());

			// The read runs on a task that is waited on for five seconds, so a reader that hangs
			// fails the test instead of blocking it. The stream ends before 0x1C, and the
			// MLLPReadException comes wrapped in an AggregateException.
			Task<string> unfinished = Task.Run(() => new MLLPStreamReader(new ChunkStream("\u000BMSH|M"), TimeSpan.FromSeconds(1)).Read());
			Assert.IsType<MLLPReadException>(Assert.Throws<AggregateException>(() => unfinished.Wait(5000)).InnerException);

			// A zero timeout blocks until the message is there.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Port 0 made the system pick a free port, which is read back from LocalEndpoint.
			using (var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
			using (TcpClient server = listener.AcceptTcpClient())
			{
				byte[] framed = Encoding.ASCII.GetBytes(AgentFixture.Frame("MSH|Z"));
				client.GetStream().Write(framed, 0, framed.Length);
				Assert.Equal("MSH|Z", new MLLPStreamReader(server.GetStream(), TimeSpan.Zero).Read());
			}
			listener.Stop();
		}

		[Fact]
		public void UnsupportedTypeGetsNakAckOrNothingAndInvalidHeaderGetsTheErrorText()
		{
			var settings = new Dictionary<string, string> { { "port", "10892" }, { "supportedMessageTypes", "ADT^A01" }, { "unsupportedMessageResponse", "SendNAK" } };
			AgentFixture.Start(new PassthroughMessageProcessor(), false, settings);
			string unsupported = AgentFixture.Frame(AgentFixture.Adt("U1", "ORM^O01"));

			Assert.Contains("\rMSA|AE|U1|Unexpected message type ORM^O01", AgentFixture.SendMllp(10892, "\u001C\r", unsupported));

			// The processor is not restarted, so it must see the new value in the dictionary given
			// at its start.
			settings["unsupportedMessageResponse"] = "SendACK";
			Assert.EndsWith("\rMSA|AA|U1|\r\u001C\r", AgentFixture.SendMllp(10892, "\u001C\r", unsupported));

			settings["unsupportedMessageResponse"] = "NoResponse";
			const string invalidText = "Invalid Message sent.  Error was: Invalid Header record.";
			// No answer comes for the unsupported message. All that arrives is the unframed error
			// text for the second message, whose first segment is not MSH.
			Assert.Equal(invalidText, AgentFixture.SendMllp(10892, invalidText, unsupported, "\u000BPID|1\rMSH|^~\\&|LAB\r\u001C\r"));
		}

		[Fact]
		public void TestModeLogsTheMessageBesideTheAssemblyInsteadOfSendingIt()
		{
			AgentFixture.Start(new PassthroughMessageProcessor(), true, new Dictionary<string, string> { { "port", "10893" }, { "supportedMessageTypes", "ADT^A01" } });
			string folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(PassthroughHL7Message).Assembly.CodeBase).LocalPath), "MessageData");
			string controlID = Guid.NewGuid().ToString("N");

			Assert.Equal("\u000BMessage Logged to File\u001C\r", AgentFixture.SendMllp(10893, "\u001C\r", AgentFixture.Frame(AgentFixture.Adt(controlID))));

			// The GUID control ID singles out the file this test logged in MessageData.
			string logged = Directory.GetFiles(folder).Single(file => File.ReadAllText(file).Contains("|" + controlID + "|"));
			File.Delete(logged);
		}

		/// <summary>
		/// Returns one of the given texts per Read, each character as one byte, then the end of the
		/// stream.
		/// </summary>
		private sealed class ChunkStream : Stream
		{
			private readonly Queue<byte[]> m_chunks;

			public ChunkStream(params string[] chunks)
			{
				m_chunks = new Queue<byte[]>(chunks.Select(Encoding.GetEncoding(28591).GetBytes));
			}

			/// <summary>
			/// Stream's own ReadTimeout throws, so this property lets a reader set and read a
			/// timeout.
			/// </summary>
			public override int ReadTimeout { get; set; }
			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return false; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

			/// <summary>
			/// The whole next chunk is copied whatever count asks for, so every chunk must fit the
			/// reader's buffer. Once the chunks run out, 0 means end of stream.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				if (m_chunks.Count == 0)
					return 0;

				byte[] chunk = m_chunks.Dequeue();
				chunk.CopyTo(buffer, offset);
				return chunk.Length;
			}

			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		}
	}
}
