using System;
using System.Text.RegularExpressions;

namespace TULP2G.Conversion.AT_SAMSUNG
{
	/// <summary>
	/// Decoder Schedular: the list of AT+SCHL, "+SCHL: number,type,day,month,year,hour,minute" a
	/// line.
	/// </summary>
	public class EncoderSchedular : EncoderEntries
	{
		public EncoderSchedular()
			: base("Schedule", @"\+SCHL:\ ?(?<nr>\d+),(?<type>\d+),(?<day>\d+),(?<mnd>\d+),(?<year>\d{4}),(?<hour>\d+),(?<min>\d+)",
				new string[] { "Number", "Type", "DateTime" })
		{
		}

		protected override string[] Values(Match m)
		{
			return new string[] { m.Groups["nr"].Value, m.Groups["type"].Value, Date(m, "hour", "min") };
		}
	}
}
