using System.Windows.Forms;

namespace TULP2G
{
	/// <summary>
	/// What every plug-in offers the framework.
	/// </summary>
	public interface IPlugin
	{
		/// <summary>
		/// The name of the plug-in shown to the user.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// The settings of the plug-in, shown in the settings dialog; null when it has none.
		/// </summary>
		Option[] Settings { get; }

		/// <summary>
		/// The progress of the plug-in's running job.
		/// </summary>
		Progress CurrentProgress { get; }

		/// <summary>
		/// Called once by the loader, after the framework has been set.
		/// </summary>
		void Initialize();

		/// <summary>
		/// The framework facade the plug-in reports to.
		/// </summary>
		IFrameworkFacade Framework { set; }

		/// <summary>
		/// Resets the plug-in.
		/// </summary>
		void Reset();

		/// <summary>
		/// Called before the settings dialog shows.
		/// </summary>
		void DisplaySettings();

		/// <summary>
		/// Called when the settings dialog closes; false keeps it open.
		/// </summary>
		bool CloseSettings(DialogResult dialogResult);
	}
}
