using TULP2G.Output;

namespace TULP2G
{
	/// <summary>
	/// The plug-ins' view of the host: it stores what they acquire and localizes their texts.
	/// </summary>
	public interface IFrameworkFacade
	{
		/// <summary>
		/// Adds an item holding a string to the running investigation, else to the case.
		/// </summary>
		void CreateItem(string name, string content, string dataType, StorageTypes storageType, ItemTypes itemType);

		/// <summary>
		/// Adds an item holding bytes to the running investigation, else to the case.
		/// </summary>
		void CreateItem(string name, byte[] content, string dataType, StorageTypes storageType, ItemTypes itemType);

		/// <summary>
		/// Adds an error item to the running investigation, else to the case, and a line to the
		/// error text the progress window shows.
		/// </summary>
		void CreateErrorItem(string name, string message, ErrorClass errorClass, ErrorSeverity severity);

		/// <summary>
		/// Returns the text of the language file for the key, else the default text.
		/// </summary>
		string GetLocalizedString(string key, string defaultText);
	}
}
