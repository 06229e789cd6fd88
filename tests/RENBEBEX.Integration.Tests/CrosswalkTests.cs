/*
 * Checks the code crosswalk in two ways. A saved crosswalk must load back with its account and
 * facilities and look codes up through the same fallbacks. Validation must reject bad content
 * before a save touches the file.
 */
using System.IO;
using RENBEBEX.Integration.Codes;
using RENBEBEX.Integration.Codes.Crosswalk;
using Xunit;

namespace RENBEBEX.Integration.Tests
{
	public class CrosswalkTests
	{
		[Fact]
		public void SavedCrosswalkLoadsBackAndLooksUpFacilityThenAccountWideThenDefault()
		{
			var crosswalk = new Crosswalk(1001);
			crosswalk.Add(CodeType.Gender, 7).Add(new CrosswalkItem { externalCode = "m", internalCode = "Man" });
			// An entry with a null facility serves the whole account and is not listed among
			// FacilityIDs below.
			CrosswalkEntry accountWide = crosswalk.Add(CodeType.Gender, null);
			accountWide.Add(new CrosswalkItem { externalCode = "M", internalCode = "Male" });
			accountWide.@default = "Unknown";
			crosswalk.Add(CodeType.Religion, null).@default = "None";
			string file = Path.GetTempFileName();

			crosswalk.Save(file);
			Crosswalk loaded = Crosswalk.Load(file);

			Assert.Equal(1001, loaded.AccountID);
			Assert.Equal(new long[] { 7 }, loaded.FacilityIDs);
			// Facility 7 has its own entry, and "M" finds the item stored as "m", so codes match
			// ignoring case. Facility 8 has no entry and falls back to the account-wide one, whose
			// default answers any code it lacks.
			Assert.Equal("Man", loaded.GetZenleZaEquivalent(CodeType.Gender, 7, "M"));
			Assert.Equal("Male", loaded.GetZenleZaEquivalent(CodeType.Gender, 8, "m"));
			Assert.Equal("Unknown", loaded.GetZenleZaEquivalent(CodeType.Gender, 8, "F"));
			Assert.Null(loaded.GetZenleZaEquivalent(CodeType.Race, 7, "M"));
			Assert.Equal("None", loaded.GetZenleZaEquivalent(CodeType.Religion, 7, "X"));
			File.Delete(file);
		}

		[Fact]
		public void ValidateRejectsZeroAccountEntryWithoutItemsAndCodesRepeatedIgnoringCase()
		{
			Assert.Throws<InvalidCrosswalkException>(() => new Crosswalk(0).Validate());

			var crosswalk = new Crosswalk(1001);
			CrosswalkEntry entry = crosswalk.Add(CodeType.Race, null);
			Assert.Throws<InvalidCrosswalkException>(() => crosswalk.Validate());

			entry.Add(new CrosswalkItem { externalCode = "W", internalCode = "White" });
			entry.Add(new CrosswalkItem { externalCode = "w", internalCode = "Other" });
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "previous");
			// Two codes equal ignoring case are rejected, and Save fails before it writes, so the
			// file keeps its old text.
			Assert.Throws<InvalidCrosswalkException>(() => crosswalk.Save(file));
			Assert.Equal("previous", File.ReadAllText(file));
			File.Delete(file);
		}
	}
}
