/*
 * Checks PassthroughHL7Message and its helpers without any endpoint. It covers header fields from
 * MSH, the test flag, rejection of a message that does not start with MSH, and field cleanup. It
 * also covers routing rule choice and the bytes of each kind of response.
 */
using System;
using System.Text;
using RENBEBEX.Integration.HL7.Core;
using RENBEBEX.Integration.HL7.PassthroughAdapter;
using RENBEBEX.Integration.LocalAgent.Common;
using Xunit;

namespace RENBEBEX.Integration.Tests
{
	public class HL7MessageTests
	{
		/// <summary>
		/// The MSH segment ends in CR LF, and its control ID has spaces around it.
		/// </summary>
		private const string ADT = "MSH|^~\\&|Lab|FAC|AGENT|General|20261214101500||ADT^A01| CTL1 |P|2.3\r\nPID|1\r";

		[Fact]
		public void HeaderFieldsAreReadFromTheMshSegment()
		{
			var message = new PassthroughHL7Message(ADT, null);

			Assert.Equal("Lab", message.Sender);
			Assert.Equal("FAC", message.SendingFacility);
			Assert.Equal("General", message.ReceivingFacility);
			Assert.Equal("ADT^A01", message.HL7MessageType);
			// Fields keep their case; only the control ID comes back trimmed.
			Assert.Equal("CTL1", message.ControlNumber);
			Assert.Equal("2.3", message.Version);
			Assert.False(message.IsTestMode);
		}

		[Theory]
		[InlineData("MSH|^~\\&|LAB|FAC|AGENT|GENERAL|20261214101500||ADT^A01|CTL1\r")]
		[InlineData("MSH|^~\\&|LAB|FAC|AGENT|GENERAL|20261214101500||ADT^A01|CTL1|t|2.3\r")]
		public void TestFlagIsOnWhenMissingOrT(string data)
		{
			// A message without the processing ID field, or with a lowercase t, counts as test
			// mode.
			Assert.True(new PassthroughHL7Message(data, null).IsTestMode);
		}

		[Fact]
		public void FirstSegmentOtherThanMshIsInvalid()
		{
			Assert.Throws<InvalidMessageException>(() => new PassthroughHL7Message("PID|1\rMSH|^~\\&|LAB\r", null));
		}

		[Fact]
		public void FieldListTrimsReadsQuotedBlanksAsEmptyAndGivesNullPastTheEnd()
		{
			var fields = new HL7FieldList(new[] { " ORU^R01 ", "\"\"", "' '" });

			Assert.Equal("ORU^R01", fields[0]);
			Assert.Equal(string.Empty, fields[1]);
			Assert.Equal(string.Empty, fields[2]);
			Assert.Null(fields[3]);
		}

		[Fact]
		public void RoutingRuleMatchesMsh3AndMsh6IgnoringCaseAndTheLastMatchWins()
		{
			// Lab and General match routing rules ignoring case, and of the rules that match, the
			// last one gives these values.
			MessageRoutingConfigurationElement rule = new PassthroughHL7Message(ADT, null).RoutingRule;

			Assert.Equal("V-LAB2", rule.VendorInterfaceID);
			Assert.Equal(2003, rule.AccountID);
			Assert.Equal("ORU", rule.InterfaceType);
		}

		[Fact]
		public void RoutingFallsBackToTheDefaultsAlsoWithoutRules()
		{
			MessageRoutingConfigurationElement rule = new PassthroughHL7Message(ADT.Replace("Lab", "PHARMACY"), null).RoutingRule;

			Assert.Equal("V-DEFAULT", rule.VendorInterfaceID);
			Assert.Equal(1001, rule.AccountID);
			Assert.Equal("agent", rule.UserName);
			Assert.Equal("secret", rule.Password);
			Assert.Equal("ADT", rule.InterfaceType);

			// A configuration built in code has no rules, and GetRoutingRule still answers with
			// its defaults.
			var withoutRules = new MessageRoutingConfiguration { DefaultVendorInterfaceID = "V-NONE", DefaultAccountID = 7, DefaultInterfaceType = "ORU" };
			rule = withoutRules.GetRoutingRule("LAB", "GENERAL");
			Assert.Equal("V-NONE", rule.VendorInterfaceID);
			Assert.Equal(7, rule.AccountID);
			Assert.Equal("ORU", rule.InterfaceType);
		}

		[Fact]
		public void AckIsBuiltFromTheMessageWithOrWithoutMllpFraming()
		{
			var message = new PassthroughHL7Message(ADT, null);

			string nak = Response(new PassthroughMessageProcessingFailure(message, new Exception("boom"), true));
			// The NAK takes its MSH-5 and MSH-6 from the message's MSH-3 and MSH-4 and carries the
			// control ID, processing ID and version. It puts the exception message in MSA, and
			// true asks for MLLP framing.
			Assert.StartsWith("\u000BMSH|^~\\&|ZenleZa||Lab|FAC|", nak);
			Assert.EndsWith("||CTL1|P|2.3\rMSA|AE|CTL1|boom\r\u001C\r", nak);

			string ack = Response(new PassthroughMessageProcessingSuccess(message, false));
			Assert.StartsWith("MSH|", ack);
			Assert.EndsWith("\rMSA|AA|CTL1|\r", ack);

			// A remote ACK is passed on as its text, only framed.
			Assert.Equal("\u000BREMOTE ACK\u001C\r", Response(new PassthroughMessageProcessingAck(message, true, "REMOTE ACK")));
		}

		private static string Response(IMessageProcessingResult result)
		{
			return Encoding.ASCII.GetString(((MessageResponse)result.CreateResponse()).Response);
		}
	}
}
