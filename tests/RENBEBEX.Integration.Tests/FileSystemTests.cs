using System;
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
			string written = Path.Combine(m_agent.Folder, "job3.tmp");
			File.WriteAllText(written, AgentFixture.Adt("JOB3"));
			File.Move(written, Path.Combine(m_agent.Folder, "in", "job3.hl7"));

			WaitForFile(Path.Combine(m_agent.Folder, "in", "ARCHIVE"), "*job3.hl7");

			string response = Assert.Single(Directory.GetFiles(Path.Combine(m_agent.Folder, "out")));
			Assert.Matches(@"^\d{14}\.hl7$", Path.GetFileName(response));
			Assert.StartsWith("MSH|^~\\&|AGENT|GENERAL|LAB|FAC|", File.ReadAllText(response));
			Assert.EndsWith("||ACK|JOB3|P|2.3\rMSA|AA|JOB3\r", File.ReadAllText(response));
		}

		[Fact]
		public void EmptyFileIsArchivedWithoutResponse()
		{
			int responses = Directory.GetFiles(Path.Combine(m_agent.Folder, "out")).Length;
			File.WriteAllText(Path.Combine(m_agent.Folder, "in", "empty.hl7"), string.Empty);

			WaitForFile(Path.Combine(m_agent.Folder, "in", "ARCHIVE"), "*empty.hl7");

			Assert.Equal(responses, Directory.GetFiles(Path.Combine(m_agent.Folder, "out")).Length);
		}

		[Fact]
		public void FilesAreOrderedByTheirNamePrefixBeforeTheirCreationTime()
		{
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string[] written = { "plain.hl7", "202001010905_b.hl7", "202001010900_a.hl7" };
			foreach (string name in written)
				File.WriteAllText(Path.Combine(folder, name), string.Empty);

			FileInfoWrapper[] files = written.Select(name => new FileInfoWrapper(new FileInfo(Path.Combine(folder, name)))).ToArray();
			Array.Sort(files);

			Assert.Equal(new[] { "202001010900_a.hl7", "202001010905_b.hl7", "plain.hl7" }, files.Select(file => file.Value.Name));
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Waits up to fifteen seconds for a file that matches the pattern to appear in the folder.
		/// </summary>
		private static void WaitForFile(string folder, string pattern)
		{
			for (int attempt = 0; attempt < 150 && !(Directory.Exists(folder) && Directory.GetFiles(folder, pattern).Any()); attempt++)
				Thread.Sleep(100);

			Assert.Single(Directory.GetFiles(folder, pattern));
		}
	}
}
