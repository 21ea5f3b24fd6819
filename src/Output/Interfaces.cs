using System;
using System.Collections;

namespace TULP2G.Output
{
	/// <summary>
	/// A case: its items and its investigations.
	/// </summary>
	public interface ICase
	{
		string Name { get; }
		string Creator { get; }
		DateTime DateCreated { get; }
		DateTime DateModified { get; }
		byte[] MD5Hash { get; }
		byte[] SHA1Hash { get; }
		string Notes { get; }
		ICollection CaseItems { get; }
		ICollection Investigations { get; }
	}

	/// <summary>
	/// An investigation: the items one run created.
	/// </summary>
	public interface IInvestigation
	{
		string Name { get; }
		string Investigator { get; }
		DateTime DateCreated { get; }
		byte[] MD5Hash { get; }
		byte[] SHA1Hash { get; }
		string Notes { get; }
		ICollection InvItems { get; }
	}

	/// <summary>
	/// An item of acquired data.
	/// </summary>
	public interface IInvItem
	{
		string Name { get; }
		DateTime DateCreated { get; }
		string DataType { get; }
		StorageTypes StorageType { get; }
		ItemTypes ItemType { get; }
		byte[] MD5Hash { get; }
		byte[] SHA1Hash { get; }
		string StringContent { get; }
	}

	/// <summary>
	/// An item that records an error.
	/// </summary>
	public interface IInvErrorItem : IInvItem
	{
		ErrorClass Class { get; }
		ErrorSeverity Severity { get; }
	}

	/// <summary>
	/// Converts an item of one of its input types into a report element.
	/// </summary>
	public interface IConversionPlugin : IPlugin
	{
		string[] InputTypes { get; }
		string[] OutputTypes { get; }

		/// <summary>
		/// Returns the converted data, or null when the input is not understood.
		/// </summary>
		object Convert(string DataType, object InputData, ref string OutputType);
	}

	/// <summary>
	/// Writes a case to a file.
	/// </summary>
	public interface IExportPlugin : IPlugin
	{
		void Export(string Filename, ICase CaseToExport, IConversionPlugin[] ConversionPlugins);

		/// <summary>
		/// The file-dialog filter of the files it writes.
		/// </summary>
		string CurrentExtension { get; }
	}
}
