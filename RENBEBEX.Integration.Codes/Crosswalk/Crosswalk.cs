using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using RENBEBEX.Integration.Codes;

namespace RENBEBEX.Integration.Codes.Crosswalk
{
    //
    // The document we read/write
    //
    /// <summary>
    /// ZenleZa Crosswalk tailored specifically to an RENBEBEX.
    /// </summary>
    public class Crosswalk : IValidatable
    {
        // Namespace of the XML file
        private const string XML_NS = "http://interfaces.zenleza.com/Codes/Crosswalk/v1";

        // Raw Crosswalk Data
        private CodeCrosswalk m_crosswalkData = null;
       
        /// <summary>
        /// Initializes a new instance of the <see cref="Crosswalk"/> class.
        /// </summary>
        public Crosswalk(long accountID) : this(new CodeCrosswalk())
        {
            AccountID = accountID;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Crosswalk"/> class.
        /// </summary>
        private Crosswalk(CodeCrosswalk data)
        {
            m_crosswalkData = data;
        }

        /// <summary>
        /// Gets the Account ID that the Crosswalk is associated with.
        /// </summary>
        public long AccountID
        {
            get { return m_crosswalkData.accountID; }
            // Setting the account ID writes straight into the serialized data, and Validate
            // rejects an account ID of zero.
            protected set { m_crosswalkData.accountID = value; }
        }

        /// <summary>
        /// Gets the facility IDs that have specific code mappings.
        /// </summary>
        public IList<long> FacilityIDs
        {
            get
            {
                List<long> ret = new List<long>();

                if (m_crosswalkData.Code != null)
                    foreach(CrosswalkEntry entry in m_crosswalkData.Code)
                        if (entry.facilitySpecified && !ret.Contains(entry.facility))
                            ret.Add(entry.facility);

                return ret;
            }
        }

        /// <summary>
        /// Gets the <see cref="CrosswalkEntry"/> for the given code and facility ID.
        /// </summary>
        public CrosswalkEntry this[CodeType code, long facilityID]
        {
            get { return m_crosswalkData[code, facilityID]; }
        }

        /// <summary>
        /// Gets the <see cref="CrosswalkEntry"/> for the given code for all facilities.
        /// </summary>
        public CrosswalkEntry this[CodeType code]
        {
            get { return m_crosswalkData[code]; }
        }

        public CrosswalkEntry this[CodeType code, long? facilityID]
        {
            get
            {
                if (facilityID.HasValue)
                    return this[code, (long)facilityID];

                return this[code];
            }
        }

        public string GetZenleZaEquivalent(CodeType code, long facilityID, string externalCode)
        {
            // Tries the facility-specific entry first, then the account-wide entry for the code
            // type. Returns null when neither exists, otherwise the mapped code or that entry's
            // default.
            CrosswalkEntry entry = this[code, facilityID];
            if (entry == null)
                entry = this[code];

            if (entry == null)
                return null;

            return entry[externalCode, true];
        }

        public CrosswalkEntry Add(CodeType code, long? facilityID)
        {
            // Duplicates are checked with the same lookup used for reads.
            CrosswalkEntry entry = this[code, facilityID];
            if (entry != null)
                throw new InvalidOperationException(
                    string.Format ("Entry already exists for code {0}, Facility ID: {1}",
                                   code.ToString (), facilityID.HasValue ? facilityID.Value.ToString () : "N/A"));


            entry = new CrosswalkEntry ();
            entry.codeType = code.ToString ();
            
            if (facilityID.HasValue) {
                entry.facility = facilityID.Value;
                entry.facilitySpecified = true;
            }

            Add (entry);
            return entry;
        }

        public void Remove(CrosswalkEntry entry)
        {
            if (m_crosswalkData.Code == null)
                return;

            // The entry array is rebuilt on every change, so references to the old array no longer
            // reflect edits.
            List<CrosswalkEntry> rawData = new List<CrosswalkEntry>(m_crosswalkData.Code);
            rawData.Remove(entry);
            m_crosswalkData.Code = rawData.ToArray();
        }

        public void Save(string file)
        {
            // Validation runs before the existing file is deleted, so an invalid crosswalk leaves
            // the old file in place.
            Validate();

            // The existing file is deleted first because OpenWrite does not truncate, and a
            // shorter document would otherwise leave stale trailing bytes.
            if (File.Exists(file))
                File.Delete(file);

            using (FileStream s = File.OpenWrite(file))
            {
                GetSerializer().Serialize(s, m_crosswalkData);
                s.Close();
            }
        }

        public void Validate()
        {
            m_crosswalkData.Validate();
        }

        public static Crosswalk Load(string file)
        {
            using (FileStream s = File.OpenRead(file))
            {
                // Returns null if the root element deserializes to another type; that case is
                // turned into an exception.
                CodeCrosswalk crosswalkData = GetSerializer().Deserialize(s) as CodeCrosswalk;
                if (crosswalkData == null)
                    throw new InvalidOperationException("Specified file does not contain CodeCrosswalk data.");

                s.Close();

                return new Crosswalk(crosswalkData);
            }
        }

        private static XmlSerializer GetSerializer()
        {
            // The namespace must match the one on the generated types, or Load will not recognize
            // files written by Save.
            return new XmlSerializer(typeof(CodeCrosswalk), XML_NS);
        }

        private void Add(CrosswalkEntry entry)
        {
            List<CrosswalkEntry> rawData = m_crosswalkData.Code != null ? 
                new List<CrosswalkEntry>(m_crosswalkData.Code) : new List<CrosswalkEntry>();

            rawData.Add(entry);
            m_crosswalkData.Code = rawData.ToArray();
        }
    }
}
