namespace TULP2G.Toolkit
{
	/// <summary>
	/// Bodies of regex character classes that the parsers splice into "[...]".
	/// </summary>
	public class RegularExpr
	{
		/// <summary>
		/// A value on one line: letters and digits of any script, punctuation, symbols, space and
		/// tab; no line breaks.
		/// </summary>
		public const string name_reg = @"\w\d\p{P}\p{S} \t";

		/// <summary>
		/// name_reg and the Latin-1 supplement.
		/// </summary>
		public const string nameLatin1_reg = name_reg + @"\u00A0-\u00FF";

		/// <summary>
		/// Printable ASCII without the space.
		/// </summary>
		public const string ascii_reg = @"\x21-\x7E";

		/// <summary>
		/// Printable ASCII with the space, without the double quote.
		/// </summary>
		public const string ascii_reg_quot = @"\x20\x21\x23-\x7E";
	}
}
