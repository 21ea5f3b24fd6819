using System;
using System.Windows.Forms;
using TULP2G.UI;

namespace TULP2G
{
	/// <summary>
	/// The start of the program.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Runs the main window; "-localize FILE" writes the language file of the program's texts
		/// instead.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Framework.GetFramework();
			if (args.Length == 2 && args[0] == "-localize")
			{
				Localize(args[1]);
				return;
			}
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Makes each form of the program, and asks each plug-in its name, so that the framework
		/// meets every key, then writes them with their texts as a language file.
		/// </summary>
		public static void Localize(string file)
		{
			Form[] forms = new Form[] {
				new MainForm("localize"),
				new SettingsForm("localize"),
				new ProgressForm("localize"),
				new SelectConversionForm("localize"),
				new SelectInvestigationForm("localize")
			};
			foreach (Plugin p in Framework.GetFramework().PluginLoader.GetPlugins(
				(PluginTypes[])Enum.GetValues(typeof(PluginTypes))))
			{
				string name = p.Reference.DisplayName;
			}
			Framework.GetFramework().WriteLanguageFile(file);
			foreach (Form form in forms)
				form.Dispose();
		}
	}
}
