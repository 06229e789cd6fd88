/*
 * Wraps a FileInfo so that arrays of files can be sorted by a timestamp taken from the start of
 * the file name. When the name has no such timestamp, the file's creation time is used instead.
 * Array.Sort calls CompareTo, which turns both names into dates through FindDate and
 * ConvertToValidDateString and orders them oldest first.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public class FileInfoWrapper : System.IComparable
	{
		/// <summary>
		/// Matches twelve leading digits, read as year, month, day, hour and minute; only the first
		/// digit of each two-digit part is range-checked.
		/// </summary>
		private const string REGULAR_EXP = @"^[0-9]{4,4}[0-1][0-9][0-3][0-9][0-2][0-9][0-6][0-9]";

		private System.IO.FileInfo m_fileInfo;
		public FileInfoWrapper(System.IO.FileInfo fileInfo)
		{
			m_fileInfo = fileInfo;
		}
		public System.IO.FileInfo Value
		{
			get { return m_fileInfo; }
		}
		#region IComparable Members
		// Compare to another instance of this class. 
		int System.IComparable.CompareTo(object obj)
		{
			// The cast throws InvalidCastException for any other type, so only wrappers can be
			// compared.
			System.IO.FileInfo info = ((FileInfoWrapper)obj).Value;

			DateTime dtFile1 = FindDate(Value);
			DateTime dtFile2 = FindDate(info);

			if (dtFile1 > dtFile2)
				return 1;
			else if (dtFile1 < dtFile2)
				return -1;
			else
				return 0;
		}
		#endregion
		#region Private Methods

		private DateTime FindDate(System.IO.FileInfo info)
		{
			Match match = Regex.Match(info.Name, REGULAR_EXP, RegexOptions.Compiled);

			if (match.Success)
			{
				// The month/day/year text built below is read with the invariant culture, which
				// puts the month first, whatever the current culture.
				DateTime dtFile = Convert.ToDateTime(ConvertToValidDateString(match.Value), System.Globalization.CultureInfo.InvariantCulture);

				return dtFile;
			}
			else
				return info.CreationTime;
		}

		/// <summary>
		/// Rearranges a name that starts YYYYMMDDhhmm into MM/DD/YYYY hh:mm; a regex match
		/// guarantees the twelve characters the Substring calls need.
		/// </summary>
		private string ConvertToValidDateString(string invalidDate)
		{
			string year = invalidDate.Substring(0, 4);
			string month = invalidDate.Substring(4, 2);
			string day = invalidDate.Substring(6, 2);
			string hour = invalidDate.Substring(8, 2);
			string minute = invalidDate.Substring(10, 2);

			return string.Format("{0}/{1}/{2} {3}:{4}", month, day, year, hour, minute);
		}

		#endregion
	}
}
