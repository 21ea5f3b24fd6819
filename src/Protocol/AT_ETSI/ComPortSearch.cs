using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TULP2G.Input;

namespace TULP2G.Protocol.AT_ETSI
{
	/// <summary>
	/// Finds the port and baud rate a phone answers on: the AT plug-ins' "Find settings".
	/// </summary>
	public class ComPortSearch
	{
		/// <summary>
		/// Tries each port and baud rate that the communication plug-in offers (the first and the
		/// second LIST of its settings): connects, sends "AT" and waits for OK. Keeps the first
		/// that answers; when none does, or on Cancel, the settings stay as they were. The box
		/// shows the port and baud rate tried and a step for each.
		/// </summary>
		/// <returns>Whether a phone answered.</returns>
		public static bool Find(ICommunicationPlugin comm, int timeout, Form box, Label port, Label baud,
			Action<int> setMax, MethodInvoker step, Func<bool> cancelled)
		{
			Option[] lists = new Option[2];
			int found = 0;
			foreach (Option o in comm.Settings)
			{
				if (o.Type == OptionType.LIST && found < 2)
					lists[found++] = o;
			}
			object[] before = new object[] { lists[0].EnteredValue, lists[1].EnteredValue };
			setMax(lists[0].Values.Length * lists[1].Values.Length);
			box.Show();
			try
			{
				for (int i = 0; i < lists[0].Values.Length; i++)
				{
					for (int j = 0; j < lists[1].Values.Length; j++)
					{
						Application.DoEvents();
						if (cancelled())
						{
							lists[0].EnteredValue = before[0];
							lists[1].EnteredValue = before[1];
							return false;
						}
						lists[0].EnteredValue = i;
						lists[1].EnteredValue = j;
						port.Text = lists[0].Values[i];
						baud.Text = lists[1].Values[j];
						step();
						if (Answers(comm, timeout))
							return true;
					}
				}
				lists[0].EnteredValue = before[0];
				lists[1].EnteredValue = before[1];
				return false;
			}
			finally
			{
				box.Close();
			}
		}

		/// <summary>
		/// Whether the phone answers "AT" with OK within the timeout.
		/// </summary>
		private static bool Answers(ICommunicationPlugin comm, int timeout)
		{
			comm.Connect();
			try
			{
				comm.Send(Encoding.ASCII.GetBytes("AT\r\n"));
				string reply = "";
				DateTime end = DateTime.Now.AddMilliseconds(timeout);
				do
				{
					byte[] part = null;
					comm.Receive(ref part, 256);
					if (part != null)
						reply += Encoding.ASCII.GetString(part);
					if (reply.Contains("OK"))
						return true;
					Thread.Sleep(20);
				}
				while (DateTime.Now < end);
				return false;
			}
			finally
			{
				comm.Disconnect();
			}
		}
	}
}
