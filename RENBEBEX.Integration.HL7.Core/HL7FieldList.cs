using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RENBEBEX.Integration.HL7.Core
{
    /// <summary>
    /// Encapsulates and HL7 element/field collection.
    /// </summary>
    public sealed class HL7FieldList
    {
        public HL7FieldList(IEnumerable<string> data)
        {
            m_fields = new List<string>(data);
        }

        public string this[int index]
        {
            get
            {
                // Indexes past the end return null rather than throwing, so callers can test for
                // absent fields. A negative index still throws.
                if (index >= m_fields.Count)
                {
                    return null;
                }

                // A field sent as a quoted blank, such as "" or ' ', reads as an empty string.
                if ((m_fields[index] != null) && s_blankRegex.IsMatch(m_fields[index]))
                {
                    return string.Empty;
                }

                // Surrounding whitespace is removed, so " ORU^R01 " compares equal to "ORU^R01".
                return (m_fields[index] != null) ? m_fields[index].Trim() : m_fields[index];
            }         
        }

        // Regex used to identify when a client sends hl7 fields that are specifically
        // blank, as some clients do.
        private readonly static Regex s_blankRegex = new Regex(@"^[""']\s*[""']$");

        private List<string> m_fields;
    }
}
