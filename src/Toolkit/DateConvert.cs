using System;
using System.Text.RegularExpressions;

namespace TULP2G.Toolkit
{
	/// <summary>
	/// Makes the dates of vCard, vCalendar and AT answers readable.
	/// </summary>
	public class DateConvert
	{
		/// <summary>
		/// Gives "yyyy-MM-dd", with " HH:mm[:ss]" when there is a time and " UTC" when it ends in Z,
		/// for basic ISO dates such as "19990412T130000Z" or "990412" (a two-digit year below 70 is
		/// 20xx) and for dates such as "2004/3/7", "2004-03-07" or "2004/03/07,12:30:05". Anything
		/// else, and a date that does not exist, is returned as it is.
		/// </summary>
		public static string GetFullDate(string date)
		{
			Match m = Regex.Match(date, @"^(?<y>\d{2}|\d{4})(?<m>\d{2})(?<d>\d{2})(T(?<h>\d{2})(?<min>\d{2})(?<s>\d{2})?)?(?<z>Z)?$");
			if (!m.Success)
				m = Regex.Match(date, @"^(?<y>\d{2}|\d{4})[/-](?<m>\d{1,2})[/-](?<d>\d{1,2})([T ,:]+(?<h>\d{1,2}):(?<min>\d{2})(:(?<s>\d{2}))?)?(?<z>Z)?$");
			if (!m.Success)
				return date;

			int year = int.Parse(m.Groups["y"].Value);
			if (m.Groups["y"].Value.Length == 2)
				year += year < 70 ? 2000 : 1900;
			try
			{
				DateTime value = new DateTime(year, int.Parse(m.Groups["m"].Value), int.Parse(m.Groups["d"].Value),
					m.Groups["h"].Success ? int.Parse(m.Groups["h"].Value) : 0,
					m.Groups["min"].Success ? int.Parse(m.Groups["min"].Value) : 0,
					m.Groups["s"].Success ? int.Parse(m.Groups["s"].Value) : 0);
				string result = value.ToString("yyyy-MM-dd");
				if (m.Groups["h"].Success)
					result += value.ToString(m.Groups["s"].Success ? " HH:mm:ss" : " HH:mm");
				if (m.Groups["z"].Success)
					result += " UTC";
				return result;
			}
			catch (ArgumentOutOfRangeException)
			{
				return date;
			}
		}
	}
}
