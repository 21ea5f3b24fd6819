/*
 * Parses the Samsung calendar lines of a reply into five-field entries, which EncoderEntries
 * writes as Calendar elements.
 */
using System;
using System.Text.RegularExpressions;

namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Decoder Calendar: "+SCXR: number,type,day,month,year,hour,minute,end hour,end minute,"text"".
	/// </summary>
	public class EncoderCalendar : EncoderEntries
	{
		public EncoderCalendar()
			: base("Calendar", @"\+SCXR:\ ?(?<nr>\d+),(?<type>\d+),(?<day>\d+),(?<mnd>\d+),(?<year>\d{4}),(?<hour>\d+),(?<min>\d+),(?<endhour>\d+),(?<endmin>\d+),""(?<text>[^""]*)""",
				new string[] { "Number", "Type", "Start", "End", "Text" })
		{
		}

		protected override string[] Values(Match m)
		{
			// Start and End both take the one day, month and year groups, so End falls on the
			// start's day; Date pads a minute of 5 to 05.
			return new string[] { m.Groups["nr"].Value, m.Groups["type"].Value, Date(m, "hour", "min"),
				Date(m, "endhour", "endmin"), m.Groups["text"].Value };
		}
	}
}
