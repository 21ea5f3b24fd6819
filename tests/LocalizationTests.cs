/*
 * Tests for localisation: F1 help on a form, loading a language file into the framework, and the
 * Localize run that writes the forms' default texts as a language file. The framework is a shared
 * singleton. Each test that loads another language therefore reloads the Language.xml next to the
 * test binaries in a finally block, so later tests see the shipped texts.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TULP2G;
using TULP2G.UI;
using Xunit;

namespace TULP2G.Tests
{
	public class LocalizationTests
	{
		private static string ShippedLanguage
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language.xml"); }
		}

		/// <summary>
		/// Shows the form, presses F1 on it with the given control focused, and returns the text of
		/// the help window it opens, or null if no owned form appears.
		/// </summary>
		private static string HelpAfterF1(Form form, Control focus)
		{
			string shown = null;
			int tick = 0;
			FormTests.ShowWith(form, delegate
			{
				// The first call only moves the focus and returns false to keep the form running,
				// so the F1 press comes on a later call.
				if (tick++ == 0)
				{
					focus.Focus();
					return false;
				}
				// OnKeyDown is protected, so reflection delivers the F1 key to the form without a
				// real key press.
				typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(form, new object[] { new KeyEventArgs(Keys.F1) });
				foreach (Form owned in form.OwnedForms)
				{
					// The help text is read from the owned form's first control; if there are
					// several owned forms the last one wins.
					shown = owned.Controls[0].Text;
					owned.Close();
				}
				form.Close();
				return true;
			});
			return shown;
		}

		[Fact]
		public void F1ShowsTheFocusedControlsHelpElseTheForms()
		{
			SelectConversionForm form = new SelectConversionForm(new ArrayList());
			// The focused list has a help text of its own, while with the Cancel button focused a
			// different text is shown.
			Assert.StartsWith("The conversion plug-ins used", HelpAfterF1(form, form.Controls["ListSelected"]));
			// A new form is built because HelpAfterF1 closes the one it is given.
			form = new SelectConversionForm(new ArrayList());
			Assert.StartsWith("Move the conversion plug-ins", HelpAfterF1(form, form.Controls["ButtonCancel"]));
		}

		[Fact]
		public void LanguageFileSetsTextsAndToolTipsAndKeepsDefaults()
		{
			string file = Path.GetTempFileName();
			// The keys join the form key and the control name while skipping the panel that holds
			// the button. A .ToolTip suffix sets the tool tip. ButtonStop has no entry, so it
			// keeps its text and gets an empty tool tip.
			File.WriteAllText(file, "<Language>"
				+ "<Entry Key='Test.Form' Type='ControlText'>Titel</Entry>"
				+ "<Entry Key='Test.Form.ButtonGo' Type='ControlText'>Los</Entry>"
				+ "<Entry Key='Test.Form.ButtonGo.ToolTip' Type='ControlText'>Startet</Entry>"
				+ "<Entry Key='Test.Message' Type='ErrorMessage'>Meldung</Entry></Language>");
			Framework fw = Framework.GetFramework();
			try
			{
				fw.LoadLanguage(file);
				Form form = new Form();
				form.Text = "Title";
				Panel panel = new Panel();
				panel.Name = "PanelGo";
				Button go = new Button();
				go.Name = "ButtonGo";
				go.Text = "Go";
				Button stop = new Button();
				stop.Name = "ButtonStop";
				stop.Text = "Stop";
				panel.Controls.Add(go);
				panel.Controls.Add(stop);
				form.Controls.Add(panel);
				ToolTip tip = new ToolTip();

				fw.SetLocalizedText(form, tip, "Test.Form");
				Assert.Equal("Titel", form.Text);
				Assert.Equal("Los", go.Text);
				Assert.Equal("Startet", tip.GetToolTip(go));
				Assert.Equal("Stop", stop.Text);
				Assert.Equal("", tip.GetToolTip(stop));
				Assert.Equal("Meldung", fw.GetLocalizedString("Test.Message", "Message"));
				// An unknown key returns the default that is passed in.
				Assert.Equal("Other", fw.GetLocalizedString("Test.Missing", "Other"));
			}
			finally
			{
				fw.LoadLanguage(ShippedLanguage);
			}
		}

		[Fact]
		public void LocalizeRunWritesTheKeysOfTheFormsWithTheirTexts()
		{
			string file = Path.GetTempFileName();
			// The entries use keys made of GUI, the form name and the control name, and the form's
			// own key holds its title.
			Program.Localize(file);
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			Hashtable texts = new Hashtable();
			foreach (XmlElement entry in doc.DocumentElement.SelectNodes("Entry"))
				texts[entry.GetAttribute("Key")] = entry.InnerText;
			Assert.Equal("ControlText", ((XmlElement)doc.SelectSingleNode("//Entry[@Key='GUI.ProgressForm.ButtonCancel']")).GetAttribute("Type"));
			Assert.Equal("&Cancel", texts["GUI.ProgressForm.ButtonCancel"]);
			Assert.Equal("Status:", texts["GUI.ProgressForm.LabelStatusTitle"]);
			Assert.Equal("Used plug-ins:", texts["GUI.SelectConversionForm.LabelSelected"]);
			Assert.Equal("Select investigation(s)", texts["GUI.SelectInvestigationForm"]);
			Assert.Equal("&Run", texts["GUI.MainForm.ButtonRun"]);

			Framework fw = Framework.GetFramework();
			try
			{
				fw.LoadLanguage(file);
				// Loading the written file as the language gives back the default texts, so a new
				// ProgressForm keeps its usual title text.
				Assert.Equal("Running ", new ProgressForm("localize").Text);
			}
			finally
			{
				fw.LoadLanguage(ShippedLanguage);
			}
		}
	}
}
