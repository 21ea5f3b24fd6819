namespace TULP2G
{
	/// <summary>
	/// Enum LanguageElementType
	/// </summary>
	public enum LanguageElementType
	{
		/// <summary>
		/// The control text
		/// </summary>
		ControlText,

		/// <summary>
		/// The error message
		/// </summary>
		ErrorMessage
	}
}
