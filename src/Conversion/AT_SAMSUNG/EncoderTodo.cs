using System;
using System.Text.RegularExpressions;

namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Decoder Todo: "+TOXR: number,priority,status,day,month,year,"text"" (status 1: done).
	/// </summary>
	public class EncoderTodo : EncoderEntries
	{
		public EncoderTodo()
			: base("Todo", @"\+TOXR:\ ?(?<nr>\d+),(?<priority>\d+),(?<status>\d+),(?<day>\d+),(?<mnd>\d+),(?<year>\d{4}),""(?<text>[^""]*)""",
				new string[] { "Number", "Priority", "Status", "DueDate", "Text" })
		{
		}

		protected override string[] Values(Match m)
		{
			// Only a status of 1 reads as Done, any other as Open; null hour and minute give Date
			// the day alone.
			return new string[] { m.Groups["nr"].Value, m.Groups["priority"].Value,
				m.Groups["status"].Value == "1" ? "Done" : "Open", Date(m, null, null), m.Groups["text"].Value };
		}
	}
}
