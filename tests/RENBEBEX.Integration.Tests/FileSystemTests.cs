/*
 * Drives the program that the shared Agent fixture started through its folders. A message file
 * dropped in "in" gets a response in "out" and is archived, whether the inbound web service is up
 * or down, and files sort by their name prefix. The tests share one folder, so they count files or
 * single them out instead of expecting an empty folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using RENBEBEX.Integration.LocalAgent.Common;
using Xunit;

namespace RENBEBEX.Integration.Tests
{
	[Collection("Agent")]
	public class FileSystemTests
	{
		private readonly AgentFixture m_agent;

		public FileSystemTests(AgentFixture agent)
		{
			m_agent = agent;
		}

		[Fact]
		public void DroppedMessageFileGetsTheInboundServiceAckAsResponseAndIsArchived()
		{
			string[] controlIDs = { "FILEA", "FILEB" };
			// Each file is written beside the in folder and then moved in, so the program's
			// polling only sees complete files.
			foreach (string controlID in controlIDs)
				File.WriteAllText(Path.Combine(m_agent.Folder, controlID + ".tmp"), AgentFixture.Adt(controlID));
			foreach (string controlID in controlIDs)
				File.Move(Path.Combine(m_agent.Folder, controlID + ".tmp"), Path.Combine(m_agent.Folder, "in", controlID + ".hl7"));

			WaitForFile(Path.Combine(m_agent.Folder, "in", "ARCHIVE"), "*FILEA.hl7");
			WaitForFile(Path.Combine(m_agent.Folder, "in", "ARCHIVE"), "*FILEB.hl7");

			string[] responses = Directory.GetFiles(Path.Combine(m_agent.Folder, "out"));
			Assert.Equal(2, responses.Length);
			// Response names are 21 digits. The ACK is the one the inbound web service built, with
			// sender and receiver swapped. Both texts are compared after sorting, so the order in
			// which they were answered does not matter.
			Assert.All(responses, response => Assert.Matches(@"^\d{21}\.hl7$", Path.GetFileName(response)));
			Assert.All(responses, response => Assert.StartsWith("MSH|^~\\&|AGENT|GENERAL|LAB|FAC|", File.ReadAllText(response)));
			Assert.Equal(controlIDs.Select(controlID => "||ACK|" + controlID + "|P|2.3\rMSA|AA|" + controlID + "\r"),
				responses.Select(response => File.ReadAllText(response)).Select(text => text.Substring(text.IndexOf("||ACK|"))).OrderBy(text => text));

			m_agent.WithServiceDown(() =>
			{
				File.WriteAllText(Path.Combine(m_agent.Folder, "FILEDOWN.tmp"), AgentFixture.Adt("FILEDOWN"));
				File.Move(Path.Combine(m_agent.Folder, "FILEDOWN.tmp"), Path.Combine(m_agent.Folder, "in", "FILEDOWN.hl7"));
				WaitForFile(Path.Combine(m_agent.Folder, "in", "ARCHIVE"), "*FILEDOWN.hl7");
			});
			// While the service is down, the program writes a NAK of its own; it is the one file
			// in "out" that was not among the first responses.
			string nak = Directory.GetFiles(Path.Combine(m_agent.Folder, "out")).Except(responses).Single();
			Assert.EndsWith("\rMSA|AE|FILEDOWN|Error in sending HL7Message to Remote system.\r", File.ReadAllText(nak));
			File.Delete(nak);
		}

		[Fact]
		public void EmptyFileIsArchivedWithoutResponse()
		{
			// Counted first, since the other test leaves its responses in the shared out folder.
			int responses = Directory.GetFiles(Path.Combine(m_agent.Folder, "out")).Length;
			File.WriteAllText(Path.Combine(m_agent.Folder, "in", "empty.hl7"), string.Empty);

			WaitForFile(Path.Combine(m_agent.Folder, "in", "ARCHIVE"), "*empty.hl7");

			Assert.Equal(responses, Directory.GetFiles(Path.Combine(m_agent.Folder, "out")).Length);
		}

		[Fact]
		public void FilesAreOrderedByTheirNamePrefixBeforeTheirCreationTimeInAnyCulture()
		{
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string[] written = { "plain.hl7", "202001151000_jan15.hl7", "202001051000_jan5.hl7", "202001020900_jan2.hl7" };
			foreach (string name in written)
				File.WriteAllText(Path.Combine(folder, name), string.Empty);
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// The culture is switched only around the sort and restored in finally, so later tests
			// run in their own culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

			FileInfoWrapper[] files = written.Select(name => new FileInfoWrapper(new FileInfo(Path.Combine(folder, name)))).ToArray();
			try
			{
				Array.Sort(files);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			// The prefixed names come out ordered by their prefix, though they were written last
			// to first. The name without a prefix comes last, though it was written first.
			Assert.Equal(new[] { "202001020900_jan2.hl7", "202001051000_jan5.hl7", "202001151000_jan15.hl7", "plain.hl7" }, files.Select(file => file.Value.Name));
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Waits up to fifteen seconds for a file that matches the pattern to appear in the folder.
		/// </summary>
		private static void WaitForFile(string folder, string pattern)
		{
			// ARCHIVE may not exist yet, so its existence is checked before listing. After at most
			// 150 waits of 100 ms, exactly one match must be there.
			for (int attempt = 0; attempt < 150 && !(Directory.Exists(folder) && Directory.GetFiles(folder, pattern).Any()); attempt++)
				Thread.Sleep(100);

			Assert.Single(Directory.GetFiles(folder, pattern));
		}
	}
}
