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
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Framework.GetFramework();
			Application.Run(new MainForm());
		}
	}
}
