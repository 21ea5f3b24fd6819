/*
 * Drives the settings and progress dialogs while they are shown modally. ShowWith starts a Windows
 * Forms timer once the form is on screen and calls a step delegate every 100 ms until the step
 * returns true. Each step finds controls by name (Option0, Option1, ButtonOK, ButtonCancel), sets
 * their values or clicks them. The tests then check the dialog result and the values written back
 * into the plug-in's options.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using TULP2G;
using TULP2G.UI;
using Xunit;

namespace TULP2G.Tests
{
	public class FormTests
	{
		/// <summary>
		/// Shows the form modally and runs the step on the UI thread every 100 ms until it
		/// returns true; gives up after 10 s.
		/// </summary>
		internal static DialogResult ShowWith(Form form, Func<bool> step)
		{
			// A Windows Forms timer ticks on the UI thread through the dialog's message loop, so
			// the step can touch controls while ShowDialog blocks this method.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			DateTime end = DateTime.Now.AddSeconds(10);
			timer.Tick += delegate
			{
				// The timer stops when the step is done or time is up. Only running out of time
				// also closes the form, which ends ShowDialog with Cancel so a stuck test fails
				// instead of hanging.
				if (step() || DateTime.Now > end)
					timer.Stop();
				if (DateTime.Now > end)
					form.Close();
			};
			// Starting on Shown means the first step finds the controls already on screen.
			form.Shown += delegate { timer.Start(); };
			return form.ShowDialog();
		}

		[Fact]
		public void SettingsDialogWritesListIndexAndTextBack()
		{
			MarkingConversion plugin = new MarkingConversion();
			// There is one text option, one list option at index 0, and a TEXT option holding a
			// bool, which the form shows as a check box.
			plugin.Options = new Option[] {
				new Option("Port", OptionType.TEXT, "COM1", null),
				new Option("Speed", OptionType.LIST, 0, null, new string[] { "9600", "19200", "115200" }),
				new Option("Probe", OptionType.TEXT, false, null)
			};
			SettingsForm form = new SettingsForm(plugin);
			Assert.Equal("COM1", form.Controls["Option0"].Text);

			DialogResult result = ShowWith(form, delegate
			{
				form.Controls["Option0"].Text = "COM3";
				((ComboBox)form.Controls["Option1"]).SelectedIndex = 2;
				((CheckBox)form.Controls["Option2"]).Checked = true;
				((Button)form.Controls["ButtonOK"]).PerformClick();
				return true;
			});
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal("COM3", plugin.Options[0].EnteredValue);
			// A list option gets back the selected index, not its text. The bool option is checked
			// through its string form.
			Assert.Equal(2, plugin.Options[1].EnteredValue);
			Assert.Equal("True", plugin.Options[2].EnteredValue.ToString());
		}

		[Fact]
		public void SettingsDialogStaysOpenWhilePluginRefuses()
		{
			MarkingConversion plugin = new MarkingConversion();
			// With Accept false the plug-in refuses the values, so the first OK must leave the
			// form open.
			plugin.Accept = false;
			plugin.Options = new Option[] { new Option("Port", OptionType.TEXT, "COM1", null) };
			SettingsForm form = new SettingsForm(plugin);
			int clicks = 0;
			bool openAfterRefusal = false;
			DialogResult result = ShowWith(form, delegate
			{
				// The second tick records that the form is still visible after the refused OK,
				// then lets the plug-in accept so that the next OK closes it.
				if (clicks == 1)
				{
					openAfterRefusal = form.Visible;
					plugin.Accept = true;
				}
				((Button)form.Controls["ButtonOK"]).PerformClick();
				// The count goes up before the comparison, so the step returns true on its second
				// call.
				return ++clicks == 2;
			});
			Assert.True(openAfterRefusal);
			Assert.Equal(DialogResult.OK, result);
		}

		[Fact]
		public void SettingsHandlerSeesTypedValuesAndShowsWhatItSets()
		{
			MarkingConversion plugin = new MarkingConversion();
			object seen = null;
			plugin.Options = new Option[] {
				new Option("Port", OptionType.TEXT, "COM1", null),
				new Option("Browse", OptionType.BUTTON, null, delegate
				{
					// The handler must see COM3 typed into Option0 before the click, so the form
					// hands typed values to the options before calling a button's handler.
					seen = plugin.Options[0].EnteredValue;
					plugin.Options[2].EnteredValue = "chosen.dtd";
					return false;
				}),
				new Option("File", OptionType.TEXT, "old.dtd", null)
			};
			SettingsForm form = new SettingsForm(plugin);
			string shown = null;
			ShowWith(form, delegate
			{
				form.Controls["Option0"].Text = "COM3";
				((Button)form.Controls["Option1"]).PerformClick();
				// After the handler sets option 2, the form must show chosen.dtd in Option2.
				shown = form.Controls["Option2"].Text;
				((Button)form.Controls["ButtonOK"]).PerformClick();
				return true;
			});
			Assert.Equal("COM3", seen);
			Assert.Equal("chosen.dtd", shown);
			Assert.Equal("chosen.dtd", plugin.Options[2].EnteredValue);
		}

		[Fact]
		public void SettingsCancelAfterRefusedOkKeepsTheOldValue()
		{
			MarkingConversion plugin = new MarkingConversion();
			plugin.Accept = false;
			plugin.Options = new Option[] { new Option("Retry", OptionType.TEXT, "3", null) };
			SettingsForm form = new SettingsForm(plugin);
			int clicks = 0;
			DialogResult result = ShowWith(form, delegate
			{
				// The first tick types abc and clicks OK while the plug-in refuses. The second
				// tick clicks Cancel, after which the option must still hold 3.
				if (clicks++ == 0)
				{
					form.Controls["Option0"].Text = "abc";
					((Button)form.Controls["ButtonOK"]).PerformClick();
					return false;
				}
				plugin.Accept = true;
				((Button)form.Controls["ButtonCancel"]).PerformClick();
				return true;
			});
			Assert.Equal(DialogResult.Cancel, result);
			Assert.Equal("3", plugin.Options[0].EnteredValue);
		}

		[Fact]
		public void ProgressFormEndsWithOkOnceTheThreadHasEnded()
		{
			MarkingConversion plugin = new MarkingConversion();
			// The worker only sleeps for 300 ms. OK is expected to stay hidden until the thread
			// ends, so the step waits for it to become visible before clicking.
			Thread thread = new Thread(delegate() { Thread.Sleep(300); });
			ProgressForm form = new ProgressForm(thread, plugin);
			thread.Start();
			Button ok = (Button)form.Controls["ButtonOK"];
			DialogResult result = ShowWith(form, delegate
			{
				if (!ok.Visible)
					return false;
				ok.PerformClick();
				return true;
			});
			Assert.Equal(DialogResult.OK, result);
		}
	}
}
